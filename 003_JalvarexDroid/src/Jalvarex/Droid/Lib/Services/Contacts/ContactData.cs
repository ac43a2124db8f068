/*
 * Plain value holders for the kinds of contact details stored by the Android contacts provider:
 * names, phones, postal addresses, emails, websites, IM handles, nicknames, organizations, photos,
 * notes and identities. Each class reports its ContactDataType through DataType, and
 * ContactDroidExtensions.MimeType turns that type into the provider's content item type by
 * dictionary lookup. IsEmpty on each class decides from one to three key fields whether the entry
 * holds anything. Most classes derive equality and hash code from their ToString text, so two
 * entries that render the same line compare equal.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Provider;
using Xamarin.Android.Net;

namespace Jalvarex.Droid.Lib.Services.Contacts
{
    /// <summary>
    /// Holds the ids that place a data row under a contact and a raw contact, together with the
    /// row's MIME type string; it has no behavior of its own.
    /// </summary>
    class ContactDataMetaInfo
    {
        public long ContactId { get; set; }
        public long RawContactId { get; set; }
        public string MimeType { get; set; }
    }

    /// <summary>
    /// Structured name that also offers a last-name-first rendering through IContactDataAlternate.
    /// </summary>
    public sealed class ContactDataName : IContactData, IContactDataAlternate
    {
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public ContactDataType DataType => ContactDataType.StructuredName;
        /// <summary>
        /// MiddleName is not checked, so a name holding only a middle part counts as empty.
        /// </summary>
        public bool IsEmpty => string.IsNullOrWhiteSpace(FirstName) && string.IsNullOrWhiteSpace(LastName);

        public override string ToString()
        {
            // Parts are joined with single spaces and not trimmed, so missing parts leave extra
            // spaces; e.g. FirstName "Ana", MiddleName null and LastName "Ruiz" give "Ana  Ruiz"
            // with two spaces, and that text also drives equality.
            return $"{FirstName} {MiddleName} {LastName}";
        }

        public string ToStringAlternate()
        {
            // Same three parts in reverse order, again untrimmed.
            return $"{LastName} {MiddleName} {FirstName}";
        }

        public override bool Equals(object obj)
        {
            // Equality goes through the hash code, which comes from ToString, so two names with
            // the same rendered text, spacing included, are always equal.
            return obj != null && obj.GetHashCode() == GetHashCode();
        }

        public override int GetHashCode()
        {
            // The hash follows the current name parts, so changing a part after the object is
            // placed in a hash set or used as a dictionary key changes its hash.
            return ToString().GetHashCode();
        }
    }

    public sealed class ContactDataPhone : IContactData
    {
        public string Number { get; set; }
        public PhoneDataKind Kind { get; set; }
        public string CustomKind { get; set; }
        public ContactDataType DataType => ContactDataType.Phone;
        /// <summary>
        /// Only the number matters; a phone with a kind but no number is empty.
        /// </summary>
        public bool IsEmpty => string.IsNullOrWhiteSpace(Number);

        public override string ToString()
        {
            // The kind's label comes from GetDisplayName with CustomKind passed in; Trim only
            // strips the ends, so a blank number still leaves the label and colon.
            return $"{Kind.GetDisplayName(CustomKind)}: {Number}".Trim();
        }

        public override bool Equals(object obj)
        {
            // Kind label and number together decide equality, through the hash of this text.
            return obj != null && obj.GetHashCode() == GetHashCode();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }

    public sealed class ContactDataPostal : IContactData
    {
        public AddressDataKind Kind { get; set; }
        public string CustomKind { get; set; }
        public string Street { get; set; }
        public string Neighborhood { get; set; }
        public string Pobox { get; set; }
        public string Postcode { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string Country { get; set; }
        public ContactDataType DataType => ContactDataType.StructuredPostal;
        /// <summary>
        /// An address is empty only when street, postcode and city are all blank, so an entry
        /// holding just a country or PO box counts as empty.
        /// </summary>
        public bool IsEmpty => string.IsNullOrWhiteSpace(Street) && string.IsNullOrWhiteSpace(Postcode) && string.IsNullOrWhiteSpace(City);

        public override string ToString()
        {
            // Fields appear in PO box, street, neighborhood, postcode, city, region, country
            // order; blanks inside keep their spaces and only the ends are trimmed.
            return $"{Kind.GetDisplayName(CustomKind)}: {Pobox} {Street} {Neighborhood} {Postcode} {City} {Region} {Country}".Trim();
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetHashCode() == GetHashCode();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }

    public sealed class ContactDataEmail : IContactData
    {
        public EmailDataKind Kind { get; set; }
        public string CustomKind { get; set; }
        public string Address { get; set; }
        public string DisplayName { get; set; }
        public ContactDataType DataType => ContactDataType.Email;
        /// <summary>
        /// Empty when Address is blank, even if DisplayName is set.
        /// </summary>
        public bool IsEmpty => string.IsNullOrWhiteSpace(Address);

        public override string ToString()
        {
            // With no display name the text becomes the label, a colon, two spaces and the
            // bracketed address.
            return $"{Kind.GetDisplayName(CustomKind)}: {DisplayName} <{Address}>".Trim();
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetHashCode() == GetHashCode();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }

    public sealed class ContactDataWebsite : IContactData
    {
        public WebsiteDataKind Kind { get; set; }
        public string CustomKind { get; set; }
        public string Url { get; set; }
        public ContactDataType DataType => ContactDataType.Website;
        public bool IsEmpty => string.IsNullOrWhiteSpace(Url);

        public override string ToString()
        {
            return $"{Kind.GetDisplayName(CustomKind)}: {Url}".Trim();
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetHashCode() == GetHashCode();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }

    /// <summary>
    /// Unlike most classes here, this one keeps the default reference equality and hash code.
    /// </summary>
    public sealed class ContactDataIm : IContactData
    {
        public IMTypeDataKind Kind { get; set; }
        public string CustomKind { get; set; }
        public string Data { get; set; }
        public IMProtocolDataKind ProtocolKind { get; set; }
        public string CustomProtocolKind { get; set; }
        public ContactDataType DataType => ContactDataType.Im;
        public bool IsEmpty => string.IsNullOrWhiteSpace(Data);

        public override string ToString()
        {
            // The IM type and the protocol each get their label from GetDisplayName with their own
            // custom text.
            return $"{Kind.GetDisplayName(CustomKind)} ({ProtocolKind.GetDisplayName(CustomProtocolKind)}): {Data}".Trim();
        }
    }

    public sealed class ContactDataNickname : IContactData
    {
        public NicknameDataKind Kind { get; set; }
        public string CustomKind { get; set; }
        public string Name { get; set; }
        public ContactDataType DataType => ContactDataType.Nickname;
        public bool IsEmpty => string.IsNullOrWhiteSpace(Name);

        public override string ToString()
        {
            return $"{Kind.GetDisplayName(CustomKind)}: {Name}".Trim();
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetHashCode() == GetHashCode();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }

    /// <summary>
    /// Keeps the default reference equality and hash code, like ContactDataIm.
    /// </summary>
    public sealed class ContactDataOrganization : IContactData
    {
        public OrganizationDataKind Kind { get; set; }
        public string CustomKind { get; set; }
        public string Company { get; set; }
        public string Position { get; set; }
        public string Department { get; set; }
        public string JobDescription { get; set; }
        public string CompanySymbol { get; set; }
        public string OfficeLocation { get; set; }
        public ContactDataType DataType => ContactDataType.Organization;
        /// <summary>
        /// Only Company decides emptiness; a position or department alone counts as empty.
        /// </summary>
        public bool IsEmpty => string.IsNullOrWhiteSpace(Company);

        public override string ToString()
        {
            // The fixed words "at" and "in" and the parentheses appear even when the fields around
            // them are blank.
            return $"{Kind.GetDisplayName(CustomKind)}: {Company} ({CompanySymbol}): {Position} at {Department} ({JobDescription}) in {OfficeLocation}".Trim();
        }
    }

    public sealed class ContactDataPhoto : IContactData
    {
        public string FileId { get; set; }
        public string FileNiceId { get; set; }
        public byte[] Thumbnail { get; set; }
        /// <summary>
        /// Builds a new stream over the Thumbnail bytes on each call; Thumbnail must not be null
        /// here, as MemoryStream rejects a null buffer.
        /// </summary>
        public Bitmap ThumbnailAsBitmap() => BitmapFactory.DecodeStream(new System.IO.MemoryStream(Thumbnail));
        /// <summary>
        /// Treats FileId as a content URI and opens it read-only through the given ContentResolver;
        /// descriptor and stream are disposed once decoding returns.
        /// </summary>
        public Bitmap FileIdAsBitmap(Android.Content.ContentResolver contentResolver)
        {
            using (var descriptor = contentResolver.OpenAssetFileDescriptor(Android.Net.Uri.Parse(FileId), "r"))
            using (var stream = descriptor.CreateInputStream())
                return BitmapFactory.DecodeStream(stream);
        }
        public ContactDataType DataType => ContactDataType.Photo;
        /// <summary>
        /// Non-empty when either a FileId or a thumbnail with at least one byte is present.
        /// </summary>
        public bool IsEmpty => string.IsNullOrWhiteSpace(FileId) && (Thumbnail == null || Thumbnail.Length == 0);

        public override string ToString()
        {
            // Text, and so equality, depends on FileId alone: two photos with the same FileId but
            // different thumbnails are equal.
            return $"{FileId}".Trim();
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetHashCode() == GetHashCode();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }

    public sealed class ContactDataNote : IContactData
    {
        public string Note { get; set; }
        public ContactDataType DataType => ContactDataType.Note;
        public bool IsEmpty => string.IsNullOrWhiteSpace(Note);

        public override string ToString()
        {
            return $"{Note}".Trim();
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetHashCode() == GetHashCode();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }

    public sealed class ContactDataIdentity : IContactData
    {
        public string Identity { get; set; }
        public string Namespace { get; set; }
        public ContactDataType DataType => ContactDataType.Identity;
        public bool IsEmpty => string.IsNullOrWhiteSpace(Identity);

        public override string ToString()
        {
            // The "id=" and "ns=" markers are always present, so an identity with both parts blank
            // still renders as "id=, ns=".
            return $"id={Identity}, ns={Namespace}".Trim();
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetHashCode() == GetHashCode();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }

    public static class ContactDroidExtensions
    {
        /// <summary>
        /// One entry per ContactDataType used by the classes above, each mapped to the
        /// ContactsContract content item type string for that kind of row.
        /// </summary>
        private static readonly Dictionary<ContactDataType, string> MimeTypes = new Dictionary<ContactDataType, string>
        {
            { ContactDataType.StructuredName, ContactsContract.CommonDataKinds.StructuredName.ContentItemType },
            { ContactDataType.Phone, ContactsContract.CommonDataKinds.Phone.ContentItemType },
            { ContactDataType.StructuredPostal, ContactsContract.CommonDataKinds.StructuredPostal.ContentItemType },
            { ContactDataType.Email, ContactsContract.CommonDataKinds.Email.ContentItemType },
            { ContactDataType.Website, ContactsContract.CommonDataKinds.Website.ContentItemType },
            { ContactDataType.Im, ContactsContract.CommonDataKinds.Im.ContentItemType },
            { ContactDataType.Nickname, ContactsContract.CommonDataKinds.Nickname.ContentItemType },
            { ContactDataType.Organization, ContactsContract.CommonDataKinds.Organization.ContentItemType },
            { ContactDataType.Photo, ContactsContract.CommonDataKinds.Photo.ContentItemType },
            { ContactDataType.Note, ContactsContract.CommonDataKinds.Note.ContentItemType },
            { ContactDataType.Identity, ContactsContract.CommonDataKinds.Identity.ContentItemType }
        };

        public static string MimeType(this IContactData contactData)
        {
            // Indexer lookup, so a DataType missing from the table throws KeyNotFoundException,
            // and a null contactData throws before the lookup.
            return MimeTypes[contactData.DataType];
        }
    }
}
