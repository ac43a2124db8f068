/*
 * Describes one contact: display order, name, email and phone, two per-contact switches for crash
 * notification and location sharing, and a relationship from ContactRelationship, with a hash over
 * all of them.
 */
using Newtonsoft.Json;

namespace Jalvarex.ApiModels.Entities
{
    public enum ContactRelationship
    {
        Unknown,
        Father,
        Mother,
        Sister,
        Brother,
        Other
    }


    public class Contact
    {
        public int Order { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public bool IsCrashNotificationEnabled { get; set; }
        public bool IsLocationShared { get; set; }

        public ContactRelationship Relationship { get; set; }

        /// <summary>
        /// Folds each property in declaration order as hash = 13 * hash + part, starting from 27;
        /// unchecked lets the product wrap instead of throwing, and a null string adds 0, so
        /// contacts with equal property values get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 27;
                hash = (13 * hash) + Order.GetHashCode();
                hash = (13 * hash) + (FirstName?.GetHashCode() ?? 0);
                hash = (13 * hash) + (LastName?.GetHashCode() ?? 0);
                hash = (13 * hash) + (Email?.GetHashCode() ?? 0);
                hash = (13 * hash) + (Phone?.GetHashCode() ?? 0);
                hash = (13 * hash) + IsCrashNotificationEnabled.GetHashCode();
                hash = (13 * hash) + IsLocationShared.GetHashCode();
                hash = (13 * hash) + Relationship.GetHashCode();
                return hash;
            }
        }
    }
}
