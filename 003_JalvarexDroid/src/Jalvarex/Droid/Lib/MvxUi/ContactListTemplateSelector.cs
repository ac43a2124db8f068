/*
 * Picks a recycler-view row layout for each contact: ContactViewModel items get view type 0 and
 * all other ContactBaseViewModel items get 1. GetItemLayoutId maps the type back to a layout.
 */
using Android.Runtime;
using Jalvarex.ViewModels.Home;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;

namespace Jalvarex.Droid.Lib.MvxUi
{
    [Preserve(AllMembers = true)]
    public class ContactListTemplateSelector : MvxTemplateSelector<ContactBaseViewModel>
    {
        /// <summary>
        /// The array index is the view type, so reordering these entries swaps the editable and
        /// read-only layouts.
        /// </summary>
        private static readonly int[] ViewTypes = {
            Resource.Layout.item_contact_editable,
            Resource.Layout.item_contact_readonly };

        public override int GetItemLayoutId(int fromViewType)
        {
            return ViewTypes[fromViewType];
        }

        protected override int SelectItemViewType(ContactBaseViewModel forItemObject)
        {
            switch (forItemObject)
            {
                case ContactViewModel cvm:
                    return 0;
                default:
                    return 1;
            }
        }
    }
}
