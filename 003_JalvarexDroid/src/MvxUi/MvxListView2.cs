/*
 * Turns the layout names of the MvxItemTemplates attribute into resource ids and installs one
 * TemplatesAdapter as the recycler view's template selector. For each item, the adapter finds its
 * position in ItemsSource, asks the position-to-index function for a template index, then maps
 * that index to a layout id.
 */
using System;
using System.Collections;
using System.Linq;
using Android.Content;
using Android.Util;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;

namespace MvxUi
{
    /// <summary>
    /// A bindable list (ItemsSource, ItemClick) whose items take one of several layouts, local:MvxItemTemplates="@layout/a,@layout/b":
    /// Adapter.ItemTemplateSelector gives the index of an item's layout from its position (the first layout without one).
    /// </summary>
    public class MvxListView2 : MvxRecyclerView
    {
        public MvxListView2(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // E.g. "@layout/a, @layout/b" splits and trims to "@layout/a" and "@layout/b"; the
            // text after '/' ("a", "b") is looked up as a layout of this package, and Android's
            // GetIdentifier gives 0 for a name it cannot find.
            var templates = Enumerable.Range(0, attrs?.AttributeCount ?? 0).Where(i => attrs.GetAttributeName(i) == "MvxItemTemplates")
                .SelectMany(i => attrs.GetAttributeValue(i).Split(',')).Select(t => t.Trim())
                .Select(t => context.Resources.GetIdentifier(t.Substring(t.IndexOf('/') + 1), "layout", context.PackageName)).ToArray();
            ItemTemplateSelector = Adapter = new TemplatesAdapter(this, templates);
        }

        public TemplatesAdapter Adapter { get; }

        public sealed class TemplatesAdapter : IMvxTemplateSelector
        {
            private readonly MvxListView2 listView;
            private readonly int[] templates;
            private Func<int, int> itemTemplateSelector;

            internal TemplatesAdapter(MvxListView2 listView, int[] templates)
            {
                this.listView = listView;
                this.templates = templates;
            }

            /// <summary>Setting it shows the items again with their layouts.</summary>
            public Func<int, int> ItemTemplateSelector
            {
                get => itemTemplateSelector;
                set
                {
                    itemTemplateSelector = value;
                    listView.ItemsSource = listView.ItemsSource;
                }
            }

            /// <summary>
            /// IndexOf finds an item's first position, so equal items all take the layout chosen
            /// for the first one; ItemsSource must be an IList for the cast.
            /// </summary>
            public int GetItemViewType(object forItemObject) =>
                itemTemplateSelector?.Invoke(((IList)listView.ItemsSource).IndexOf(forItemObject)) ?? 0;

            /// <summary>
            /// The view type is an index into the attribute's layouts, so the selector must return
            /// 0 up to one less than their count.
            /// </summary>
            public int GetItemLayoutId(int fromViewType) => templates[fromViewType];
        }
    }
}
