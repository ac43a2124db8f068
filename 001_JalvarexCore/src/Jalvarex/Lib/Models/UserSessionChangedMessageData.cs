namespace Jalvarex.Lib.Models
{
	/// <summary>
	/// Payload of the MvxMessage published when the signed-in user or their profile changes.
	/// </summary>
	public class UserSessionChangedMessageData
	{
	}
}
