/*
 * Holds a list of item lists with a matching list of selected indexes, plus headline and
 * done-button texts, for a wheel picker sheet.
 */
using System.Collections.Generic;

namespace Jalvarex.ViewModels.Common
{
	public class WheelPickerSheetViewModelOptions
	{
		public List<IList<object>> ItemsSource { get; set; }
		public List<int> SelectedItemsIndex { get; set; }
		public string Headline { get; set; }
		public string DoneTitle { get; set; }
	}
}
