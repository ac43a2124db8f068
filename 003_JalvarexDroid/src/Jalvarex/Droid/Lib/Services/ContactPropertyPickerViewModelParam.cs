/*
 * Parameter and result types for a contact property picker; the result carries the selected
 * RawContact.
 */
using MvvmCross;
using MvvmCross.ViewModels;
using Valvonix.Toolbox;
using Valvonix.Toolbox.Tools;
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
