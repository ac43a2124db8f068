/*
 * Declares the kinds of contact data plus two contracts. IContactData reports its kind and whether
 * it is empty, and IContactDataAlternate supplies an alternate string form.
 */
using Android.App;
using Android.Provider;
namespace Jalvarex.Droid.Lib.Services.Contacts
{
    public enum ContactDataType
    {
        StructuredName,
        Phone,
        StructuredPostal,
        Email,
        Website,
        Im,
        Nickname,
        Organization,
        Photo,
        Note,
        Identity,
    }
    public interface IContactData
    {
        ContactDataType DataType { get; }
        bool IsEmpty { get; }
    }

    public interface IContactDataAlternate
    {
        string ToStringAlternate();
    }
}
