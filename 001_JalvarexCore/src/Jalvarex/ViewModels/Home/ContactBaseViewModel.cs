/*
 * Common base for contact rows and expanded detail rows, so that both can share one list
 * collection; it passes false to the base constructor.
 */
using Jalvarex.Lib.Models;
using Jalvarex.Lib.Resources;
using Jalvarex.Lib.Services;
using MvvmCross.Commands;
using Valvonix.Toolbox.Tools;
using Jalvarex.Lib.Models.Bindings;
using MvvmCross;
using Jalvarex.Lib.Models.Contacts;
using Valvonix.MvvmCross.UserInteraction;
using Jalvarex.ApiModels.Entities;

namespace Jalvarex.ViewModels.Home
{
	public abstract class ContactBaseViewModel : BaseViewModel
	{
		protected ContactBaseViewModel() : base(false)
		{
		}
	}
}
