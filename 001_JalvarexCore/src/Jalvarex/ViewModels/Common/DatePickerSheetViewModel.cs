/*
 * Shows a date picker sheet limited by the caller's min and max dates and returns the chosen date
 * when it closes. Initialize builds the DatePickerModel from the options. The close command and
 * the back action both send the model's SelectedDate as the result.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Jalvarex.Lib.Models;
using Jalvarex.Lib.Resources;
using MvvmCross.Converters;

namespace Jalvarex.ViewModels.Common
{
	public class DatePickerSheetViewModelOptions
	{
		public DateTime MinDate { get; set; }
		public DateTime MaxDate { get; set; }
		public DateTime InitialDate { get; set; }
		public string Headline { get; set; }
		public string DoneTitle { get; set; }
	}
	public class DatePickerSheetViewModelResult
	{
		public DateTime SelectedDate { get; set; }
	}
	public class DatePickerSheetViewModel : BaseViewModel<DatePickerSheetViewModelOptions, DatePickerSheetViewModelResult>
	{
		public DatePickerModel DatePickerModel { get; private set; }

		public DatePickerSheetViewModelOptions WheelOptions => Parameter;

		public override Task Initialize()
		{
			var p = Parameter;
			// Parameter must be set before Initialize runs, because a null options object throws
			// here.
			DatePickerModel = new DatePickerModel(p.MinDate, p.MaxDate, p.InitialDate);
			return Task.FromResult(false);
		}

		/// <summary>
		/// Back also returns the current selection, so the caller gets a date on both ways out
		/// rather than a cancellation.
		/// </summary>
		protected override Task CloseOnBack() => Navigation.Close(this, new DatePickerSheetViewModelResult()
		{
			SelectedDate = DatePickerModel.SelectedDate
		});

		public ICommand CloseCommand => MakeCommand(async () =>
		{
			await Navigation.Close(this, new DatePickerSheetViewModelResult()
			{
				SelectedDate = DatePickerModel.SelectedDate
			});
		});

	}
}
