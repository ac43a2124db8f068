/*
 * Backs an ad screen whose only action closes the screen and then opens a fixed page in the in-app
 * web view.
 */
using System;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks.Dataflow;
using System.Windows.Input;
using Jalvarex.Lib.Models;
using Jalvarex.Lib.Models.Bindings;
using Jalvarex.Lib.Resources;
using Jalvarex.Lib.Services;
using Newtonsoft.Json;
using Valvonix.Toolbox.Services;
using Valvonix.Toolbox.Tools;
using Jalvarex.ViewModels.Common;

namespace Jalvarex.ViewModels.Home
{
	public class AdViewModel : BaseViewModel
	{
		public ICommand OpenLinkCommand => MakeCommand(async () =>
		{
			// The ad screen is closed before navigating, so the web view does not open on top of
			// it.
			await Navigation.Close(this);
			await Navigation.Navigate<InternalWebViewModel, InternalWebViewModelParams>(
				new InternalWebViewModelParams { Url = "https://www.vendor.example/fr/lalerte-secours-assistance" });
		});


		public AdViewModel() : base(true)
		{}
	}
}
