/*
 * Holds a vehicle's wheel type, plate, brand and model, with a hash over all four.
 */
using Newtonsoft.Json;
using SQLite;

namespace Jalvarex.ApiModels.Entities
{
    public class VehiculeInfo
    {

        [JsonIgnore]
        private VehiculeTypeWheels vehiculeType;
        /// <summary>
        /// Assigning null stores Unknown, so the getter never returns null even though the type is
        /// nullable, and the hash below never takes its 0 branch.
        /// </summary>
        public VehiculeTypeWheels? VehiculeType
        {
            get => vehiculeType;
            set => vehiculeType = value ?? VehiculeTypeWheels.Unknown;
        }


        [MaxLength(20)]
        public string Plate { get; set; }

        [MaxLength(20)]
        public string Brand { get; set; }

        [MaxLength(12)]
        public string Model { get; set; }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 27;
                hash = (13 * hash) + (VehiculeType?.GetHashCode() ?? 0);
                hash = (13 * hash) + (Plate?.GetHashCode() ?? 0);
                hash = (13 * hash) + (Brand?.GetHashCode() ?? 0);
                hash = (13 * hash) + (Model?.GetHashCode() ?? 0);
                return hash;
            }
        }
    }
}
