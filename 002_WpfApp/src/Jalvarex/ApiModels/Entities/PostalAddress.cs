/*
 * Holds a postal address as two lines, city, zip and country, with a hash over all five.
 */
using SQLite;

namespace Jalvarex.ApiModels.Entities
{
    public class PostalAddress
    {
        public string Line1 { get; set; }

        public string Line2 { get; set; }

        public string City { get; set; }

        public string Zip { get; set; }

        public string Country { get; set; }


        /// <summary>
        /// Each part goes through hash = 13 * hash + part from 27; a null part adds 0, so an
        /// all-null address hashes to 27 * 13^5 = 10024911.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 27;
                hash = (13 * hash) + (Line1?.GetHashCode() ?? 0);
                hash = (13 * hash) + (Line2?.GetHashCode() ?? 0);
                hash = (13 * hash) + (City?.GetHashCode() ?? 0);
                hash = (13 * hash) + (Zip?.GetHashCode() ?? 0);
                hash = (13 * hash) + (Country?.GetHashCode() ?? 0);
                return hash;
            }
        }
    }
}
