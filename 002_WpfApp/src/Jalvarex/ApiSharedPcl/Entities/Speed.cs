/*
 * One speed record tied to a trip and optionally to a crash alert, with its data held as a single
 * string.
 */
using System;

namespace Jalvarex.ApiSharedPcl.Entities
{
	public class Speed
	{
		public int Id { get; set; }

		public Guid UniqueId { get; set; }
		public int? CrashAlertId { get; set; }
		public Guid? CrashAlertUniqueId { get; set; }
		public Guid TripUniqueId { get; set; }
		
		public DateTimeOffset DateCreated { get; set; }
		public string DataString { get; set; }
    }
}
