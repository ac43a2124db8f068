/*
 * Builds the settings menu and routes a selected item to its screen, or to an in-app web page for
 * items without a dedicated screen.
 */
using MvvmCross.Plugin.Messenger;
using Jalvarex.Lib.Resources;
using Jalvarex.Lib.Services;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Jalvarex.ViewModels.Common;
using Jalvarex.Lib.Models;

namespace Jalvarex.ViewModels.Home
{
    public class SettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Kept only to build web page links for settings handled by the default case.
        /// </summary>
        readonly ApiClient apiClient;
        public IList<JalvarexSettingViewModel> SettingItems { get; }

        public SettingsViewModel(ApiClient apiClient, UserSession userSession) : base(addStats: true)
        {
            this.apiClient = apiClient;
            // The password item must stay first: the check below removes index 0 when the
            // session's access token provider isn't "password", leaving only the eCall language
            // item.
            SettingItems = new List<JalvarexSettingViewModel>()
            {
                new JalvarexSettingViewModel { Title = Texts.Settings_Password, Id = JalvarexSetting.ChangePassword },
                new JalvarexSettingViewModel { Title = Texts.Settings_EcallLanguage, Id = JalvarexSetting.EcallInfo }
            };

            if (userSession.AccessToken.Provider != "password")
            {
                SettingItems.RemoveAt(0);
            }
        }

        public ICommand CloseCommand => MakeCommand(async () =>
        {
            await Navigation.Close(this);
        });

        public ICommand SettingItemCommand => MakeCommand<JalvarexSettingViewModel>(async (JalvarexSettingViewModel setting) =>
        {
            switch (setting.Id)
            {
                case JalvarexSetting.ChangePassword: await Navigation.Navigate<ChangePasswordViewModel>(); break;
                case JalvarexSetting.ManageDevices: await Navigation.Navigate<ManageJalvarexViewModel>(); break;
                case JalvarexSetting.Contacts: await Navigation.Navigate<ContactListViewModel>(); break;
                case JalvarexSetting.EcallInfo: await Navigation.Navigate<EcallInfoViewModel>(); break;
                default:
                    // Other ids open a web view at apiClient.UrlLink with the id's string form
                    // appended.
                    await Navigation.Navigate<InternalWebViewModel, InternalWebViewModelParams>(new InternalWebViewModelParams { Url = apiClient.UrlLink + setting.Id });
                    break;
            }
        });
    }
}
