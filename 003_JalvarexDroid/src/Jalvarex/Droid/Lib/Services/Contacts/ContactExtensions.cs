/*
 * Turns the current row of an Android contact-data cursor into a typed contact record and gives
 * labels to the records' kind values. ContactDataTypes creates each record type once to map its
 * data type to the type. RawContactsEntityStream builds a second map from each type's MIME type to
 * a private reader method found by name. Read takes the cursor's current row, gets its ids and
 * MIME type, and dispatches to the matching reader. It returns the pair, or null when the row has
 * no data id, has an unknown MIME type or yields an empty record. The GetDisplayName overloads
 * return a non-blank custom label if there is one, and otherwise name the kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Database;
using Android.Provider;

namespace Jalvarex.Droid.Lib.Services.Contacts
{
    public static class ContactExtensions
    {
        /// <summary>
        /// With no custom label and a kind other than Custom, Work maps to "Work" and every other
        /// kind to "Other". Otherwise customKind is returned as is, so Custom with a blank label
        /// returns that blank or null value.
        /// </summary>
        public static string GetDisplayName(this OrganizationDataKind kind, string customKind)
        {
            if (string.IsNullOrWhiteSpace(customKind) && kind != OrganizationDataKind.Custom)
            {
                switch (kind)
                {
                    case OrganizationDataKind.Work: return "Work";
                    default:
                        return "Other";
                }
            }

            return customKind;
        }

        /// <summary>
        /// A non-blank custom label, or the Custom kind, returns customKind unchanged, possibly
        /// null or blank. Default maps to an empty string and the listed kinds to fixed English
        /// labels. Any other value falls through to null.
        /// </summary>
        public static string GetDisplayName(this NicknameDataKind kind, string customKind)
        {
            if (!string.IsNullOrWhiteSpace(customKind) || kind == NicknameDataKind.Custom)
                return customKind;

            switch (kind)
            {
                case NicknameDataKind.Default: return "";
                case NicknameDataKind.OtherName: return "Other";
                case NicknameDataKind.MaidenName: return "Maiden name";
                case NicknameDataKind.ShortName: return "Short name";
                case NicknameDataKind.Initials: return "Initials";
            }

            return null;
        }

        /// <summary>
        /// Same rule as the overloads above, except that without a custom label the enum's ToString
        /// is the label: a defined member gives its name, and an undefined number cast from the
        /// cursor gives its digits.
        /// </summary>
        public static string GetDisplayName(this IMTypeDataKind kind, string customKind)
        {
            if (!string.IsNullOrWhiteSpace(customKind) || kind == IMTypeDataKind.Custom)
                return customKind;
            return kind.ToString();
        }

        public static string GetDisplayName(this IMProtocolDataKind kind, string customKind)
        {
            if (!string.IsNullOrWhiteSpace(customKind) || kind == IMProtocolDataKind.Custom)
                return customKind;
            return kind.ToString();
        }

        /// <summary>
        /// Custom label first, then the enum name, as for the instant-messaging kinds.
        /// </summary>
        public static string GetDisplayName(this WebsiteDataKind kind, string customKind)
        {
            if (!string.IsNullOrWhiteSpace(customKind) || kind == WebsiteDataKind.Custom)
                return customKind;
            return kind.ToString();
        }

        public static string GetDisplayName(this EmailDataKind kind, string customKind)
        {
            if (!string.IsNullOrWhiteSpace(customKind) || kind == EmailDataKind.Custom)
                return customKind;
            return kind.ToString();
        }

        public static string GetDisplayName(this AddressDataKind kind, string customKind)
        {
            if (!string.IsNullOrWhiteSpace(customKind) || kind == AddressDataKind.Custom)
                return customKind;
            return kind.ToString();
        }

        /// <summary>
        /// Phone kinds follow the same rule; the kind is whatever integer the phone reader cast
        /// from data2.
        /// </summary>
        public static string GetDisplayName(this PhoneDataKind kind, string customKind)
        {
            if (!string.IsNullOrWhiteSpace(customKind) || kind == PhoneDataKind.Custom)
                return customKind;
            return kind.ToString();
        }

        /// <summary>
        /// Built once when the class is first used. Each listed type is created through its
        /// parameterless constructor to read its DataType, which becomes the key. Two types
        /// reporting the same DataType would make ToDictionary throw, which fails the type's
        /// initialization.
        /// </summary>
        public static readonly IReadOnlyDictionary<ContactDataType, Type> ContactDataTypes = new[]
            {
                typeof(ContactDataName),
                typeof(ContactDataPhone),
                typeof(ContactDataPostal),
                typeof(ContactDataEmail),
                typeof(ContactDataWebsite),
                typeof(ContactDataIm),
                typeof(ContactDataPhoto),
                typeof(ContactDataNickname),
                typeof(ContactDataOrganization),
                typeof(ContactDataNote),
                typeof(ContactDataIdentity),
            }.ToDictionary(t => ((IContactData) Activator.CreateInstance(t)).DataType, t => t);
    }

    /// <summary>
    /// Reads one contact data record from the current row of a cursor whose rows carry a raw
    /// contact id, contact id, data id, MIME type and generic data columns. Read never moves the
    /// cursor; the caller positions it before each call.
    /// </summary>
    internal class RawContactsEntityStream
    {
        private readonly ICursor cursor;
        /// <summary>
        /// MIME type to reader method, filled once in the static constructor.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, System.Reflection.MethodInfo> Readers;

        static RawContactsEntityStream()
        {
            // Each record type's MimeType() becomes the key, and the private instance method named
            // "Read" plus the type's name becomes the value. For example, ContactDataNote maps to
            // ReadContactDataNote, so renaming a reader or a record type breaks this lookup.
            Readers = ContactExtensions.ContactDataTypes.Select(kp => kp.Value)
                .ToDictionary(t => ((IContactData) Activator.CreateInstance(t)).MimeType(),
                    t => typeof(RawContactsEntityStream)
                        .GetMethod("Read" + t.Name,
                            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance));
        }

        public RawContactsEntityStream(ICursor cursor)
        {
            this.cursor = cursor;
        }

        /// <summary>
        /// Returns null for a row without data, for a MIME type with no reader, or for a record
        /// whose IsEmpty is true. Otherwise it returns the row's meta info with the reader's
        /// record.
        /// </summary>
        public Tuple<ContactDataMetaInfo, IContactData> Read()
        {
            var meta = ReadRawContactAndDataType();
            if (meta == null)
                return null;

            if (Readers.TryGetValue(meta.MimeType, out var methodInfo))
            {
                // Invoked through reflection with no arguments; the reader reads the same cursor
                // row as the meta info above.
                var read = (IContactData) methodInfo.Invoke(this, null);
                return read.IsEmpty ? null : Tuple.Create(meta, read);
            }

            return null;
        }

        private ContactDataMetaInfo ReadRawContactAndDataType()
        {
            if (cursor.IsNull(cursor.GetColumnIndex("data_id")))
            {
                return null; // incomplete data
            }

            // _id is taken as the raw contact id and contact_id as the contact id; the MIME type
            // selects the reader in Read.
            return new ContactDataMetaInfo
            {
                RawContactId = cursor.GetLong(cursor.GetColumnIndex("_id")),
                ContactId = cursor.GetLong(cursor.GetColumnIndex("contact_id")),
                MimeType = cursor.GetString(cursor.GetColumnIndex("mimetype")),
            };
        }

        /// <summary>
        /// Preserve keeps these readers from being linked away, since they are reached only through
        /// reflection. The given, middle and family name parts come from data2, data5 and data3.
        /// </summary>
        [Android.Runtime.Preserve]
        private IContactData ReadContactDataName() => new ContactDataName
        {
            FirstName = cursor.GetString(cursor.GetColumnIndex("data2")),
            MiddleName = cursor.GetString(cursor.GetColumnIndex("data5")),
            LastName = cursor.GetString(cursor.GetColumnIndex("data3")),
        };

        /// <summary>
        /// The kind is the integer in data2 cast directly to the enum, and data3 holds the custom
        /// label that GetDisplayName prefers.
        /// </summary>
        [Android.Runtime.Preserve]
        private IContactData ReadContactDataPhone() => new ContactDataPhone
        {
            Number = cursor.GetString(cursor.GetColumnIndex("data1")),
            Kind = (PhoneDataKind) cursor.GetInt(cursor.GetColumnIndex("data2")),
            CustomKind = cursor.GetString(cursor.GetColumnIndex("data3")),
        };

        /// <summary>
        /// The dataN columns are read out of numeric order; for example, the postcode comes from
        /// data9 and the country from data10.
        /// </summary>
        [Android.Runtime.Preserve]
        private IContactData ReadContactDataPostal() => new ContactDataPostal
        {
            Kind = (AddressDataKind) cursor.GetInt(cursor.GetColumnIndex("data2")),
            CustomKind = cursor.GetString(cursor.GetColumnIndex("data3")),
            Street = cursor.GetString(cursor.GetColumnIndex("data4")),
            Neighborhood = cursor.GetString(cursor.GetColumnIndex("data6")),
            Pobox = cursor.GetString(cursor.GetColumnIndex("data5")),
            Postcode = cursor.GetString(cursor.GetColumnIndex("data9")),
            City = cursor.GetString(cursor.GetColumnIndex("data7")),
            Region = cursor.GetString(cursor.GetColumnIndex("data8")),
            Country = cursor.GetString(cursor.GetColumnIndex("data10")),
        };

        /// <summary>
        /// The address is in data1 and the display name in data4, with kind and label in data2 and
        /// data3 as for phones.
        /// </summary>
        [Android.Runtime.Preserve]
        private IContactData ReadContactDataEmail() => new ContactDataEmail
        {
            Kind = (EmailDataKind) cursor.GetInt(cursor.GetColumnIndex("data2")),
            CustomKind = cursor.GetString(cursor.GetColumnIndex("data3")),
            Address = cursor.GetString(cursor.GetColumnIndex("data1")),
            DisplayName = cursor.GetString(cursor.GetColumnIndex("data4")),
        };

        [Android.Runtime.Preserve]
        private IContactData ReadContactDataWebsite() => new ContactDataWebsite
        {
            Kind = (WebsiteDataKind) cursor.GetInt(cursor.GetColumnIndex("data2")),
            CustomKind = cursor.GetString(cursor.GetColumnIndex("data3")),
            Url = cursor.GetString(cursor.GetColumnIndex("data1")),
        };

        /// <summary>
        /// This record carries two kind and label pairs: type in data2 and data3, and protocol in
        /// data5 and data6.
        /// </summary>
        [Android.Runtime.Preserve]
        private IContactData ReadContactDataIm() => new ContactDataIm
        {
            Kind = (IMTypeDataKind) cursor.GetInt(cursor.GetColumnIndex("data2")),
            CustomKind = cursor.GetString(cursor.GetColumnIndex("data3")),
            ProtocolKind =
                (IMProtocolDataKind) cursor.GetInt(cursor.GetColumnIndex("data5")),
            CustomProtocolKind = cursor.GetString(cursor.GetColumnIndex("data6")),
            Data = cursor.GetString(cursor.GetColumnIndex("data1")),
        };

        /// <summary>
        /// The photo's file id is read as a string from data14 and the thumbnail bytes from data15.
        /// </summary>
        [Android.Runtime.Preserve]
        private IContactData ReadContactDataPhoto() => new ContactDataPhoto
        {
            FileId = cursor.GetString(cursor.GetColumnIndex("data14")),
            Thumbnail = cursor.GetBlob(cursor.GetColumnIndex("data15")),
        };

        [Android.Runtime.Preserve]
        private IContactData ReadContactDataNickname() => new ContactDataNickname
        {
            Kind = (NicknameDataKind) cursor.GetInt(cursor.GetColumnIndex("data2")),
            CustomKind = cursor.GetString(cursor.GetColumnIndex("data3")),
            Name = cursor.GetString(cursor.GetColumnIndex("data1")),
        };

        /// <summary>
        /// Kind and label come from data2 and data3, and the organization fields from data1, data4
        /// to data7, and data9.
        /// </summary>
        [Android.Runtime.Preserve]
        private IContactData ReadContactDataOrganization() => new ContactDataOrganization
        {
            Kind = (OrganizationDataKind) cursor.GetInt(cursor.GetColumnIndex("data2")),
            CustomKind = cursor.GetString(cursor.GetColumnIndex("data3")),
            Company = cursor.GetString(cursor.GetColumnIndex("data1")),
            Position = cursor.GetString(cursor.GetColumnIndex("data4")),
            Department = cursor.GetString(cursor.GetColumnIndex("data5")),
            JobDescription = cursor.GetString(cursor.GetColumnIndex("data6")),
            CompanySymbol = cursor.GetString(cursor.GetColumnIndex("data7")),
            OfficeLocation = cursor.GetString(cursor.GetColumnIndex("data9")),
        };

        [Android.Runtime.Preserve]
        private IContactData ReadContactDataNote() => new ContactDataNote
        {
            Note = cursor.GetString(cursor.GetColumnIndex("data1")),
        };

        /// <summary>
        /// data1 holds the identity and data2 its namespace.
        /// </summary>
        [Android.Runtime.Preserve]
        private IContactData ReadContactDataIdentity() => new ContactDataIdentity
        {
            Identity = cursor.GetString(cursor.GetColumnIndex("data1")),
            Namespace = cursor.GetString(cursor.GetColumnIndex("data2")),
        };
    }
}
