// Stand-in for Mono.Android's Android.Provider namespace (MediaStore, Settings, ContactsContract and its data kinds), for the contacts
// provider behind ContentResolver.Query (a few contacts in a table) and for the files behind content URIs (gallery, FileProvider).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content.Res;
using Android.Database;
using Android.Provider;

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }

    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionManageApplicationsSettings = "android.settings.MANAGE_APPLICATIONS_SETTINGS";

        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// The resolver is ignored: android_id always gives the same fixed string and any other
            /// name gives null, where Android reads the stored setting.
            /// </summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name) => name == AndroidId ? "a1b2c3d4e5f60718" : null;
        }
    }

    public static class ContactsContract
    {
        public static class Contacts
        {
            public static readonly Android.Net.Uri ContentUri = Android.Net.Uri.Parse("content://com.android.contacts/contacts");
        }

        public static class CommonDataKinds
        {
            public static class StructuredName
            {
                public const string ContentItemType = "vnd.android.cursor.item/name";
            }

            public static class Phone
            {
                public const string ContentItemType = "vnd.android.cursor.item/phone_v2";
            }

            public static class StructuredPostal
            {
                public const string ContentItemType = "vnd.android.cursor.item/postal-address_v2";
            }

            public static class Email
            {
                public const string ContentItemType = "vnd.android.cursor.item/email_v2";
            }

            public static class Website
            {
                public const string ContentItemType = "vnd.android.cursor.item/website";
            }

            public static class Im
            {
                public const string ContentItemType = "vnd.android.cursor.item/im";
            }

            public static class Nickname
            {
                public const string ContentItemType = "vnd.android.cursor.item/nickname";
            }

            public static class Organization
            {
                public const string ContentItemType = "vnd.android.cursor.item/organization";
            }

            public static class Photo
            {
                public const string ContentItemType = "vnd.android.cursor.item/photo";
            }

            public static class Note
            {
                public const string ContentItemType = "vnd.android.cursor.item/note";
            }

            public static class Identity
            {
                public const string ContentItemType = "vnd.android.cursor.item/identity";
            }
        }
    }

    /// <summary>ContactsContract.RawContactsEntity, placed where the app names it with only "using Android.Provider;" (droid.md D12).</summary>
    public static class RawContactsEntity
    {
        public static readonly Android.Net.Uri ContentUri = Android.Net.Uri.Parse("content://com.android.contacts/raw_contact_entities");
    }

    public enum PhoneDataKind
    {
        Custom = 0,
        Mobile = 2
    }

    public enum AddressDataKind
    {
        Custom = 0
    }

    public enum EmailDataKind
    {
        Custom = 0,
        Home = 1
    }

    public enum WebsiteDataKind
    {
        Custom = 0
    }

    public enum IMTypeDataKind
    {
        Custom = 0
    }

    public enum IMProtocolDataKind
    {
        Custom = -1
    }

    public enum NicknameDataKind
    {
        Custom = 0,
        Default = 1,
        OtherName = 2,
        MaidenName = 3,
        ShortName = 4,
        Initials = 5
    }

    public enum OrganizationDataKind
    {
        Custom = 0,
        Work = 1
    }
}

namespace Android.Content
{
    /// <summary>
    /// The contacts provider: <see cref="Contacts"/> (the host may change them) seen as the tables contacts (_id, display_name,
    /// sort_key_alt) and raw_contact_entities (one row per name, phone and e-mail). A selection is "column = ?", "column is
    /// NULL" or "column is not NULL" joined by "and"; a sort order is columns each with ASC or DESC.
    /// </summary>
    public partial class ContentResolver
    {
        private static readonly string[] EntityColumns = new[] { "_id", "contact_id", "deleted", "data_id", "mimetype" }
            .Concat(Enumerable.Range(1, 15).Select(i => "data" + i)).ToArray();

        public static List<(string FirstName, string LastName, string Phone, string Email)> Contacts { get; } = new List<(string, string, string, string)>
        {
            ("Marie", "Curie", "+33 6 12 34 56 78", "marie.curie@example.com"),
            ("Louis", "Pasteur", "+33 6 98 76 54 32", "louis.pasteur@example.com"),
            ("Ada", "Lovelace", "+44 7700 900123", null)
        };

        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            IEnumerable<Dictionary<string, object>> rows;
            string[] columns;
            if (uri.Equals(RawContactsEntity.ContentUri))
                (rows, columns) = (EntityRows(), EntityColumns);
            else if (uri.Equals(ContactsContract.Contacts.ContentUri))
                (rows, columns) = (Contacts.Select((c, i) => new Dictionary<string, object>
                {
                    ["_id"] = i + 1L, ["display_name"] = $"{c.FirstName} {c.LastName}", ["sort_key_alt"] = $"{c.LastName}, {c.FirstName}"
                }), new[] { "_id", "display_name", "sort_key_alt" });
            else
                throw new ArgumentException($"Unknown URL {uri}");

            var args = new Queue<string>(selectionArgs ?? new string[0]);
            foreach (var condition in Regex.Split(selection ?? "", @"\s+and\s+", RegexOptions.IgnoreCase).Where(c => c.Trim().Length > 0))
            {
                var words = condition.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words[1] == "=")
                {
                    var value = args.Dequeue();
                    rows = rows.Where(r => Convert.ToString(r.GetValueOrDefault(words[0]), CultureInfo.InvariantCulture) == value).ToList();
                }
                else
                {
                    var isNull = words.Length == 3;
                    rows = rows.Where(r => r.GetValueOrDefault(words[0]) == null == isNull).ToList();
                }
            }
            var ordered = rows.OrderBy(r => 0);
            foreach (var key in (sortOrder ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var words = key.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                ordered = words.Length > 1 && words[1].Equals("DESC", StringComparison.OrdinalIgnoreCase)
                    ? ordered.ThenByDescending(r => r.GetValueOrDefault(words[0]))
                    : ordered.ThenBy(r => r.GetValueOrDefault(words[0]));
            }
            // A projected column that the table lacks reads as null in every row here, whereas the
            // Android contacts provider rejects such a query.
            columns = projection ?? columns;
            return new MatrixCursor(columns, ordered.Select(r => columns.Select(c => r.GetValueOrDefault(c)).ToArray()).ToList());
        }

        /// <summary>No provider here holds contact photos.</summary>
        public AssetFileDescriptor OpenAssetFileDescriptor(Android.Net.Uri uri, string mode) => throw new FileNotFoundException($"No content provider: {uri}");

        private static IEnumerable<Dictionary<string, object>> EntityRows()
        {
            var dataId = 0L;
            for (var i = 0; i < Contacts.Count; i++)
            {
                var (firstName, lastName, phone, email) = Contacts[i];
                var data = new (string MimeType, object Data1, object Data2, object Data3)[]
                {
                    (ContactsContract.CommonDataKinds.StructuredName.ContentItemType, $"{firstName} {lastName}", firstName, lastName),
                    (ContactsContract.CommonDataKinds.Phone.ContentItemType, phone, (long)PhoneDataKind.Mobile, null),
                    (ContactsContract.CommonDataKinds.Email.ContentItemType, email, (long)EmailDataKind.Home, null)
                };
                foreach (var (mimeType, data1, data2, data3) in data.Where(d => d.Data1 != null))
                    yield return new Dictionary<string, object>
                    {
                        ["_id"] = i + 1L, ["contact_id"] = i + 1L, ["deleted"] = 0L, ["data_id"] = ++dataId,
                        ["mimetype"] = mimeType, ["data1"] = data1, ["data2"] = data2, ["data3"] = data3
                    };
            }
        }
    }
}

namespace Android.Content
{
    /// <summary>
    /// The files behind content URIs: the gallery's pictures (content://media/external/images/media/n, see <see cref="AddImage"/>) and
    /// the files a FileProvider shares.
    /// </summary>
    public partial class ContentResolver
    {
        private static readonly Dictionary<string, string> Files = new Dictionary<string, string>();

        /// <summary>Puts the picture in the gallery and gives its content URI.</summary>
        public static Android.Net.Uri AddImage(string path) => Share($"content://media/external/images/media/{Files.Count + 1}", path);

        internal static Android.Net.Uri Share(string uri, string path)
        {
            lock (Files)
                Files[uri] = Path.GetFullPath(path);
            return Android.Net.Uri.Parse(uri);
        }

        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(FilePath(uri));

        public Stream OpenOutputStream(Android.Net.Uri uri) => File.Create(FilePath(uri));

        private static string FilePath(Android.Net.Uri uri)
        {
            lock (Files)
                return Files.TryGetValue(uri.ToString(), out var path) ? path : throw new FileNotFoundException($"No content provider: {uri}");
        }
    }
}

namespace Android.Content.Res
{
    public class AssetFileDescriptor : Java.Lang.Object
    {
        private readonly string path;

        internal AssetFileDescriptor(string path)
        {
            this.path = path;
        }

        public Stream CreateInputStream() => File.OpenRead(path);
    }
}
