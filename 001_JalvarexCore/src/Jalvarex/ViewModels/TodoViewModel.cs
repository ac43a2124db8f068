/*
 * View model with no behaviour beyond BaseViewModel's shared navigation, back handling and command
 * caching.
 */
using Jalvarex.Lib.Models;
using Jalvarex.Lib.Models.Bindings;
using Jalvarex.Lib.Services;
using Jalvarex.Lib.Resources;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Valvonix.MvvmCross.UserInteraction;

namespace Jalvarex.ViewModels
{
    public class TodoViewModel : BaseViewModel
    {
        public TodoViewModel() : base(true) { }
    }
}
