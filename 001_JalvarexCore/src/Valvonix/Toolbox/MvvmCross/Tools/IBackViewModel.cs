using System.Windows.Input;

namespace Valvonix.Toolbox.Mvvmcross.Tools
{
    /// <summary>
    /// A view model that handles the back button (BackCommand, WillBackCommand).
    /// </summary>
    public interface IBackViewModel
    {
        /// <summary>
        /// The command the back button runs on a view model implementing this.
        /// </summary>
        ICommand BackCommand { get; }
    }
}
