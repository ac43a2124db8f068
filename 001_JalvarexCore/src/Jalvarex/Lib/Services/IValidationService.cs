/*
 * Declares phone number parsing that yields a full number through an out parameter and returns
 * success.
 */
namespace Jalvarex.Lib.Services
{
	public interface IValidationService
	{
		bool TryParsePhoneNumber(string phone, string region, out string fullPhone);
	}
}
