/*
 * Streams the device contacts into one flat list where each contact's header row is followed by
 * its phone and email rows. The list can be filtered by name, and picking a row returns that phone
 * or email along with the contact's name. Initialize subscribes to authorization changes. When
 * access is granted, a background task reads the contacts and changes the list only on the main
 * thread; when it is refused, the picker asks for permission and then closes with an empty result.
 * SearchText switches Items between the full list and a filtered copy, and flags "No result" when
 * nothing is left.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Android.Graphics;
using Jalvarex.Droid.Lib.Services.Contacts;
using Jalvarex.Lib.Models.Bindings;
using Jalvarex.Lib.Models.Contacts;
using Jalvarex.ViewModels;
using Valvonix.Toolbox;
using Valvonix.Toolbox.Tools;

namespace Jalvarex.Droid.Lib.Services
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class ContactPropertyPickerViewModel : BaseViewModel<ContactPropertyPickerViewModelParam, ContactPropertyPickerViewModelResult>
    {
        /// <summary>
        /// A different IContactsService implementation would throw InvalidCastException at this
        /// cast.
        /// </summary>
        private readonly ContactsService contactsService;
        private IDisposable contactsServiceWhenAuthorizedObserver;
        /// <summary>
        /// Replaced for each read; it is cancelled when authorization changes again or when
        /// BackCancel's token fires.
        /// </summary>
        private CancellationTokenSource cancelReadContacts;

        /// <summary>
        /// Master list filled by ReadContacts; Items refers either to this list or to a filtered
        /// copy of it.
        /// </summary>
        private readonly ObservableCollectionEx<ContactPickerObject> allItems = new ObservableCollectionEx<ContactPickerObject>();

        private string searchText;
        private ObservableCollectionEx<ContactPickerObject> currentItems;
        public ObservableCollectionEx<ContactPickerObject> Items
        {
            get => currentItems;
            set => SetProperty(ref currentItems, value);
        }

        public string SearchText
        {
            get => searchText;
            set => OnSearchTextChanging(value);
        }

        public ModelState ModelState { get; }

        public ContactPropertyPickerViewModel(IContactsService contactsService)
        {
            this.contactsService = (ContactsService)contactsService;

            // Starts unfiltered and shares the master list, so rows read in later appear at once.
            Items = allItems;

            ModelState = new ModelState(BackCancel.Token);
            // Re-raises ModelState so bindings read its errors again after each validation.
            ModelState.Validated += (sender, args) => RaisePropertyChanged(nameof(ModelState));
        }

        private void OnSearchTextChanging(string newFilter)
        {
            if (searchText == newFilter) return;
            // Blank or whitespace text clears the filter, and searchText is stored as null rather
            // than the blank value.
            if (string.IsNullOrWhiteSpace(newFilter))
            {
                if (searchText != null)
                {
                    searchText = null;
                    Items = allItems;
                }
            }
            else
            {
                searchText = newFilter;
                var lowerSearchText = searchText.ToLowerInvariant();
                // Only header rows are matched, against their lowercase full name, and then every
                // row that shares a matched ContactId is kept. This keeps a contact's phones and
                // emails with it: typing "Ma" matches the header "Martin Anne", and its phone and
                // email rows come along.
                var matchingContactIds = allItems.ToList().Where(o => o is ContactPickerItem c && c.FullNameLower?.Contains(lowerSearchText) == true).Select(o => o.ContactId).Distinct().ToHashSet();
                var filter = allItems.Where(o => matchingContactIds.Contains(o.ContactId));
                Items = new ObservableCollectionEx<ContactPickerObject>(filter);
            }

            // Errors are cleared on every change, so only the current state is reported; an empty
            // unfiltered list also gets "No result".
            ModelState.Clear(null, true);
            if (Items.Count == 0)
            {
                ModelState.AddModelError(nameof(SearchText), "No result");
            }
        }

        public override Task Initialize()
        {
#pragma warning disable CS4014
            // Leaving through back also cancels any contact read that is still running.
            BackCancel.Token.Register(() => cancelReadContacts?.Cancel());
            contactsServiceWhenAuthorizedObserver = contactsService.WhenAuthorizationChange.Subscribe(async isAuthorized =>
            {
                //Cancel the precedent readContacts if any
                cancelReadContacts?.Cancel();
                
                // Any value other than true, including null, leads to a permission request.
                if (isAuthorized != true)
                {
                    isAuthorized = await contactsService.AskReadContactsAuthorization();
                }

                if (isAuthorized == true)
                {
                    //Read is resource consuming, don't want to wait
                    Task.Run(async () =>
                    {
                        cancelReadContacts = new CancellationTokenSource();
                        try
                        {
                            // Every exception, including cancellation, is caught here, so the
                            // background task ends quietly.
                            await ReadContacts(cancelReadContacts.Token);
                        }
                        catch (Exception)
                        {
                        }
                    });
                }
                else
                {
                    // Refusal closes the picker with a result whose Contact is left unset.
                    await Navigation.Close(this, new ContactPropertyPickerViewModelResult());
                }
            }, null, true);
#pragma warning restore CS4014

            // Returns a completed task without waiting for permission or for the contacts to be
            // read.
            return Task.FromResult(false);
        }

        protected override Task CloseOnBack()
        {
            return Navigation.Close(this, new ContactPropertyPickerViewModelResult());
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // The subscription survives a view that is only being recreated and is released only
            // when the view is finishing.
            if (viewFinishing)
                contactsServiceWhenAuthorizedObserver?.Dispose();
            base.ViewDestroy(viewFinishing);
        }

        /// <summary>
        /// Each (contact id, data) pair from ContactsSorted either updates the contact's header row
        /// or adds a phone or email row after that contact's existing rows. Scanning runs on the
        /// calling thread; every change to allItems is sent to the main thread.
        /// </summary>
        private async Task ReadContacts(CancellationToken cancel)
        {
            // The list is cleared on the main thread because it may be bound to the list view.
            await InvokeOnMainThreadAsync(() => allItems.Clear());
            
            if (cancel.IsCancellationRequested) return;

            foreach (var (id, data) in ContactsService.ContactsSorted(cancel))
            {
                ContactPickerObject itemToAdd = null;
                int insertPos = -1;

                // Finds the contact's header row; the result is -1 when this is the contact's
                // first data item.
                var itemPos = allItems.FindIndex(c => c.ContactId == id && c is ContactPickerItem);
                var item = itemPos == -1 ? null : (ContactPickerItem)allItems[itemPos];

                // Name and photo change the header in place; phone and email also create their own
                // row. Data of any other type adds nothing when no header exists yet.
                switch (data)
                {
                    case ContactDataName n:
                        if (item == null) item = new ContactPickerItem { ContactId = id };
                        item.Name = n;
                        break;
                    case ContactDataPhoto p:
                        if (item == null) item = new ContactPickerItem { ContactId = id };
                        item.Photo = p;
                        break;
                    case ContactDataEmail e:
                        if (item == null) item = new ContactPickerItem { ContactId = id };
                        itemToAdd = new ContactPickerItemEmail { ContactId = id, Email = e};
                        break;
                    case ContactDataPhone p:
                        if (item == null) item = new ContactPickerItem { ContactId = id };
                        itemToAdd = new ContactPickerItemPhone { ContactId = id, Phone = p};
                        break;
                }

                // Nothing is inserted when only an existing header's name or photo changed.
                if (itemToAdd != null || (itemPos == -1 && item != null))
                {
                    var items = new List<ContactPickerObject>();

                    // For a new contact, the header goes first and is followed by its first phone
                    // or email row, if any, both appended at the end.
                    if (itemPos == -1)
                    {
                        items.Add(item);
                    }
                    else if (itemToAdd != null)
                    {
                        // The insert position is just after the header and the run of same-id rows
                        // that follow it. Example: a header at 3 with same-id rows at 4 and 5,
                        // followed by another contact at 6, gives insertPos 6.
                        insertPos = itemPos + 1 + allItems.Skip(itemPos + 1).TakeWhile(item_ => item_.ContactId == id).Count();
                        // A position at the end of the list becomes an append.
                        if (insertPos >= allItems.Count)
                        {
                            insertPos = -1;
                        }
                    }
                    
                    if (itemToAdd != null) items.Add(itemToAdd);

                    await InvokeOnMainThreadAsync(() =>
                    {
                        if (insertPos == -1) allItems.AddRange(items);
                        else allItems.InsertRange(insertPos, items);
                    });
                }
            }
        }

        public ICommand ItemSelectedCommand => MakeCommand<ContactPickerObject>(item =>
        {
            // Header rows only title a group and return nothing.
            if (item is ContactPickerItem)
            { 
                //title clicked
                return;
            }

            var id = item.ContactId;
            // The header is looked up in the visible Items; filtering keeps each header with its
            // rows.
            var itemParent = (ContactPickerItem)Items.First(it => it.ContactId == id && it is ContactPickerItem);

            var email = item as ContactPickerItemEmail;
            var phone = item as ContactPickerItemPhone;
            // Only one of Email or PhoneNumber is set, depending on which kind of row was picked.
            var result = new RawContact
            {
                FirstName = itemParent.Name?.FirstName,
                MiddleName = itemParent.Name?.MiddleName,
                LastName = itemParent.Name?.LastName,
                Email = email?.Email.Address,
                PhoneNumber = phone?.Phone.Number,
            };
            
            Navigation.Close(this, new ContactPropertyPickerViewModelResult
            {
                Contact = result
            });
        });
    }

    public abstract class ContactPickerObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Groups a header row with its phone and email rows.
        /// </summary>
        public long ContactId { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when the value really changes, and reports whether it did.
        /// </summary>
        protected bool SetProp<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }

        protected void FireChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class ContactPickerItem : ContactPickerObject
    {
        private ContactDataName name;

        public ContactDataName Name
        {
            get => name;
            set
            {
                // FullName is derived from Name, so its change is raised here, and the lowercase
                // copy used by search is refreshed.
                if (SetProp(ref name, value))
                {
                    FireChanged(nameof(FullName));
                    FullNameLower = FullName.ToLowerInvariant();
                } 
            }
        }

        /// <summary>
        /// Write-only: converts the photo to a bitmap when it is set and notifies bindings of the
        /// new thumbnail.
        /// </summary>
        public ContactDataPhoto Photo { set
        {
            ThumbnailBitmap = value.ThumbnailAsBitmap();
            FireChanged(nameof(ThumbnailBitmap));
        }}

        /// <summary>
        /// Last name comes first; TrimStart removes the leading space when there is no last name,
        /// so FirstName "Anne" alone gives "Anne".
        /// </summary>
        public string FullName => $"{Name?.LastName} {Name?.FirstName}".TrimStart();
        public string FullNameLower { get; private set; }

        public Bitmap ThumbnailBitmap { get; private set; }

    }

    public class ContactPickerItemPhone : ContactPickerObject
    {
        public ContactDataPhone Phone { get; set; }
        /// <summary>
        /// Reads Phone.Number, so Phone must be set before this row is bound.
        /// </summary>
        public string Value => Phone.Number;
    }

    public class ContactPickerItemEmail : ContactPickerObject
    {
        public ContactDataEmail Email { get; set; }
        /// <summary>
        /// Reads Email.Address, so Email must be set before this row is bound.
        /// </summary>
        public string Value => Email.Address;
    }
}
