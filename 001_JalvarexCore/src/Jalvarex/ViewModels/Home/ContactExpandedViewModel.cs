/*
 * Detail row shown directly under an expanded contact. It edits the shared Contact object in
 * place: two notification toggles, a relationship chosen from a menu, and deletion handed back to
 * the owning list.
 */
using System;
using Jalvarex.Lib.Models;
using Jalvarex.Lib.Resources;
using Jalvarex.Lib.Services;
using MvvmCross.Commands;
using Valvonix.Toolbox.Tools;
using Jalvarex.Lib.Models.Bindings;
using MvvmCross;
using Jalvarex.Lib.Models.Contacts;
using Valvonix.MvvmCross.UserInteraction;
using Jalvarex.ApiModels.Entities;

namespace Jalvarex.ViewModels.Home
{
	public class ContactExpandedViewModel : ContactBaseViewModel
	{
		private readonly IUserInteraction ui;
		private readonly ContactListViewModel list;
		/// <summary>
		/// Entry 0 is empty, and the Relationship property indexes this array directly by the enum
		/// value.
		/// </summary>
		private readonly string[] relationships =
		{
			"",
			Texts.Relationship_Father,
			Texts.Relationship_Mother,
			Texts.Relationship_Sister,
			Texts.Relationship_Brother,
			Texts.Relationship_Other
		};

		public Contact Contact { get; }

		public bool IsCrashNotificationEnabled
		{
			get => Contact.IsCrashNotificationEnabled;
			set
			{
				Contact.IsCrashNotificationEnabled = value;
				RaisePropertyChanged(nameof(IsCrashNotificationEnabled));
			}
		}

		public bool IsLocationShared
		{
			get => Contact.IsLocationShared;
			set
			{
				Contact.IsLocationShared = value;
				RaisePropertyChanged(nameof(IsLocationShared));
			}
		}

		public string Relationship => relationships[(int)Contact.Relationship];

		public ContactExpandedViewModel(IUserInteraction ui, ContactListViewModel list, Contact contact)
		{
			this.ui = ui;
			this.list = list;
			Contact = contact;
		}

		public IMvxCommand RelationCommand => MakeCommand(async () =>
		{
			var r = await ui.Menu(cancelButton: Texts.Cancel, buttons: relationships);
			// Menu results below 2 are treated as no choice. A result r maps to relationship value
			// r - 2, and the contact is only changed when that value differs from the current one.
			if (r >= 2 && r - 2 != (int)Contact.Relationship)
			{
				Contact.Relationship = (ContactRelationship)(r - 2);
				RaisePropertyChanged(nameof(Relationship));
			}
		});

		public IMvxCommand DeleteCommand => MakeCommand(async () =>
		{
			var r = await ui.Menu(cancelButton: Texts.Cancel, destructiveButton: Texts.Contact_Delete, buttons: new string[0]);
			// A result of 1 is taken as the delete choice. The list then removes both this row and
			// the contact row above it.
			if (r == 1)
				list.DeleteContact(this);
		});
	}
}
