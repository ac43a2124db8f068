/*
 * Holds the address for an in-app web page, taken from the navigation parameter in Prepare.
 */
using System;
using Jalvarex.Lib.Resources;
using MvvmCross.Commands;
using MvvmCross.Logging;
using Valvonix.Toolbox.Tools;

namespace Jalvarex.ViewModels.Common
{
	public class InternalWebViewModelParams
	{
		public string Url { get; set; }
	}
	
	public class InternalWebViewModel : BaseViewModel<InternalWebViewModelParams>
	{
		protected string url;

		public string Url
		{
			get => url;
			set => SetProperty(ref url, value);
		}

		public override void Prepare(InternalWebViewModelParams parameter)
		{
			try
			{
				// Writes the backing field directly, so no change notification is raised. A null
				// parameter ends up in the catch and is logged, which leaves Url null.
				url = parameter.Url;
			}
			catch (Exception e)
			{
				Log.Error($"InternalWebViewModel error in Prepare. parameter: {parameter}. Ex:{e.ToLongString()}");
			}
		}
	}
}
