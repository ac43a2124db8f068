/*
 * Declares contact picking, which hands a validation service to the implementation so it can check
 * picked data before returning a RawContact.
 */
using System.Threading.Tasks;
using Jalvarex.Lib.Services;

namespace Jalvarex.Lib.Models.Contacts
{
	public interface IContactsService
	{
		Task<RawContact> PickContacts(IValidationService validationService);
	}
}
