/*
 * Validates user input (passwords, vehicle plates, emails, phone numbers) and returns localized
 * messages, an empty list meaning valid. It also splits a stored phone number into a national
 * number and a "+code" dial prefix. Phone handling relies on libphonenumber's PhoneNumberUtil,
 * loaded on a background task 800 ms after construction. Until isInitReady is set,
 * ValidatePhoneNumber falls back to a regex. TryParsePhoneNumber and SeparatePhoneParts call pnu
 * directly, so InitTask must have completed first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using static Jalvarex.Lib.Models.Regions;
using Jalvarex.Lib.Tools;
using Jalvarex.Lib.Resources;
using PhoneNumbers;
using Valvonix.MvvmCross.UserInteraction;
using Valvonix.Toolbox.Tools;

using static System.Globalization.CultureInfo;

namespace Jalvarex.Lib.Services
{
    public class ValidationService : IValidationService
    {
        /// <summary>
        /// Null until the init task has run; it stays null if the delay is cancelled.
        /// </summary>
        private PhoneNumberUtil pnu;
        /// <summary>
        /// Set only after pnu is assigned, so a true value implies pnu is usable.
        /// </summary>
        private bool isInitReady;
        
        /// <inheritdoc />
        public Task InitTask { get; }

        public ValidationService(CancellationToken cancel)
        {
            // A cancelled delay ends the task without loading, leaving isInitReady false.
            InitTask = Task.Run(async () =>
                                {
                                    // init after a 800 msec delay
                                    try
                                    {
                                        await Task.Delay(800, cancel).ConfigureAwait(false);
                                    }
                                    catch (TaskCanceledException)
                                    {
                                        //app is stopping
                                        return;
                                    }
                                    pnu = PhoneNumberUtil.GetInstance();
                                    isInitReady = true;
                                });
        }

        public List<string> ValidatePassword(string password)
        {
            var messages = new List<string>();
            // Only length is checked: 8 or more characters passes.
            if (password.Length < 8)
            {
                messages.Add(Texts.Validation_Password_NotLongEnough);
            }
            return messages;
        }

        public List<string> ValidateVehiculePlate(string plate)
        {
            var messages = new List<string>();
            // Null is checked as an empty string.
            if (!validateVehiculePlateRegex.IsMatch(plate ?? string.Empty))
            {
                messages.Add(Texts.Validation_Plate_Invalid);
            }
            return messages;
        }

        /// <summary>
        /// Attempt to split full phone number into country and national phone number
        /// </summary>
        private Tuple<int, ulong?> SeparatePhonePartsInternal(string phone)
        {
            // Try to split phone number with intl code from full phone number.
            if (string.IsNullOrWhiteSpace(phone))
            {
                // Empty input yields the current region's dial code and no national number.
                return Tuple.Create(pnu.GetCountryCodeForRegion(RegionInfo.CurrentRegion.TwoLetterISORegionName),
                                    (ulong?) null);
            }

            try
            {
                // The current region is the default, so "0612345678" under region FR gives country
                // code 33 and national number 612345678.
                var phoneNumber = pnu.Parse(phone, RegionInfo.CurrentRegion.TwoLetterISORegionName);
                return Tuple.Create(phoneNumber.CountryCode, (ulong?) phoneNumber.NationalNumber);
            }
            catch (NumberParseException)
            {
                return Tuple.Create(pnu.GetCountryCodeForRegion(RegionInfo.CurrentRegion.TwoLetterISORegionName),
                                    (ulong?) null);
            }
        }

        /// <summary>
        /// Tries to parse a phone number.
        /// </summary>
        /// <param name="phone">The phone number to parse</param>
        /// <param name="region">The two letters ISO region name of the phone number. null means current region.</param>
        /// <param name="fullPhone">Phone number formatted in international syntax</param>
        /// <returns>true if the phone number is recognized as valid.</returns>
        public bool TryParsePhoneNumber(string phone, string region, out string fullPhone)
        {
            fullPhone = null;

            try
            {
                // A null region means the current region; a given one is upper-cased first.
                var phoneNumber = pnu.ParseAndKeepRawInput(phone,
                                                           region?.ToUpper() ??
                                                           RegionInfo.CurrentRegion.TwoLetterISORegionName);
                // Parsing alone is not enough; the number must also be valid. It is then returned
                // as e.g. "+33 6 12 34 56 78".
                if (pnu.IsValidNumber(phoneNumber))
                {
                    fullPhone = pnu.Format(phoneNumber, PhoneNumberFormat.INTERNATIONAL);
                    return true;
                }
            }
            catch (NumberParseException)
            {
            }

            return false;
        }

        /// <inheritdoc />
        public List<string> ValidatePhoneNumber(string phone, Action<string> internationalPhoneAction)
        {
            var messages = new List<string>();
            if (!isInitReady)
            {
                //fallback to simple regex
                var regexOptions = CurrentCulture.TextInfo.IsRightToLeft
                                       ? RegexOptions.RightToLeft
                                       : RegexOptions.None;
                // Accepts an optional leading '+' followed by digits and whitespace: "+33 612"
                // passes, "06-12" fails. RTL cultures match right to left.
                var m = Regex.Match(phone, @"^\s*\+?[0-9\s]+$", regexOptions);
                if (!m.Success)
                {
                    messages.Add(Texts.Validation_Phone_Invalid);
                    return messages;
                }
            }
            else
            {
                try
                {
                    var phoneNumber = pnu.ParseAndKeepRawInput(phone, RegionInfo.CurrentRegion.TwoLetterISORegionName);
                    if (!pnu.IsValidNumber(phoneNumber))
                    {
                        messages.Add(Texts.Validation_Phone_Invalid);
                    }
                    else
                    {
                        // The callback gets the E.164 form, e.g. "+33612345678", only for valid
                        // numbers.
                        internationalPhoneAction(pnu.Format(phoneNumber, PhoneNumberFormat.E164));
                    }
                }
                catch (NumberParseException)
                {
                    messages.Add(Texts.Validation_Phone_Invalid);
                    return messages;
                }
            }

            return messages;
        }

        public List<string> ValidateEmail(string email)
        {
            var messages = new List<string>();
            if (email.Contains(" "))
            {
                messages.Add(Texts.Validation_Email_CanNotHaveSpace);
            }
            // Both checks are independent, so an address with a space can produce two messages.
            if (!email.IsValidEmail(false))
            {
                messages.Add(Texts.Validation_Email_Invalid);
            }
            return messages;
        }

        /// <inheritdoc />
        public Tuple<string, string> SeparatePhoneParts(string userPhone, bool isPhoneReadOnly)
        {
            var phone = SeparatePhonePartsInternal(userPhone);
            // The national number as text, or empty when parsing failed.
            var currentUserPhone = phone.Item2.HasValue ? phone.Item2.ToString() : string.Empty;
            var phoneCode = $"+{phone.Item1}";

            //perform some corrections
            if (!isPhoneReadOnly && !JalvarexRegions.ContainsValue(phoneCode))
            {
                //take the current region if it is in the proposed list, else the first one
                if (!JalvarexRegions.TryGetValue(RegionInfo.CurrentRegion.TwoLetterISORegionName, out phoneCode))
                {
                    phoneCode = JalvarexRegions.Values.First();
                }
                //remove phone number that could was wrong country
                currentUserPhone = string.Empty;
            }

            return Tuple.Create(currentUserPhone, phoneCode);
        }

        /// <summary>
        /// ASCII letters, digits and hyphens only; an empty plate matches because of the star.
        /// </summary>
        private readonly Regex validateVehiculePlateRegex
            = new Regex("^[A-Za-z0-9-]*$", CurrentCulture.TextInfo.IsRightToLeft
                                                  ? RegexOptions.RightToLeft
                                                  : RegexOptions.None);

        // ReSharper disable InconsistentNaming
        private static readonly char[] Digits = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
    }
}
