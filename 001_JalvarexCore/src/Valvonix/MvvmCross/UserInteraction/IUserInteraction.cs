using System.Threading;
using System.Threading.Tasks;

namespace Valvonix.MvvmCross.UserInteraction
{
    /// <summary>
    /// Dialogs shown by the platform. A cancelled dismiss token closes the dialog or indicator.
    /// </summary>
    public interface IUserInteraction
    {
        Task Alert(string message, string title = "", string okButton = "OK");

        /// <summary>
        /// True when okButton is chosen; the sign-up screen treats false as the cancelButton
        /// choice.
        /// </summary>
        Task<bool> Confirm(string message, string title, string okButton, string cancelButton, CancellationToken dismiss = default(CancellationToken));

        /// <returns>the text entered, or null when cancelled</returns>
        Task<string> Input(string message, string defaultValue, string placeholder, string title, string okButton, string cancelButton);

        /// <returns>0 when cancelled, 1 for the destructive button, 2 + i for buttons[i]</returns>
        Task<int> Menu(CancellationToken dismiss = default(CancellationToken), bool userCanDismiss = true, string title = null, string cancelButton = null, string destructiveButton = null, params string[] buttons);

        /// <summary>
        /// Returns at once. Callers hide the indicator by cancelling dismiss, as the sign-up and
        /// recovery screens do.
        /// </summary>
        void ActivityIndicator(CancellationToken dismiss, int delaySeconds = 0);

        IWaitIndicator WaitIndicator(CancellationToken dismiss, string message, string title = null, int delaySeconds = 0);
    }

    public interface IWaitIndicator
    {
        string Body { get; set; }
    }
}
