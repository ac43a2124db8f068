/*
 * Lists four settings entries and handles their selection. ShareApp opens the platform share flow,
 * and every other entry opens an in-app web view.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Jalvarex.Lib;
using Jalvarex.Lib.Resources;
using Jalvarex.Lib.Services;
using Jalvarex.ViewModels.Common;
using Valvonix.Services;

namespace Jalvarex.ViewModels.Home
{
    public class Settings2ViewModel : BaseViewModel
    {
        private readonly IShareService shareService;
        private readonly ApiClient apiClient;
        public IList<JalvarexSettingViewModel> SettingItems { get; }

        public Settings2ViewModel(IShareService shareService, ApiClient apiClient) : base(true)
        {
            this.shareService = shareService;
            this.apiClient = apiClient;
            SettingItems = new List<JalvarexSettingViewModel>
            {
                new JalvarexSettingViewModel
                {
                    Title = Texts.Settings_Terms,
                    Id = JalvarexSetting.Terms
                },
                new JalvarexSettingViewModel
                {
                    Title = Texts.Settings_UsageTerms,
                    Id = JalvarexSetting.UsageTerms
                },
                new JalvarexSettingViewModel
                {
                    Title = Texts.Settings_Confidentiality,
                    Id = JalvarexSetting.Confidentiality
                },
                new JalvarexSettingViewModel
                {
                    Title = Texts.Settings_ShareApp,
                    Id = JalvarexSetting.ShareApp
                }
            };
        }

        public ICommand CloseCommand => MakeCommand(async () => { await Navigation.Close(this); });

        public ICommand SettingItemCommand => MakeCommand<JalvarexSettingViewModel>(setting =>
        {
            switch (setting.Id)
            {
                // ShareApp returns here, so it never reaches the web-view navigation below.
                case JalvarexSetting.ShareApp:
                    shareService.ShareApp(Texts.ShareAppContent, Texts.ShareAppUrl, Texts.ShareAppEmailSubject);
                    return;
            }
            // The URL is the API client's link base followed by the enum member name, so Terms
            // yields UrlLink + "Terms"; the navigation task is discarded, not awaited.
            _ = Navigation.Navigate<InternalWebViewModel, InternalWebViewModelParams>(
                new InternalWebViewModelParams {Url =  apiClient.UrlLink + setting.Id}, null);
        });
    }

    /// <summary>
    /// Plain list item: Id drives SettingItemCommand, and Title holds the localized label.
    /// </summary>
    public class JalvarexSettingViewModel
    {
        public JalvarexSetting Id { get; set; }
        public string Title { get; set; }
    }
}
