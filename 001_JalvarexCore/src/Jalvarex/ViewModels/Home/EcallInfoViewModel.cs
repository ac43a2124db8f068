/*
 * Edits the user's emergency-call settings: the on/off switch and the language. Language codes are
 * mapped to display names through a shared table. When the user leaves the page, the settings are
 * saved locally, and sent to the API first if they changed.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalvarex.Lib.Models;
using Jalvarex.Lib.Resources;
using Jalvarex.Lib.Services;
using Jalvarex.ViewModels.Common;
using MvvmCross.Commands;
using Valvonix.MvvmCross.UserInteraction;
using Valvonix.Toolbox.Tools;
using static Jalvarex.Lib.Models.Regions;

namespace Jalvarex.ViewModels.Home
{
    public class EcallInfoViewModel : BaseViewModel
    {
        private readonly UserSession userSession;
        private readonly int formHash;
        private readonly IUserInteraction ui;
        private readonly ApiClient apiClient;

        public ApiModels.Entities.UserInfo User { get; }

        /// <summary>
        /// Returns the display name for the user's language code, or null if there is no code or
        /// the code is not in the table.
        /// </summary>
        public string Language => User.EcallLanguage != null && JalvarexEcallLanguages.TryGetValue(User.EcallLanguage, out var val) ? val : null;

        public EcallInfoViewModel(
            UserSession userSession,
            IUserInteraction ui,
            ApiClient apiClient) : base(true)
        {
            this.userSession = userSession;
            this.ui = ui;
            this.apiClient = apiClient;
            User = userSession.User;
            // Snapshot taken before any defaulting below, so a language filled in from the culture
            // counts as a change when leaving.
            formHash = User.GetHashCode();

            // if language not set at api level. Fill with language from current culture
            foreach (var l in JalvarexEcallLanguages.ToList())
            {
                if (l.Value == null)
                {
                    JalvarexEcallLanguages[l.Key] = new CultureInfo(l.Key).NativeName.UpperFirst();
                }
            }
            // With no resolvable language, uses the device culture's two-letter code, for example
            // "de", but only if the table has that code.
            if (string.IsNullOrWhiteSpace(Language))
            {
                var cultureLang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower();
                if (JalvarexEcallLanguages.ContainsKey(cultureLang))
                {
                    User.EcallLanguage = cultureLang;
                }
            }
        }

        public bool EnableEcall
        {
            get => userSession.EnableEcall;
            set
            {
                userSession.EnableEcall = value;
                RaisePropertyChanged(nameof(EnableEcall));
            }
        }

        public override async Task<bool> OnWillBack()
        {
            // Unchanged: only saves the session locally. Changed: shows the activity indicator
            // while SetUserInfo runs, then saves only if the call succeeds.
            var formUnchanged = formHash == User.GetHashCode();
            if (formUnchanged)
            {
                userSession.SaveSession();
                return true;
            }
            var cts = new CancellationTokenSource();
            ui.ActivityIndicator(cts.Token);
            var response = await apiClient.SetUserInfo(userSession.User, BackCancel.Token);
            cts.Cancel();
            if (response.IsSuccess)
            {
                userSession.SaveSession();
                return true;
            }
            // The confirm result is inverted: true keeps the user on the page, false lets back
            // navigation go ahead and drops the changes.
            var stay = await ui.Confirm(Texts.SaveFailed, null, Texts.OK, Texts.CloseAndLooseChanges);

            return !stay;
        }

        public IMvxAsyncCommand ChooseLanguageCommand => MakeCommand(async () =>
        {
            // Sorted display names are the picker's only column. IndexOf returns -1 when Language
            // is null or not listed.
            var orderedLanguage = JalvarexEcallLanguages.Values.OrderBy(v => v).Cast<object>().ToList();
            var request = new WheelPickerSheetViewModelOptions
            {
                Headline = Texts.Settings_ChooseEcallLanguage,
                SelectedItemsIndex = new System.Collections.Generic.List<int> { orderedLanguage.IndexOf(Language) },
                DoneTitle = Texts.SignUpWithEmail_PhoneRegionPickerDone,
                ItemsSource = new System.Collections.Generic.List<System.Collections.Generic.IList<object>>
                {
                    orderedLanguage
                }
            };

            var result = await Navigation.Navigate<WheelPickerSheetViewModel, WheelPickerSheetViewModelOptions, System.Collections.Generic.List<int>>(
                    request, PresentationConstants.PresentModalBundle);
            if (result != null)
            {
                // Maps the picked index back to a code by display name. For example, index 2 in
                // ["Deutsch", "English", "Français"] gives "Français", then the first key with
                // that name.
                var lang = (string)orderedLanguage.Skip(result[0]).First();
                User.EcallLanguage = JalvarexEcallLanguages.First(l => l.Value == lang).Key;
                RaisePropertyChanged(nameof(Language));
            }
        });
    }
}
