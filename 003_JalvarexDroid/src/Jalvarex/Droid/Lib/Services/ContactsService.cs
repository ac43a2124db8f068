/*
 * Reads the device address book and lets the user pick a contact on Android, using MvvmCross for
 * navigation and activity lookup. HaveReadContactsPermission gives a three-valued answer, and
 * AskReadContactsAuthorization builds on it by asking the current top activity to request the
 * permission. The static readers query RawContactsEntity rows and turn each one, through
 * RawContactsEntityStream, into a pair of contact id and contact data. ReadContact groups those
 * pairs by contact id, and ConvertRawContact builds one RawContact per group that has a non-empty
 * name. PickContacts navigates to a picker screen and normalizes the chosen phone number for the
 * current region.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Database;
using Android.OS;
using Android.Provider;
using Jalvarex.Droid.Lib.Services.Contacts;
using Android.Content.PM;
using Jalvarex.Lib.Models.Contacts;
using MvvmCross;
using MvvmCross.Platforms.Android;
using MvvmCross.Navigation;
using Jalvarex.Lib.Services;
using Valvonix.Services;
using Valvonix.Toolbox;
using Valvonix.Toolbox.Tools;
using Task = System.Threading.Tasks.Task;

namespace Jalvarex.Droid.Lib.Services
{
    public class ContactsService : IContactsService
    {
        /// <summary>
        /// Returns true when the permission is granted or the OS is below Android 6. Returns null
        /// when the top activity says a rationale should be shown. Otherwise returns false, which
        /// includes the case where no top activity is resolved.
        /// </summary>
        public bool? HaveReadContactsPermission
        {
            get
            {
                // Android version bellow 6 do not have to check permissions
                if (Build.VERSION.SdkInt < BuildVersionCodes.M)
                    return true;

                if (Application.Context.CheckSelfPermission(Manifest.Permission.ReadContacts) == Permission.Granted)
                    return true;

                // With no top activity, the null-conditional chain yields null and `?? false`
                // turns it into false, so the getter answers false rather than null.
                bool isShouldShowRequestPermissionRationale =
                    Mvx.Resolve<IMvxAndroidCurrentTopActivity>()?.Activity.ShouldShowRequestPermissionRationale(Manifest.Permission.ReadContacts) ?? false;
                if (!isShouldShowRequestPermissionRationale)
                    return false;

                return null;
            }
        }

        #region ContactsService

        /// <summary>
        /// Returns null when navigation gives no result, or when the chosen phone number cannot be
        /// parsed. A contact without a phone number is returned unchanged.
        /// </summary>
        public async Task<RawContact> PickContacts(IValidationService validationService)
        {
            var param = new ContactPropertyPickerViewModelParam();
            var navigationService = Mvx.Resolve<IMvxNavigationService>();
            var result = await navigationService.Navigate<ContactPropertyPickerViewModel, ContactPropertyPickerViewModelParam, ContactPropertyPickerViewModelResult>(param);

            string phoneNumber = result?.Contact?.PhoneNumber;
            if (phoneNumber != null)
            {
                // The current region's name is passed to the validation service together with the
                // raw number. The service writes the normalized form into the same variable
                // through its out parameter.
                var currentRegion = RegionInfo.CurrentRegion.Name;

                if (!validationService.TryParsePhoneNumber(phoneNumber, currentRegion, out phoneNumber))
                    return null;
            
                // Overwrites the picked number with the parsed output, so callers only ever see a
                // number that passed validation.
                result.Contact.PhoneNumber = phoneNumber;
            }

            return result?.Contact;
        }

        /// <summary>
        /// GroupBy reads the whole input before yielding the first group and keeps groups in order
        /// of each id's first appearance, so the sort order of Contacts or ContactsSorted is
        /// preserved. Distinct drops repeated data entries within a contact, according to the
        /// equality that IContactData types define.
        /// </summary>
        private IEnumerable<RawContact> ReadContact(IEnumerable<Tuple<long, IContactData>> contactRawData)
        {
            var groups = contactRawData
                .GroupBy(contact => contact.Item1, contact => contact.Item2)
                .Select(fullContact => (Id: fullContact.Key, Datas: fullContact.Distinct()));

            foreach (var (_, datas) in groups)
            {
                RawContact rawContact = ConvertRawContact(datas);
                if (rawContact!=null)
                    yield return rawContact;
            }
        }

        /// <summary>
        /// Returns null when no name entry exists or the first one is empty. Otherwise it takes the
        /// first non-empty email and phone in row order. For example, the data [Name, Phone(empty),
        /// Phone 555] gives PhoneNumber 555 and a null Email.
        /// </summary>
        private static RawContact ConvertRawContact(IEnumerable<IContactData> contactRawData)
        {
            var contactRawDataList = contactRawData.ToList();

            var contactDataName = contactRawDataList.FirstOrDefault(cp => cp is ContactDataName) as ContactDataName;
            // contact name is mandatory. If missing, skip the contact
            if (contactDataName == null || contactDataName.IsEmpty)
                return null;

            var emailList = contactRawDataList.Where(cp => cp is ContactDataEmail && !cp.IsEmpty).Cast<ContactDataEmail>().ToList();
            var phoneList = contactRawDataList.Where(cp => cp is ContactDataPhone && !cp.IsEmpty).Cast<ContactDataPhone>().ToList();

            return new RawContact
            {
                FirstName = contactDataName.FirstName,
                MiddleName = contactDataName.MiddleName,
                LastName = contactDataName.LastName,
                Email = emailList.Count>0 ? emailList[0].Address : null,
                PhoneNumber = phoneList.Count>0 ? phoneList[0].Number : null
            };
        }

        /// <summary>
        /// Reads every row at the given URI with no selection, sort order or cancellation. Each row
        /// the stream can decode becomes an (id, data) pair.
        /// </summary>
        private static IEnumerable<Tuple<long, IContactData>> Contact(global::Android.Net.Uri contactUri)
        {
            using (var cursor = Application.Context.ContentResolver.Query(contactUri, null, null, null, null))
            {
                var stream = new RawContactsEntityStream(cursor);
                while (cursor.MoveToNext())
                {
                    var currentRow = stream.Read();
                    if (currentRow!=null)
                        yield return Tuple.Create(currentRow.Item1.ContactId, currentRow.Item2);
                }

                // This line is reached only after every row has been read. If the caller stops
                // enumerating early, the iterator's disposal still runs the using block and
                // releases the cursor.
                cursor.Close();
            }
        }

        /// <summary>
        /// Makes a single query over all raw contacts, keeping rows that are not deleted and have a
        /// data id. The rows are ordered by contact_id, so ReadContact sees each contact's rows
        /// together. Cancellation is checked after each row, so a row that has already been read is
        /// still yielded before the iterator stops.
        /// </summary>
        internal static IEnumerable<Tuple<long, IContactData>> Contacts(CancellationToken cancel)
        {
            // we use RawContactsEntity, it's the only way to have everything at the same time
            // https://developer.android.com/reference/android/provider/ContactsContract.RawContactsEntity.html

            // we use raw, but we get back only contacts, removing deleted contacts and those without phone numbers
            var contactUri = RawContactsEntity.ContentUri;
            using (var cursor = Application.Context.ContentResolver.Query(
                contactUri,
                null,
                "deleted = ? and data_id is not NULL",
                new[]
                {
                    "0" // filter deleted = 0
                },
                "contact_id,_id,data_id" // sort raw contacts id, so we group contact's row the right way
            ))
            {
                var stream = new RawContactsEntityStream(cursor);
                while (cursor.MoveToNext())
                {
                    var currentRow = stream.Read();
                    if (currentRow!=null)
                        yield return Tuple.Create(currentRow.Item1.ContactId, currentRow.Item2);

                    if (cancel.IsCancellationRequested)
                        yield break;
                }

                cursor.Close();
            }
        }

        /// <summary>
        /// Lists contact ids from ContactsContract.Contacts ordered by the alternative sort key. It
        /// then runs one RawContactsEntity query per contact, so the output follows that order
        /// instead of raw contact_id order.
        /// </summary>
        internal static IEnumerable<Tuple<long, IContactData>> ContactsSorted(CancellationToken cancel)
        {
            using (ICursor cursorContact = Application.Context.ContentResolver.Query(
                ContactsContract.Contacts.ContentUri,
                new[] {"_id"},
                null,
                null,
                "sort_key_alt ASC"
            ))
            {
                while (cursorContact.MoveToNext())
                {
                    // The id is converted to a string because selection arguments must be strings.
                    string contactId = cursorContact.GetLong(0).ToString();

                    using (var cursor = Application.Context.ContentResolver.Query(
                        RawContactsEntity.ContentUri,
                        null,
                        "contact_id = ? and deleted = ? and data_id is not NULL",
                        new[]
                        {
                            contactId,
                            "0" // filter deleted = 0
                        },
                        "contact_id,_id,data_id" // sort raw contacts id, so we group contact's row the right way
                    ))
                    {
                        var stream = new RawContactsEntityStream(cursor);
                        while (cursor.MoveToNext())
                        {
                            var currentRow = stream.Read();
                            if (currentRow != null)
                                yield return Tuple.Create(currentRow.Item1.ContactId, currentRow.Item2);

                            if (cancel.IsCancellationRequested)
                                yield break;
                        }

                        cursor.Close();
                    }

                    // Checking cancellation again between contacts stops the loop even when a
                    // contact's inner query returned no rows.
                    if (cancel.IsCancellationRequested)
                        yield break;
                }

                cursorContact.Close();
            }

        }

        #endregion

        // Observing authorization events - ISystemAuthorization
        public Observable<bool?> WhenAuthorizationChange
            => new Observable<bool?>(action => whenAuthorizationChangeActions.Add(action), disposeWhenAllUnsubscribed: true)
                .WhenSubscribed(action => action(this.HaveReadContactsPermission));

        /// <summary>
        /// Returns true at once if the permission is already granted. It returns null when the top
        /// activity cannot host the request or the result count does not match. Otherwise it
        /// returns true only if every result is Granted: [Granted] gives true, [Denied] gives
        /// false, and a null array gives null.
        /// </summary>
        public async Task<bool?> AskReadContactsAuthorization()
        {
            // checking permission
            if (HaveReadContactsPermission == true)
                return true;

            // modal
            var topActivity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>()?.Activity;
            if (!(topActivity is IActivityWithCallback modalActivity))
            {
                Vap.Trace($"top activity {topActivity?.GetType()} must implement IActivityWithCallback to use this method");
                return null;
            }

            var permissionList = new List<string> {Manifest.Permission.ReadContacts};
            var (_, grantResults) = await modalActivity.StartRequestPermissions(permissionList.ToArray());

            return grantResults?.Length == permissionList.Count ? grantResults.All(r => r == Permission.Granted) : (bool?)null;
        }

        private readonly ActionList<bool?> whenAuthorizationChangeActions = new ActionList<bool?>();
    }
}
