/*
 * Pairs a blood group enum with free-text medical notes and a table of printable group symbols.
 */
namespace Jalvarex.ApiModels.Entities
{
    public enum BloodGroup
    {
        Unknown,

        OPlus,
        APlus,
        BPlus,

        OMinus,
        AMinus,

        ABPlus,

        BMinus,

        ABMinus
    }


    public class MedicalInfo
    {
        public BloodGroup BloodGroup { get; set; }

        public string OtherInfos { get; set; }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 27;
                hash = (13 * hash) + this.BloodGroup.GetHashCode();
                hash = (13 * hash) + (OtherInfos?.GetHashCode() ?? 0);
                return hash;
            }
        }

        /// <summary>
        /// Symbols follow the BloodGroup order after Unknown, so a member's symbol sits at
        /// (int)member - 1: ABPlus is 6, index 5, "AB+".
        /// </summary>
        public static readonly string[] BloodGroups = {"O+", "A+", "B+", "O-", "A-", "AB+", "B-", "AB-"};
    }
}
