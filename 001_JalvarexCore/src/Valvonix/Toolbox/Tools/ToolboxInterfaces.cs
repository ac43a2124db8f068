using System.Collections.Specialized;

namespace Valvonix.Toolbox.Tools
{
    /// <summary>
    /// Adds no members beyond INotifyCollectionChanged.
    /// </summary>
    public interface INotifyCollectionChangedEx : INotifyCollectionChanged
    {
    }

    /// <summary>
    /// A view model shown in a list cell.
    /// </summary>
    public interface IOptimizedCellModel
    {
    }
}
