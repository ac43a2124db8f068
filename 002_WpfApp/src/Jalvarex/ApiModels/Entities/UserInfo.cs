/*
 * Aggregates one user's profile: identity, contact details, language settings, claims, medical
 * data, emergency contacts, postal address, vehicle and subscription. Nested objects start as
 * fresh instances so callers can set their fields directly, and Clone relies on three of them
 * being non-null. Phone and Claims pass through the converters in this folder, so odd server
 * shapes end up as strings or null. Computed flags check subscription validity and profile
 * completeness, and GetHashCode folds most fields into one value.
 */
using System.Collections.Generic;
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using SQLite;

namespace Jalvarex.ApiModels.Entities
{
    /// <summary>
    /// M and F reuse the values of Mister and Madam (1 and 2), so either spelling maps to the same
    /// member.
    /// </summary>
    public enum UserCivility
    {
        Unknown,
        Mister,
        Madam,
        M = Mister,
        F = Madam
    }

    public enum VehiculeTypeWheels
    {
        Unknown,
        OneWheel,
        TwoWheels,
        ThreeWheels,
        FourWheels
    }

    public class UserInfo
    {
        public const string DistributeurClaim = "distributor";

        public UserCivility Civility { get; set; }

        [MaxLength(50)]
        public string FirstName { get; set; }

        [MaxLength(50)]
        public string LastName { get; set; }

        [MaxLength(30)]
        public string DisplayName { get; set; }

        public DateTime? DateOfBirth { get; set; }

        [MaxLength(200)]
        public string Email { get; set; }

        /// <summary>
        /// A non-string JSON value such as {} reads as null instead of failing the whole user.
        /// </summary>
        [MaxLength(25)]
        [JsonConverter(typeof(DrupalFixEmptyObjectInsteadOfString))]
        public string Phone { get; set; }

        [MaxLength(8)]
        public string EcallLanguage { get; set; }

        /// <summary>
        /// A JSON array of claim names is stored joined with ';', e.g. ["distributor","x"] becomes
        /// "distributor;x".
        /// </summary>
        [MaxLength(200)]
        [JsonConverter(typeof(DrupalFixArrayToString))]
        public string Claims { get; set; }

        /// <summary>
        /// MedicalInfo, PostalAddress and VehiculeInfo start non-null; Clone reads their members
        /// directly, so they must stay non-null when it is called.
        /// </summary>
        public MedicalInfo MedicalInfo { get; set; } = new MedicalInfo();

        public List<Contact> Contacts { get; set; } = new List<Contact>();

        [MaxLength(8)]
        public string Language { get; set; } = CultureInfo.CurrentCulture.Name;

        public PostalAddress PostalAddress { get; set; } = new PostalAddress();
        public VehiculeInfo VehiculeInfo { get; set; } = new VehiculeInfo();

        public SubscriptionInfo Subscription { get; set; }
        public bool IsPhoneConfirmed { get; set; }

        /// <summary>
        /// True only when a subscription exists and its end lies after the current local instant;
        /// an end equal to now already counts as expired.
        /// </summary>
        public bool HasValidSubscription => Subscription != null && Subscription.DateEnd > DateTimeOffset.Now;

        /// <summary>
        /// Requires name, email and phone plus a vehicle with plate, brand, model and a known wheel
        /// type; whitespace-only text counts as missing.
        /// </summary>
        public bool IsCompleteForBeneficiary =>
            !string.IsNullOrWhiteSpace(FirstName) &&
            !string.IsNullOrWhiteSpace(LastName) &&
            !string.IsNullOrWhiteSpace(Email) &&
            !string.IsNullOrWhiteSpace(Phone) &&
            this.VehiculeInfo != null &&
            !string.IsNullOrWhiteSpace(this.VehiculeInfo.Plate) &&
            !string.IsNullOrWhiteSpace(this.VehiculeInfo.Brand) &&
            !string.IsNullOrWhiteSpace(this.VehiculeInfo.Model) &&
            this.VehiculeInfo.VehiculeType != VehiculeTypeWheels.Unknown;

        public bool IsRequiredComplete => !string.IsNullOrWhiteSpace(Email);

        public DateTimeOffset? DatePhoneValidationExpires { get; set; }

        /// <summary>
        /// Contacts and Claims are left out, so changing only them keeps the same hash; nested
        /// objects add their own hashes, or 0 when null.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 27;
                hash = (13 * hash) + Civility.GetHashCode();
                hash = (13 * hash) + (FirstName?.GetHashCode() ?? 0);
                hash = (13 * hash) + (LastName?.GetHashCode() ?? 0);
                hash = (13 * hash) + (DisplayName?.GetHashCode() ?? 0);
                hash = (13 * hash) + (DateOfBirth?.GetHashCode() ?? 0);
                hash = (13 * hash) + (this.MedicalInfo?.GetHashCode() ?? 0);
                hash = (13 * hash) + (Email?.GetHashCode() ?? 0);
                hash = (13 * hash) + (Phone?.GetHashCode() ?? 0);
                hash = (13 * hash) + (EcallLanguage?.GetHashCode() ?? 0);
                hash = (13 * hash) + (Language?.GetHashCode() ?? 0);
                hash = (13 * hash) + (this.PostalAddress?.GetHashCode() ?? 0);
                hash = (13 * hash) + (this.VehiculeInfo?.GetHashCode() ?? 0);
                hash = (13 * hash) + (Subscription?.GetHashCode() ?? 0);
                hash = (13 * hash) + (IsPhoneConfirmed.GetHashCode());
                hash = (13 * hash) + (DatePhoneValidationExpires?.GetHashCode() ?? 0);
                return hash;
            }
        }

        /// <summary>
        /// Copies scalars and builds new MedicalInfo, PostalAddress and VehiculeInfo objects, but
        /// shares the Subscription instance and the Contact objects; Contacts becomes a new list of
        /// the same items, or stays null.
        /// </summary>
        public UserInfo Clone()
        {
            return new UserInfo
            {
                Civility = this.Civility,
                FirstName = this.FirstName,
                LastName = this.LastName,
                DisplayName = this.DisplayName,
                DateOfBirth = this.DateOfBirth,
                Email = this.Email,
                Phone = this.Phone,
                EcallLanguage = this.EcallLanguage,
                Claims = this.Claims,
                Language = this.Language,
                IsPhoneConfirmed = this.IsPhoneConfirmed,
                DatePhoneValidationExpires = this.DatePhoneValidationExpires,
                MedicalInfo = new MedicalInfo
                {
                    BloodGroup = this.MedicalInfo.BloodGroup,
                    OtherInfos = this.MedicalInfo.OtherInfos
                },
                PostalAddress = new PostalAddress
                {
                    City = this.PostalAddress.City,
                    Country = this.PostalAddress.Country,
                    Line1 = this.PostalAddress.Line1,
                    Line2 = this.PostalAddress.Line2,
                    Zip = this.PostalAddress.Zip
                },
                VehiculeInfo = new VehiculeInfo
                {
                    VehiculeType = this.VehiculeInfo.VehiculeType,
                    Plate = this.VehiculeInfo.Plate,
                    Brand = this.VehiculeInfo.Brand,
                    Model = this.VehiculeInfo.Model
                },
                Subscription = this.Subscription,
                Contacts = this.Contacts?.ToList()
            };
        }
    }
}
