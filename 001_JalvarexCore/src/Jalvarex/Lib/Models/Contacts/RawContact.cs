/*
 * Holds a contact's name parts, email and phone number as plain settable strings.
 */
namespace Jalvarex.Lib.Models.Contacts
{
	public class RawContact
	{
		public string FirstName { get; set; }
		public string MiddleName { get; set; }
		public string LastName { get; set; }
		public string Email { get; set; }
		public string PhoneNumber { get; set; }
	}
}
