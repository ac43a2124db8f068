/*
 * Backs the profile-editing screen by editing a clone of the session user through bindable
 * properties. Most text setters re-run ValidateForm, so ModelState tracks the current field
 * values. Initialize starts two background tasks: one splits the stored phone into region and
 * local parts once the ValidationService is ready, and one reloads the user from the API and swaps
 * it in only while the form is untouched. OnWillBack decides whether leaving is allowed and sends
 * the edited user to the API when its hash differs from the one taken at construction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Jalvarex.ApiModels.Entities;
using Jalvarex.ApiSharedPcl.Requests;
using Jalvarex.Lib;
using Jalvarex.Lib.Models;
using Jalvarex.Lib.Models.Bindings;
using static Jalvarex.Lib.Models.Regions;
using Jalvarex.Lib.Resources;
using Jalvarex.Lib.Services;
using Jalvarex.ViewModels.Common;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.ViewModels;
using Valvonix.Mvvmcross.PicturePicker;
using Valvonix.MvvmCross.UserInteraction;
using Valvonix.Toolbox.Tools;
using Exception = System.Exception;
using IMvxBundle = MvvmCross.ViewModels.IMvxBundle;

namespace Jalvarex.ViewModels.Home
{
    public class MyInfoViewModel : BaseViewModel
    {
        private readonly IUserInteraction ui;
        /// <summary>
        /// Index 0 is an empty entry, so Civility indexes this array with the enum value and the
        /// setter maps back with IndexOf; a value not in the array gives -1.
        /// </summary>
        private static readonly string[] Civilities = { "", Texts.MyInfo_Civility_Mister, Texts.MyInfo_Civility_Madam };
        /// <summary>
        /// Display names for vehicle types, with an empty entry first so the enum value indexes it
        /// directly.
        /// </summary>
        private readonly string[] vehiculeTypes;
        private readonly UserSession userSession;
        private readonly ApiClient apiClient;
        private string phoneRegion;
        private string phone;
        private ValidationService validationService;
        public ModelState ModelState { get; }
        /// <summary>
        /// Hash of the user clone taken in the constructor; OnWillBack and the background refresh
        /// treat equality with the current hash as no edits.
        /// </summary>
        private readonly int formHash;
        /// <summary>
        /// Maps country code to display name and is used both ways: the Country getter looks up by
        /// code, and the setter searches by display name.
        /// </summary>
        private readonly Dictionary<string, string> countries;
        public FocusInteraction FocusInteraction { get; } = new FocusInteraction();

        /// <summary>
        /// Working copy of the session user; changes stay here until OnWillBack sends it to the
        /// API.
        /// </summary>
        private UserInfo User { get; set; }
        public string FirstName { get => User.FirstName; set { User.FirstName = value; ValidateForm(); RaisePropertyChanged(); } }
        public string LastName { get => User.LastName; set { User.LastName = value; ValidateForm(); RaisePropertyChanged(); } }
        /// <summary>
        /// Writes the session rather than the clone, so a new photo does not change the hash
        /// compared with formHash; OnWillBack still saves the session on its unchanged path, which
        /// persists it.
        /// </summary>
        public string PhotoUrl { get => userSession.Photo; set { userSession.Photo = value; RaisePropertiesChanged(nameof(HasPhoto), nameof(PhotoUrl)); } }
        public bool HasPhoto => !string.IsNullOrEmpty(userSession.Photo);
        public string Civility { get => Civilities[(int)User.Civility]; set { User.Civility = (UserCivility)Array.IndexOf(Civilities, value);   RaisePropertyChanged(); } }
        public DateTime? DateOfBirth { get => User.DateOfBirth; set { User.DateOfBirth = value; RaisePropertyChanged(); } }

        public string AddressLine1 { get => User.PostalAddress.Line1; set { User.PostalAddress.Line1 = value; ValidateForm(); RaisePropertyChanged(); } }
        public string AddressLine2 { get => User.PostalAddress.Line2; set { User.PostalAddress.Line2 = value; ValidateForm(); RaisePropertyChanged(); } }
        public string AddressCity { get => User.PostalAddress.City; set { User.PostalAddress.City = value; ValidateForm(); RaisePropertyChanged(); } }
        public string AddressZip { get => User.PostalAddress.Zip; set { User.PostalAddress.Zip = value; ValidateForm(); RaisePropertyChanged(); } }
        public string Country
        {
            // Returns an empty string when no code is stored; a code missing from countries leaves
            // c null because TryGetValue resets the out value.
            get { string c = ""; if (!string.IsNullOrWhiteSpace(User.PostalAddress.Country)) countries.TryGetValue(User.PostalAddress.Country, out c); return c; }
            // Reverse lookup by display name; First throws when no entry has that name, so only
            // names taken from countries can be assigned.
            set { User.PostalAddress.Country = countries.First(kp => kp.Value == value).Key; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Read-only here, because the type changes only through SelectVehiculeTypeCommand, which
        /// raises the change itself.
        /// </summary>
        public string VehiculeType => this.vehiculeTypes[(int)User.VehiculeInfo.VehiculeType.Value];
        /// <summary>
        /// The plate is trimmed before storing, so surrounding spaces never reach validation or the
        /// API.
        /// </summary>
        public string VehiculePlate { get => User.VehiculeInfo.Plate; set { User.VehiculeInfo.Plate = value.Trim(); ValidateForm(); RaisePropertyChanged(); } }
        public string VehiculeBrand { get => User.VehiculeInfo.Brand; set { User.VehiculeInfo.Brand = value; ValidateForm(); RaisePropertyChanged(); } }
        public string VehiculeModel { get => User.VehiculeInfo.Model; set { User.VehiculeInfo.Model = value; ValidateForm(); RaisePropertyChanged(); } }

        /// <summary>
        /// Both phone setters rebuild User.Phone as the region value followed directly by the local
        /// number, with no separator; a blank local number clears it whatever the region.
        /// </summary>
        public string PhoneRegion { get => phoneRegion; set { SetProperty(ref phoneRegion, value); User.Phone = string.IsNullOrWhiteSpace(phone) ? string.Empty : this.PhoneRegion + phone; ValidateForm(); } }
        public string Phone { get => phone; set { SetProperty(ref phone, value); User.Phone = string.IsNullOrWhiteSpace(value) ? string.Empty : this.PhoneRegion + phone; ValidateForm(); } }
        public bool IsPhoneReadOnly => false;

        public string OtherInfos { get => User.MedicalInfo.OtherInfos; set { User.MedicalInfo.OtherInfos = value; RaisePropertyChanged(); } }

        /// <summary>
        /// Unknown shows the prompt text; any other value v shows BloodGroups[v - 1], so value 1
        /// maps to the first entry.
        /// </summary>
        public string BloodGroup => User.MedicalInfo.BloodGroup == Jalvarex.ApiModels.Entities.BloodGroup.Unknown ? Texts.MedicalInfo_BloodGroup_Choose : MedicalInfo.BloodGroups[(int)User.MedicalInfo.BloodGroup - 1];

        public MyInfoViewModel(IUserInteraction ui, UserSession userSession, ApiClient apiClient) : base(true)
        {
            this.ui = ui;
            this.userSession = userSession;
            this.apiClient = apiClient;
            User = userSession.User.Clone();
            // Splits the localized list on ';' or ',', drops empty pieces and trims each, so "A;
            // B,C" becomes "", "A", "B", "C".
            this.vehiculeTypes = new[] { "" }.Concat(Texts.VehiculeTypeWheels.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.TrimSafe())).ToArray();

            countries = Helpers.GetCountries();
            // Country is blank both when no code is stored and when the stored code is not in
            // countries, so either case falls back to the device region, but only if that region
            // is listed.
            if (string.IsNullOrWhiteSpace(this.Country))
            {
                //try choose default country from culture
                var region = RegionInfo.CurrentRegion.TwoLetterISORegionName;
                if (countries.ContainsKey(region)) User.PostalAddress.Country = region;
            }

            ModelState = new ModelState(this.BackCancel.Token);
            // Re-raising ModelState lets bindings refresh error displays after each validation
            // pass.
            ModelState.Validated += delegate { RaisePropertyChanged(nameof(ModelState)); };

            // Taken after the default country is applied, so that default alone does not count as
            // an edit.
            this.formHash = this.User.GetHashCode();
            ValidateForm(false);//quick check in order to display asterisks
        }

        public override Task Initialize()
        {
            // Until this exists, ValidateForm skips the phone check and the service plate check.
            validationService = new ValidationService(this.BackCancel.Token);
            Task.Run(async () => 
            {
                // Waits for the service, then stops if the screen was left meanwhile.
                await validationService.InitTask;
                if (this.BackCancel.Token.IsCancellationRequested)
                    return;

                // The fields are written directly instead of through the setters, so User.Phone is
                // not rebuilt from the parts before ValidateForm runs.
                var parts = validationService.SeparatePhoneParts(User.Phone, this.IsPhoneReadOnly);
                phone = parts.Item1;
                phoneRegion = parts.Item2;
                ValidateForm();
                RaisePropertyChanged(nameof(this.PhoneRegion));
                RaisePropertyChanged(nameof(this.Phone));
            });

            //refresh profil in background
            Task.Run(async () =>
            {
                // On success the session copy is replaced and saved even when the form holds
                // edits; only the on-screen clone is protected.
                var result = await this.apiClient.RefreshUser(this.BackCancel.Token);
                if (result.IsSuccess)
                {
                    userSession.User = result.User;
                    userSession.SaveSession();
                    await InvokeOnMainThreadAsync(() =>
                    {
                        if (this.formHash != this.User.GetHashCode())
                            return;//edited meanwhile => keep the edits
                        User = userSession.User.Clone();
                        RaiseAllPropertiesChanged();
                        // Phone is validated only if the service has finished initializing;
                        // otherwise the first task validates it once the service is ready.
                        ValidateForm(validationService.InitTask.IsCompleted);
                    });
                }
            });
            
            return Task.FromResult(true);
        }

        public override async Task<bool> OnWillBack()
        {
            if (this.formHash == this.User.GetHashCode())
            {
                userSession.SaveSession();
                return true;//no change => just close
            }
            // With invalid edits the view may close only when the confirm dialog returns false; a
            // true result keeps the user on the form.
            if (!this.ModelState.IsValid)
            {
                return !await this.ui.Confirm(Texts.MyInfo_FormHasErrors, null, Texts.MyInfo_FormFix, Texts.MyInfo_FormDontFix);
            }

            // Sends the current UI culture name, such as "fr-FR", with the profile.
            User.Language = CultureInfo.CurrentCulture.Name;

            // The activity indicator stays up until dismiss is cancelled, right after the API call
            // returns.
            var dismiss = new CancellationTokenSource();
            ui.ActivityIndicator(dismiss.Token);
            var result = await this.apiClient.SetUserInfo(User, this.BackCancel.Token);
            dismiss.Cancel();
            if (result.IsSuccess)
            {
                // The user returned by the server replaces the session copy.
                userSession.User = result.Value.User;
                userSession.SaveSession();
                return true;
            }
            // Same rule as for invalid edits: a true dialog result keeps the form open after a
            // failed save.
            return !await ui.Confirm(Texts.SaveFailed, null, Texts.OK, Texts.CloseAndLooseChanges);
        }

        public IMvxAsyncCommand ChooseCivilityCommand => MakeCommand(async () => 
        {
            var index = await this.ui.Menu(CancellationToken.None, true, null, null, null, Civilities);
            // Menu results below 2 leave the civility unchanged, and a result n selects
            // Civilities[n - 2].
            if (index >= 2)
            {
                this.Civility = Civilities[index - 2];
            }
            // Focus moves to the civility field whether or not a value was picked.
            await this.FocusInteraction.Raise(nameof(Civility));
        });
        
        public IMvxAsyncCommand ChooseCountryCommand => MakeCommand(async () =>
        {
            // Display names sorted alphabetically; the sheet returns indexes into this same list,
            // which is used again to map the pick back, and the initial selection is -1 when
            // Country is not in it.
            var orderedCountries = countries.Values.OrderBy(v => v).Cast<object>().ToList();
            var options = new WheelPickerSheetViewModelOptions
            {
                Headline = Texts.MyInfo_ChooseCountry,
                SelectedItemsIndex = new List<int> { orderedCountries.IndexOf(this.Country) },
                DoneTitle = Texts.SignUpWithEmail_PhoneRegionPickerDone,
                ItemsSource = new List<IList<object>> { orderedCountries },
            };
            var list = await this.Navigation.Navigate<WheelPickerSheetViewModel, WheelPickerSheetViewModelOptions, List<int>>(options, PresentationConstants.PresentModalBundle);
            if (list != null)
            {
                // list[0] is the index picked in the single wheel column.
                this.Country = (string)orderedCountries.Skip(list[0]).First();
                await this.FocusInteraction.Raise(nameof(Country));
            }
        });

        public IMvxAsyncCommand SelectBirthDateCommand => MakeCommand(async () =>
        {
            var today = DateTime.Today;
            // With no date set the sheet starts 30 years before today, and it is limited to
            // between 90 and 10 years before today.
            var date = DateOfBirth ?? today.AddYears(-30);
            var min = today.AddYears(-90);
            var max = today.AddYears(-10);
            var options = new DatePickerSheetViewModelOptions
            {
                Headline = Texts.MyInfo_BirthDate,
                DoneTitle = Texts.SignUpWithEmail_PhoneRegionPickerDone,
                MinDate = min,
                MaxDate = max,
                InitialDate = date,
            };
            var result = await this.Navigation.Navigate<DatePickerSheetViewModel, DatePickerSheetViewModelOptions, DatePickerSheetViewModelResult>(options, PresentationConstants.PresentModalBundle);
            this.DateOfBirth = result.SelectedDate;
        });
        
        public IMvxAsyncCommand SelectVehiculeTypeCommand => MakeCommand(async () =>
        {
            var index = await this.ui.Menu(CancellationToken.None, true, Texts.SignInWithEmail_VehiculeTypeHint, Texts.Cancel, null, this.vehiculeTypes);
            // Result n maps to enum value n - 2; lower results leave the type unchanged.
            if (index >= 2)
            {
                User.VehiculeInfo.VehiculeType = (VehiculeTypeWheels) (index - 2);
                RaisePropertyChanged(nameof(this.VehiculeType));
            }
        });


        public IMvxAsyncCommand ChooseBloodTypeCommand => MakeCommand(async () =>
        {
            var index = await this.ui.Menu(CancellationToken.None, true, Texts.MedicalInfo_BloodGroup_Choose, Texts.Cancel, Texts.BloodGroup_Delete, MedicalInfo.BloodGroups);
            // Here the offset is 1: result n stores BloodGroup n - 1, and results below 1 change
            // nothing.
            if (index >= 1)
            {
                User.MedicalInfo.BloodGroup = (BloodGroup) (index - 1);
                RaisePropertiesChanged(nameof(BloodGroup));
            }
            await this.FocusInteraction.Raise(nameof(BloodGroup));

        });
        
        public ICommand SelectPictureCommand => MakeCommand(async () =>
        {
            var picturePicker = MvvmCross.Mvx.Resolve<IPicturePicker>();
            // Without a camera no menu is shown, and index 2 goes straight to the photo library.
            int index = 2;
            if (picturePicker.HasCamera)
            {
                index = await ui.Menu(CancellationToken.None, true, null, Texts.Cancel, null, 
                    Texts.MyInfo_SelectPhoto, 
                    Texts.MyInfo_TakePhoto
                );
            }

            if (index >= 2)
            {
                // A new GUID file name in the cache folder keeps each picked photo apart from
                // earlier ones.
                var targetFile = Path.Combine(App.CacheFolderPath, $"profilePic-{Guid.NewGuid()}.img");
                bool succeed;
                // Result 2 picks from the library and any higher result takes a photo; both paths
                // limit the image to 500 by 500.
                if (index == 2) succeed = await picturePicker.ChoosePictureFromLibrary(targetFile, null, 500, 500, 80);
                else succeed = await picturePicker.TakePicture(targetFile, null, 500, 500, 0, true, false);

                if (succeed)
                {
                    Log.Trace($"Image saved to {targetFile}");
                    // PhotoUrl is set only when the picker reports success, so a cancelled pick
                    // keeps the old photo.
                    this.PhotoUrl = targetFile;
                }
            }
        });
        
        public IMvxAsyncCommand SelectPhoneRegionCommand => MakeCommand(async () =>
        {
            // Rows read "display name value" in JalvarexRegions order, and the picked index is
            // mapped back through Values in the same order.
            var options = new WheelPickerSheetViewModelOptions
            {
                Headline = Texts.SignUpWithEmail_PhoneRegionPickerTitle,
                SelectedItemsIndex = new List<int> { JalvarexRegions.Values.ToList().IndexOf(this.PhoneRegion) },
                DoneTitle = Texts.SignUpWithEmail_PhoneRegionPickerDone,
                ItemsSource = new List<IList<object>> { JalvarexRegions.Select(kp =>
                {
                    var region = kp.Key.GetDisplayName();
                    return $"{region} {kp.Value}";
                }).Cast<object>().ToList() },
            };
            var list = await this.Navigation.Navigate<WheelPickerSheetViewModel, WheelPickerSheetViewModelOptions, List<int>>(options, PresentationConstants.PresentModalBundle);
            if (list != null)
            {
                PhoneRegion = JalvarexRegions.Values.Skip(list[0]).First();
            }
        });
        
        private void ValidateForm(bool includePhone = true)
        {
            // Required-field errors apply only to users with a valid subscription; length limits
            // apply to everyone.
            bool hasSubscription = User.HasValidSubscription;
            // Errors for this pass are collected inside the group opened here.
            using (ModelState.StartValidationGroup(null, true))
            {
                if (FirstName?.Length > 50)
                    ModelState.AddModelError(nameof(FirstName), Texts.Form_FieldTooLong);
                else if (hasSubscription && string.IsNullOrWhiteSpace(this.FirstName))
                    ModelState.AddModelError(nameof(FirstName), Texts.Form_RequiredField);

                if (LastName?.Length > 50)
                    ModelState.AddModelError(nameof(LastName), Texts.Form_FieldTooLong);
                else if (hasSubscription && string.IsNullOrWhiteSpace(this.LastName))
                    ModelState.AddModelError(nameof(LastName), Texts.Form_RequiredField);

                // Phone is checked only when includePhone is set, once the service exists, and
                // when a local number is entered, so a blank phone never gives an error.
                if (includePhone && validationService != null && !string.IsNullOrWhiteSpace(this.phone))
                {
                    if (phone.Length > 25)
                        ModelState.AddModelError(nameof(Phone), Texts.Form_FieldTooLong);
                    else
                        ModelState.AddModelError(nameof(Phone), validationService.ValidatePhoneNumber(this.User.Phone, internationalPhone =>
                        {
                            // The service may rewrite User.Phone to an international form; the
                            // local phone field shown on screen is not changed.
                            this.User.Phone = internationalPhone;
                        }));
                }

                // Address fields are optional: only non-blank values are length-checked, so a
                // 39-character first line fails the 38 limit.
                if (!string.IsNullOrWhiteSpace(AddressLine1) && AddressLine1.Length > 38)
                    ModelState.AddModelError(nameof(AddressLine1), Texts.Form_FieldTooLong);
                if (!string.IsNullOrWhiteSpace(AddressLine2) && AddressLine2.Length > 38)
                    ModelState.AddModelError(nameof(this.AddressLine2), Texts.Form_FieldTooLong);
                if (!string.IsNullOrWhiteSpace(AddressZip) && AddressZip.Length > 8)
                    ModelState.AddModelError(nameof(this.AddressZip), Texts.Form_FieldTooLong);
                if (!string.IsNullOrWhiteSpace(AddressCity) && AddressCity.Length > 30)
                    ModelState.AddModelError(nameof(this.AddressCity), Texts.Form_FieldTooLong);

                // The plate gets one check: too long above 20 characters, otherwise required for
                // subscribers, otherwise the service format check once the service exists.
                if (VehiculePlate?.Length > 20)
                    ModelState.AddModelError(nameof(VehiculePlate), Texts.Form_FieldTooLong);
                else 
                {
                    if (hasSubscription && string.IsNullOrWhiteSpace(VehiculePlate))
                        ModelState.AddModelError(nameof(VehiculePlate), Texts.Form_RequiredField);
                    else if (validationService != null)
                        ModelState.AddModelError(nameof(VehiculePlate), validationService.ValidateVehiculePlate(VehiculePlate));
                }
                // An Unknown vehicle type counts as missing only for subscribers.
                if (hasSubscription && User.VehiculeInfo.VehiculeType == VehiculeTypeWheels.Unknown)
                {
                    ModelState.AddModelError(nameof(VehiculeType), Texts.Form_RequiredField);
                }

                if (VehiculeBrand?.Length > 20)
                    ModelState.AddModelError(nameof(VehiculeBrand), Texts.Form_FieldTooLong);
                else if (hasSubscription && string.IsNullOrWhiteSpace(VehiculeBrand))
                    ModelState.AddModelError(nameof(VehiculeBrand), Texts.Form_RequiredField);

                if (VehiculeModel?.Length > 12)
                    ModelState.AddModelError(nameof(VehiculeModel), Texts.Form_FieldTooLong);
                else if (hasSubscription && string.IsNullOrWhiteSpace(VehiculeModel))
                    ModelState.AddModelError(nameof(VehiculeModel), Texts.Form_RequiredField);

                // Medical notes are never required, only capped at 1000 characters.
                if (this.OtherInfos?.Length > 1000)
                    ModelState.AddModelError(nameof(OtherInfos), Texts.Form_FieldTooLong);
            }
        }
    }
}
