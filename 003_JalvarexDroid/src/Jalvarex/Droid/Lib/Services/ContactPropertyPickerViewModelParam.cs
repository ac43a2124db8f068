using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.UserInteraction;
using Valvonix.Toolbox;
using Valvonix.Toolbox.Tools;
using Jalvarex.Lib.Extensions;
using Jalvarex.Lib.Models.Core;
using Jalvarex.Lib.Models.Contacts;

namespace Jalvarex.Droid.Lib.Services
{
    public class ContactPropertyPickerViewModelParam
    {

    }

    public class ContactPropertyPickerViewModelResult
    {
        public RawContact Contact { get; set; }
    }
}
