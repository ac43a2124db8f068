using System;

namespace Jalvarex.Lib.Models
{
	/// <summary>
	/// State of a date picker: the range it offers and the date the user picked.
	/// </summary>
	public class DatePickerModel
	{
		public DatePickerModel(DateTime minDate, DateTime maxDate, DateTime initialDate)
		{
			MinDate = minDate;
			MaxDate = maxDate;
			// Goes through the setter, so the initial date is clamped too: one before MinDate
			// becomes MinDate.
			SelectedDate = initialDate;
		}

		public DateTime MinDate { get; }
		public DateTime MaxDate { get; }
		private DateTime selectedDate;

		/// <summary>The picked date, kept within MinDate and MaxDate.</summary>
		public DateTime SelectedDate
		{
			get => selectedDate;
			set => selectedDate = value < MinDate ? MinDate : value > MaxDate ? MaxDate : value;
		}
	}
}
