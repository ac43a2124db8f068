// Stand-in for MvvmCross 6.1's MvxRecyclerView and item templates (MvvmCross.Droid.Support.V7.RecyclerView(.ItemTemplates)), written from this repository's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Android.Content;
using Android.Util;
using Android.Views;
using MvvmCross.Binding;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using AndroidRecyclerView = Android.Support.V7.Widget.RecyclerView;

namespace MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates
{
    public interface IMvxTemplateSelector
    {
        int GetItemViewType(object forItemObject);
        int GetItemLayoutId(int fromViewType);
    }

    public abstract class MvxTemplateSelector<TItem> : IMvxTemplateSelector
        where TItem : class
    {
        public int GetItemViewType(object forItemObject) => SelectItemViewType(forItemObject as TItem);

        public abstract int GetItemLayoutId(int fromViewType);

        protected abstract int SelectItemViewType(TItem forItemObject);
    }

    /// <summary>One layout for every item.</summary>
    public class MvxDefaultTemplateSelector : IMvxTemplateSelector
    {
        public MvxDefaultTemplateSelector()
        {
        }

        public MvxDefaultTemplateSelector(int itemTemplateId)
        {
            ItemTemplateId = itemTemplateId;
        }

        public int ItemTemplateId { get; set; }

        public int GetItemViewType(object forItemObject) => 0;

        public int GetItemLayoutId(int fromViewType) => ItemTemplateId;
    }
}

namespace MvvmCross.Droid.Support.V7.RecyclerView
{
    /// <summary>
    /// Shows ItemsSource, following its CollectionChanged: each item gets a view (a child of this view) inflated from the item
    /// layout, ItemTemplateId (local:MvxItemTemplate="@layout/name") or the one ItemTemplateSelector picks
    /// (local:MvxTemplateSelector="Namespace.Class"), and bound to the item. A tap on an item view runs ItemClick with the item;
    /// a press held half a second (Down, then Up 500 ms later or more) runs ItemLongClick instead.
    /// </summary>
    public class MvxRecyclerView : AndroidRecyclerView
    {
        private readonly ItemsAdapter adapter;

        public MvxRecyclerView(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
            for (var i = 0; i < (attrs?.AttributeCount ?? 0); i++)
            {
                var value = attrs.GetAttributeValue(i);
                if (attrs.GetAttributeName(i) == "MvxItemTemplate")
                    ItemTemplateId = context.Resources.GetIdentifier(value.Substring(value.IndexOf('/') + 1), "layout");
                else if (attrs.GetAttributeName(i) == "MvxTemplateSelector")
                    ItemTemplateSelector = (IMvxTemplateSelector)Activator.CreateInstance(Type.GetType(value)
                        ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(value)).First(t => t != null));
            }
            SetAdapter(adapter = new ItemsAdapter(this));
        }

        public IEnumerable ItemsSource
        {
            get => adapter.ItemsSource;
            set => adapter.ItemsSource = value;
        }

        public int ItemTemplateId { get; set; }

        public IMvxTemplateSelector ItemTemplateSelector { get; set; }

        public ICommand ItemClick { get; set; }

        public ICommand ItemLongClick { get; set; }

        /// <summary>Drops the items and their bindings (the view that holds this one is gone).</summary>
        internal void ClearItems() => adapter.ItemsSource = null;

        private sealed class ItemsAdapter : AndroidRecyclerView.Adapter
        {
            private const long LongPressMilliseconds = 500;
            private readonly MvxRecyclerView owner;
            private readonly List<Holder> holders = new List<Holder>();
            private IEnumerable itemsSource;

            public ItemsAdapter(MvxRecyclerView owner)
            {
                this.owner = owner;
            }

            public IEnumerable ItemsSource
            {
                get => itemsSource;
                set
                {
                    if (itemsSource is INotifyCollectionChanged previous)
                        previous.CollectionChanged -= OnCollectionChanged;
                    itemsSource = value;
                    if (value is INotifyCollectionChanged observable)
                        observable.CollectionChanged += OnCollectionChanged;
                    NotifyDataSetChanged();
                    ClearDetached();
                }
            }

            public override int ItemCount => itemsSource?.Cast<object>().Count() ?? 0;

            private IMvxTemplateSelector Selector => owner.ItemTemplateSelector ?? new MvxDefaultTemplateSelector(owner.ItemTemplateId);

            public override int GetItemViewType(int position) => Selector.GetItemViewType(GetItem(position));

            public override AndroidRecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                ClearDetached();
                var bindingContext = new MvxAndroidBindingContext();
                var view = bindingContext.BindingInflate(parent.Context, Selector.GetItemLayoutId(viewType), parent);
                var holder = new Holder(view, bindingContext);
                view.Click += (sender, args) => Execute(owner.ItemClick, bindingContext.DataContext);
                long? downAt = null;
                // This stub runs ItemLongClick only when the press is released; MvvmCross's item
                // view holder uses the view's LongClick event, which Android raises while the
                // press is still held.
                view.Touch += (sender, args) =>
                {
                    var now = Environment.TickCount64;
                    if (args.Event.ActionMasked == MotionEventActions.Down)
                        downAt = now;
                    args.Handled = args.Event.ActionMasked == MotionEventActions.Up && now - downAt >= LongPressMilliseconds
                                   && Execute(owner.ItemLongClick, bindingContext.DataContext);
                };
                holders.Add(holder);
                return holder;
            }

            public override void OnBindViewHolder(AndroidRecyclerView.ViewHolder holder, int position) => ((Holder)holder).BindingContext.DataContext = GetItem(position);

            private static bool Execute(ICommand command, object item)
            {
                if (command?.CanExecute(item) != true)
                    return false;
                command.Execute(item);
                return true;
            }

            private object GetItem(int position) => itemsSource is IList list ? list[position] : itemsSource.Cast<object>().ElementAt(position);

            /// <summary>
            /// Every change redraws the whole list in this stub, whereas MvvmCross's adapter turns
            /// each change action into item range notifications such as inserted or removed.
            /// </summary>
            private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args) => MvxBindingTools.RunOnMainThread(NotifyDataSetChanged);

            // The item views taken off the recycler view (each refresh makes them again) lose their bindings.
            private void ClearDetached()
            {
                foreach (var holder in holders.Where(h => h.ItemView.Parent == null).ToList())
                {
                    holder.BindingContext.ClearAllBindings();
                    holders.Remove(holder);
                }
            }
        }

        private sealed class Holder : AndroidRecyclerView.ViewHolder
        {
            public Holder(View itemView, MvxAndroidBindingContext bindingContext) : base(itemView)
            {
                BindingContext = bindingContext;
            }

            public MvxAndroidBindingContext BindingContext { get; }
        }
    }
}
