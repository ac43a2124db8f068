/*
 * Collapsed row for one contact. It shows the order, the full name and the phone (or the email
 * when there is no phone), and holds an expand flag that drives the arrow icon.
 */
using Jalvarex.ApiModels.Entities;

namespace Jalvarex.ViewModels.Home
{
	public class ContactViewModel : ContactBaseViewModel
	{
		private bool isExpanded;

		public Contact Contact { get; }

		public ContactViewModel(Contact contact)
		{
			Contact = contact;
		}

		public string Order => Contact.Order.ToString();

		public string Line1 => Contact.FirstName + " " + Contact.LastName;

		public string Line2 => Contact.Phone ?? Contact.Email;

		public bool IsExpanded
		{
			get => isExpanded;
			set
			{
				// ExpandedIcon is derived from isExpanded, so it is raised together with it.
				SetProperty(ref isExpanded, value);
				RaisePropertyChanged(nameof(ExpandedIcon));
			}
		}

		public string ExpandedIcon => isExpanded ? "res:images.up" : "res:images.down";
	}
}
