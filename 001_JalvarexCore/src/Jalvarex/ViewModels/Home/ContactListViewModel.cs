/*
 * Manages the emergency contact list and the user's display name. The first appearance loads
 * contacts, enables adding and refreshes the user. Contacts holds ContactViewModel rows and at
 * most one ContactExpandedViewModel, which sits immediately after the contact it details. Going
 * back validates the form, saves the contacts and then any changed display name, and asks the user
 * what to do if that fails.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Jalvarex.Lib.Models;
using Jalvarex.Lib.Resources;
using Jalvarex.Lib.Services;
using MvvmCross.Commands;
using Valvonix.Toolbox.Tools;
using System.Linq;
using System.Collections.Generic;
using Jalvarex.Lib.Models.Bindings;
using MvvmCross;
using System.Collections.Specialized;
using Jalvarex.Lib.Models.Contacts;
using Valvonix.MvvmCross.UserInteraction;
using Jalvarex.ApiModels.Entities;

namespace Jalvarex.ViewModels.Home
{
	public class ContactListViewModel : BaseViewModel
	{
		private readonly IUserInteraction ui;
		private readonly IContactsService contactsService;
		private readonly ValidationService validationService;
		private readonly ApiClient apiClient;
		private readonly UserSession userSession;

		public ObservableCollectionEx<ContactBaseViewModel> Contacts { get; } =
			new ObservableCollectionEx<ContactBaseViewModel>();

		public ModelState ModelState { get; }

		/// <summary>
		/// The count includes the expanded detail row. IsEmpty is not raised automatically, so code
		/// that changes Contacts raises it by hand.
		/// </summary>
		public bool IsEmpty => Contacts?.Count == 0;

		private string displayName;

		public string DisplayName
		{
			get => displayName;
			set
			{
				// The value is assigned directly and validated, and the change is raised even when
				// the value is the same.
				displayName = value;
				ValidateForm();
				RaisePropertyChanged(nameof(DisplayName));
			}
		}


		public ContactListViewModel(IUserInteraction ui, IContactsService contactsService, ApiClient apiClient, UserSession userSession) : base(true)
		{
			this.ui = ui;
			this.contactsService = contactsService;
			this.apiClient = apiClient;
			this.userSession = userSession;
			ModelState = new ModelState(BackCancel.Token);
			ModelState.Validated += (sender, args) =>
			{
				RaisePropertyChanged(nameof(ModelState));
			};
			displayName = userSession.User.DisplayName;
			ValidateForm();

			validationService = new ValidationService(BackCancel.Token);

			// After any move or removal, Order is renumbered 1, 2, 3… across contact rows only,
			// skipping the expanded row. For example, if A, B, C have orders 1, 2, 3 and B is
			// removed, A becomes 1 and C becomes 2.
			Contacts.CollectionChanged += (sender, args) =>
			{
				if (args.Action == NotifyCollectionChangedAction.Move ||
				    args.Action == NotifyCollectionChangedAction.Remove)
				{
					var order = 1;
					foreach (var c in Contacts.OfType<ContactViewModel>())
					{
						c.Contact.Order = order;
						c.RaisePropertyChanged(nameof(Contact.Order));
						order++;
					}
				}
			};
		}

		/// <summary>
		/// isInit stays false until contacts load successfully, which keeps AddNewCommand disabled
		/// until then.
		/// </summary>
		bool isInit;
		protected override async void ViewAppearingFirstTime()
		{
			using (var dismiss = new CancellationTokenSource())
			{
				ui.ActivityIndicator(dismiss.Token, 3);
				var r = await apiClient.GetEmergencyContacts(BackCancel.Token);
				dismiss.Cancel();
				if (r.IsSuccess)
				{
					isInit = true;
					// Raising the can-execute change here enables the add button now that isInit
					// is true.
					NotifyCanExecuteChanged(nameof(AddNewCommand));
					if (r.Contacts != null)
					{
						Contacts.AddRange(r.Contacts.Select(c => new ContactViewModel(c)));
						RaisePropertyChanged(nameof(IsEmpty));
					}

					// The user is refreshed only after contacts have loaded, and the refreshed
					// name replaces the one shown in the form.
					var refreshUserResult = await apiClient.RefreshUser(BackCancel.Token);
					if (refreshUserResult.IsSuccess)
					{
						userSession.User = refreshUserResult.User;
						userSession.SaveSession();
						DisplayName = userSession.User.DisplayName;
						ValidateForm();
					}
				}
				else
				{
					await ui.Alert(Texts.ApiServer_Timeout, "", "OK");
					await Navigation.Close(this);
				}
			}
		}

		public override async Task<bool> OnWillBack()
		{
			// With an invalid form the user is asked for confirmation, and the answer is inverted
			// before it is returned.
			if (!ModelState.IsValid)
				return !await ui.Confirm(Texts.MyInfo_FormHasErrors, null,
					Texts.MyInfo_FormFix, Texts.MyInfo_FormDontFix);

			using (var dismiss = new CancellationTokenSource())
			{
				ui.ActivityIndicator(dismiss.Token);

				// Only contact rows are sent. Expanded rows wrap the same Contact objects, so no
				// edits are lost by leaving them out.
				var save = await apiClient.SetEmergencyContacts(
					Contacts.Where(c => c is ContactViewModel)
					.Cast<ContactViewModel>()
					.Select(c => c.Contact)
					.ToList(),
					BackCancel.Token);

				// The name is saved only if the contacts were saved and the name changed. Working
				// on a clone means the session user is updated only after the server accepts the
				// change.
				if (save.IsSuccess && userSession.User.DisplayName != displayName)
				{
					var user = userSession.User.Clone();
					user.DisplayName = displayName;

					save = await apiClient.SetUserInfo(user, BackCancel.Token);
					if (save.IsSuccess)
					{
						userSession.User.DisplayName = displayName;
						userSession.SaveSession();
					}
				}

				dismiss.Cancel();

				// Returns true when saving succeeded or when the confirmation answer is false;
				// otherwise the method falls through to false.
				if (save.IsSuccess || !await ui.Confirm(Texts.SaveFailed, null,
					Texts.OK, Texts.CloseAndLooseChanges))
					return true;
			}

			return false;
		}

		public ICommand AddNewCommand => MakeCommand(async () =>
		{
			// At most 3 contacts may have an email and at most 3 a phone. A picked contact is
			// rejected if it has an email while 3 email contacts already exist, or a phone while 3
			// phone contacts already exist.
			var emailContacts = Contacts.Count(c => c is ContactViewModel cv && !string.IsNullOrWhiteSpace(cv.Contact.Email));
			var phoneContacts = Contacts.Count(c => c is ContactViewModel cv && !string.IsNullOrWhiteSpace(cv.Contact.Phone));
			// Waits until the validation service has initialised, because the contact picker is
			// given that service.
			await validationService.InitTask;
			var raw = await contactsService.PickContacts(validationService);
			if (raw != null)
			{
				if (!string.IsNullOrWhiteSpace(raw.Email) && emailContacts >= 3 ||
				    !string.IsNullOrWhiteSpace(raw.PhoneNumber) && phoneContacts >= 3)
				{
					await ui.Alert(Texts.ContactList_ContactLimitReached, "", Texts.OK);
				}
				else
				{
					var contact = new ContactViewModel(new Contact
					{
						Order = Contacts.Count + 1,
						FirstName = raw.FirstName,
						LastName = raw.LastName,
						Phone = raw.PhoneNumber,
						Email = raw.Email,
						IsCrashNotificationEnabled = true
					});
					Contacts.Add(contact);
					if (Contacts.Count == 1)
						RaisePropertyChanged(nameof(IsEmpty));
					// The new contact is expanded straight away so its details can be edited.
					ItemSelectedCommand.Execute(contact);
					ValidateForm();
				}
			}
		}, () => isInit);

		/// <summary>
		/// Toggles the detail row. An expanded contact loses the row right after it; otherwise any
		/// other open detail row is closed first, which keeps at most one in the list.
		/// </summary>
		public ICommand ItemSelectedCommand => MakeCommand<ContactBaseViewModel>(contactBase =>
		{
			if (!(contactBase is ContactViewModel contact)) return;
			if (contact.IsExpanded)
			{
				contact.IsExpanded = false;
				Contacts.RemoveAt(Contacts.IndexOf(contact) + 1);
				return;
			}

			CloseContacts();

			contact.IsExpanded = true;
			int i = Contacts.IndexOf(contact);
			var evm = new ContactExpandedViewModel(ui, this, contact.Contact);
			Contacts.Insert(i + 1, evm);
		});

		public ICommand CloseContactsCommand => MakeCommand(() => CloseContacts());

		internal void DeleteContact(ContactExpandedViewModel contact)
		{
			// Removes the contact row just before the detail row together with the detail row
			// itself; removal triggers renumbering.
			Contacts.RemoveRange(new List<ContactBaseViewModel> { Contacts[Contacts.IndexOf(contact) - 1], contact });
			RaisePropertyChanged(nameof(IsEmpty));
			ValidateForm();
		}

		public void CloseContacts()
		{
			// Relies on at most one detail row, always placed right after a ContactViewModel.
			var expanded = Contacts.FirstOrDefault(c => c is ContactExpandedViewModel);
			if (expanded != null)
			{
				var idx = Contacts.IndexOf(expanded);
				((ContactViewModel)Contacts[idx - 1]).IsExpanded = false;
				Contacts.RemoveAt(idx);
			}
		}

		private void ValidateForm()
		{
			using (ModelState.StartValidationGroup())
			{
				// The name may be at most 30 characters, and it is required only once the list has
				// at least one row.
				if (DisplayName?.Length > 30)
					ModelState.AddModelError(nameof(DisplayName), Texts.Form_FieldTooLong);
				else if (string.IsNullOrWhiteSpace(DisplayName) && Contacts.Count > 0)
					ModelState.AddModelError(nameof(DisplayName), Texts.Form_RequiredField);
			}
		}
	}
}
