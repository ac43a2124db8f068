/*
 * Holds the signed-in user's state in a private Data record, kept as JSON in the settings file
 * under one key. Create fills the record, saves it and publishes a signed-in state, and
 * RestoreSession reloads it. SaveSession writes it and notifies through the UserSessionChanged
 * observable and the messenger. ClearSession resets it, forgets the per-user databases created on
 * first use, deletes the stored key and publishes a signed-out state. Each observable replays the
 * current state to every new subscriber.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Jalvarex.ApiModels.Entities;
using Jalvarex.Lib.Services;
using Jalvarex.ViewModels;
using Jalvarex.ViewModels.Signup;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using Valvonix.Lib.Data;
using Valvonix.Services;
using Valvonix.Toolbox;
using Valvonix.Toolbox.Services;
using Valvonix.Toolbox.Tools;

namespace Jalvarex.Lib.Models
{
	/// <summary>
	/// The signed-in user: token, credentials for signing in again, profile and preferences, kept in the settings file
	/// of the app's library folder (key "UserSession"), and the user's own databases.
	/// </summary>
	public class UserSession : IUserSession, IProperties
	{
		private const string SettingsKey = nameof(UserSession);

		/// <summary>
		/// Serialized whole by SaveSession and read back whole by RestoreSession. A property added
		/// here is persisted without further code.
		/// </summary>
		private class Data
		{
			public AuthToken AccessToken { get; set; }
			public string Provider { get; set; }
			public string Login { get; set; }
			public string Password { get; set; }
			public UserInfo User { get; set; }
			public string Photo { get; set; }
			public bool EnableEcall { get; set; }
			public DateTimeOffset DateLastAdDisplayed { get; set; }
			public DateTimeOffset DateLastUpdateCancelled { get; set; }
			public bool EnterPhoneToActivateSubscriptionDisplayed { get; set; }
		}

		private readonly SettingsHelper settings;
		private readonly IMvxMessenger messenger;
		private readonly IMvxLog log;
		private Data data = new Data();
		private MainDbService mainDbService;
		private SafeStorageService safeStorageService;
		private Action<bool> publishUserConnection;
		private Action<UserSession> publishUserSessionChanged;

		public UserSession(IHardwareInfo hardwareInfo, IMvxMessenger messenger, IMvxLog log)
		{
			this.messenger = messenger;
			this.log = log;
			settings = new SettingsHelper(SettingsHelper.DefaultSettingFile(hardwareInfo), log).Load();
			UserConnection = new Observable<bool>(publish =>
			{
				publishUserConnection = publish;
				return () => { };
			}, false).WhenSubscribed(action => action(HasToken));
			UserSessionChanged = new Observable<UserSession>(publish =>
			{
				publishUserSessionChanged = publish;
				return () => { };
			}, false).WhenSubscribed(action => action(this));
			// SafeStorageService is registered as a factory that reads the property at each
			// resolve, so after ClearSession a resolve builds a new store for the current user
			// folder.
			Mvx.RegisterSingleton<IProperties>(this);
			Mvx.RegisterType(() => SafeStorageService);
		}

		public AuthToken AccessToken => data.AccessToken;
		public string Provider => data.Provider;
		public string Login => data.Login;
		public string Password => data.Password;
		public UserInfo User { get => data.User; set => data.User = value; }
		public string UserFolderName => Uri.EscapeDataString(Login?.ToLowerInvariant() ?? "");

		/// <summary>
		/// Created on first use, so the data store lands under the UserFolderName of that moment.
		/// ClearSession nulls both fields so the next user gets their own files.
		/// </summary>
		public MainDbService MainDbService => mainDbService ??= new MainDbService(Mvx.Resolve<IDataStoreFactory>().CreateDataStore(nameof(MainDbService)));
		public SafeStorageService SafeStorageService => safeStorageService ??= new SafeStorageService(Mvx.Resolve<IDataStoreFactory>().CreateDataStore(nameof(SafeStorageService)), log);

		public string Photo { get => data.Photo; set => data.Photo = value; }
		public bool EnableEcall { get => data.EnableEcall; set => data.EnableEcall = value; }
		public DateTimeOffset DateLastAdDisplayed { get => data.DateLastAdDisplayed; set => data.DateLastAdDisplayed = value; }
		public DateTimeOffset DateLastUpdateCancelled { get => data.DateLastUpdateCancelled; set => data.DateLastUpdateCancelled = value; }
		public bool EnterPhoneToActivateSubscriptionDisplayed { get => data.EnterPhoneToActivateSubscriptionDisplayed; set => data.EnterPhoneToActivateSubscriptionDisplayed = value; }

		/// <summary>True when signed in, false when signed out; a subscriber first gets the current state.</summary>
		public Observable<bool> UserConnection { get; }

		/// <summary>Each saved change of the session; a subscriber first gets the current one.</summary>
		public Observable<UserSession> UserSessionChanged { get; }

		/// <summary>
		/// Signed in means a non-blank token string; a null AccessToken counts as signed out.
		/// </summary>
		private bool HasToken => !string.IsNullOrWhiteSpace(AccessToken?.Token);

		public void Create(string provider, string email, string secret, UserInfo user, AuthToken authToken)
		{
			data.Provider = provider;
			data.Login = email;
			data.Password = secret;
			data.User = user;
			data.AccessToken = authToken;
			SaveSession();
			// Published only after the session is saved, so subscribers that read settings or
			// properties see the new user.
			publishUserConnection(true);
		}

		public void RestoreSession()
		{
			var json = settings.GetValue(SettingsKey);
			// A missing key leaves the current record as it is; a stored value replaces the whole
			// record.
			if (json != null)
				data = JsonConvert.DeserializeObject<Data>(json);
		}

		public void SaveSession()
		{
			settings.AddOrUpdateValue(SettingsKey, JsonConvert.SerializeObject(data));
			settings.Save();
			publishUserSessionChanged(this);
			messenger.Publish(new MvxMessage<UserSessionChangedMessageData>(this, new UserSessionChangedMessageData()));
		}

		// Forgets the user; the sign-in screen says why: a new one when the user was signed in, else the one shown gets a DisconnectionMessage.
		public void ClearSession(bool isSessionLost = true, bool upgradeRequired = false)
		{
			// Read before the reset, because the reset always makes HasToken false.
			var wasSignedIn = HasToken;
			data = new Data();
			mainDbService = null;
			safeStorageService = null;
			// The key is deleted and saved at once, so a later RestoreSession finds nothing and
			// starts from an empty record.
			settings.DeleteValue(SettingsKey);
			settings.Save();
			publishUserConnection(false);
			// isSessionLost goes to the screen as Disconnected. ApiClient passes true when a
			// silent sign-in fails and false, with upgradeRequired true, when the server asks for
			// a client update.
			var param = new SignInViewModelParam { Disconnected = isSessionLost, UpgradeRequired = upgradeRequired };
			if (wasSignedIn)
				Mvx.Resolve<IMvxNavigationService>().Navigate<SignInViewModel, SignInViewModelParam>(param);
			else
				messenger.Publish(new DisconnectionMessage(this, param));
		}

		public async Task RegisterPush()
		{
			var pushService = Mvx.Resolve<IPushService>();
			// The token goes to the server only when registration succeeded, a user is signed in
			// and the platform returned a token. The call uses CancellationToken.None, so it
			// cannot be cancelled.
			if (await pushService.RegisterPush() && HasToken && !string.IsNullOrEmpty(pushService.PushToken))
				await Mvx.Resolve<ApiClient>().SetPushToken(pushService.PushToken, CancellationToken.None);
		}
	}
}
