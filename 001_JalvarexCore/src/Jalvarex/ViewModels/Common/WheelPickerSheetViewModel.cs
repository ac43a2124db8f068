/*
 * Keeps track of which item indexes a wheel picker sheet has selected and returns that list when
 * the sheet closes, either from the close command or from the back action. The list starts from
 * the parameter and is replaced on each selection change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalvarex.Lib.Models.Bindings;
namespace Jalvarex.ViewModels.Common
{
	public class WheelPickerSheetViewModel : BaseViewModel<WheelPickerSheetViewModelOptions, List<int>>
	{
		public WheelPickerSheetViewModelOptions WheelOptions => Parameter;

		private List<int> selectedItemIndexes;

		public override Task Initialize()
		{
			selectedItemIndexes = Parameter.SelectedItemsIndex; 
			return Task.FromResult<object>(null);
		}

		protected override Task CloseOnBack() => Navigation.Close(this, selectedItemIndexes);

		public System.Windows.Input.ICommand CloseCommand => MakeCommand(async () => await Navigation.Close(this, selectedItemIndexes));

		/// <summary>
		/// Only the tuple's third item is kept, and ToList makes the returned list a new list
		/// rather than the one the event passed in.
		/// </summary>
		public System.Windows.Input.ICommand SelectedItemsIndexChangedCommand => MakeCommand<Tuple<int, int, IList<int>>>(tuple => { selectedItemIndexes = tuple.Item3.ToList(); } );
	}
}
