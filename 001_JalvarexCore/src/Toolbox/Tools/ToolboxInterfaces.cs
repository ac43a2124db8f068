using System;
using System.Collections.Specialized;

namespace Valvonix.Toolbox.Tools
{
    public interface INotifyCollectionChangedEx : INotifyCollectionChanged
    {
        event EventHandler<EventArgs> BeginChange;
    }

    /// <summary>
    /// A view model shown in a list cell.
    /// </summary>
    public interface IOptimizedCellModel
    {
    }
}
