/*
 * Shows the contact list in the home activity, with a toolbar action that runs AddNewCommand and
 * the view model's WillBackCommand on back. OnCreateView wires the recycler view: dividers, nested
 * scrolling turned off, a long-click binding to CloseContactsCommand, and an ItemTouchHelper. That
 * helper's callback changes the view model's Contacts collection and the adapter together, so
 * long-press dragging reorders contacts.
 */
using Android.OS;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using Android.Views;
using Jalvarex.Droid.Lib;
using Jalvarex.Lib.Resources;
using Jalvarex.ViewModels.Home;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Binding.BindingContext;
using Jalvarex.Droid.Views.Common;

namespace Jalvarex.Droid.Views.Home
{
    [MvxFragmentPresentation(typeof(HomeViewModel), Resource.Id.fContentHome, true)]
    public class ContactListFragment : BaseFragment<ContactListViewModel>
    {
        #region Overrides of MvxFragment

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ReturnTransition = EnterTransition = CompatLib.CreateSlideTransition(GravityFlags.End);
            ReenterTransition = ExitTransition = CompatLib.CreateSlideTransition(GravityFlags.Start);

            HasOptionsMenu = true;
        }

        public override void OnResume()
        {
            base.OnResume();

            ((HomeActivity)ParentActivity).ToolbarTitle = Texts.ContactList_Title;

        }
        #endregion

        #region Overrides of BaseFragment
        public override bool OnBack() 
        {
            ViewModel.WillBackCommand.Execute(null);
            return false;
        }
        #endregion

        #region Overrides of Fragment
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view =  base.OnCreateView(inflater, container, savedInstanceState);

            var rv = view.FindViewById<MvxRecyclerView>(Resource.Id.rvContacts);
            rv.AddItemDecoration(new DividerItemDecoration(Context, DividerItemDecoration.Vertical));
            ViewCompat.SetNestedScrollingEnabled(rv,false);

            // The callback needs both the adapter and the view model, because each move must
            // update the Contacts collection and then notify the adapter.
            var dragManageHelper = new DragDropTouchHelperCallback(rv.GetAdapter(), ViewModel);
            var touchHelper =new ItemTouchHelper(dragManageHelper);
            touchHelper.AttachToRecyclerView(rv);

            this.CreateBindingSet<ContactListFragment, ContactListViewModel>()
                .Bind(rv).For(r => r.ItemLongClick).To(vm => vm.CloseContactsCommand)
                .Apply();

            return view;

        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Always with WithText keeps the add action in the toolbar with its title shown, never
            // in overflow.
            var mnuAddContact = menu.Add(0,0,1,Texts.ContactList_AddContact).SetShowAsActionFlags(ShowAsAction.Always|ShowAsAction.WithText);
            this.CreateBindingSet<ContactListFragment, ContactListViewModel>()
                .Bind(mnuAddContact).For("Click").To(vm => vm.AddNewCommand)
                .Apply();
        }
        #endregion

        #region Overrides of Fragment

        protected override int LayoutId => Resource.Layout.Fragment_ContactList;

        #endregion

        #region DragDropTouchHelperCallback : ItemTouchHelper.Callback

        /// <summary>
        /// Limits row movement to vertical long-press dragging and turns swiping off.
        /// </summary>
        class DragDropTouchHelperCallback : ItemTouchHelper.Callback
        {
            private readonly RecyclerView.Adapter adapter;
            private readonly ContactListViewModel viewModel;

            public DragDropTouchHelperCallback(RecyclerView.Adapter adapter, ContactListViewModel viewModel)
            {
                this.adapter = adapter;
                this.viewModel = viewModel;
            }

            #region Overrides of ItemTouchHelper.Callback

            /// <summary>
            /// Drag flags are Up|Down and swipe flags are 0, so rows move only vertically and are
            /// never swiped.
            /// </summary>
            public override int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) =>
                MakeMovementFlags(ItemTouchHelper.Up | ItemTouchHelper.Down, 0);

            public override bool IsLongPressDragEnabled => true;

            public override bool IsItemViewSwipeEnabled => false;

            /// <summary>
            /// Called as the dragged row passes another row; returning false cancels that swap.
            /// Dropping a contact onto a row whose Contacts entry is some other type leaves both
            /// rows in place. Over a ContactViewModel, the helper goes on to call OnMoved.
            /// </summary>
            public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
            {
                return viewModel.Contacts[target.AdapterPosition] is ContactViewModel;
            }

            public override void OnMoved(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, int fromPos, RecyclerView.ViewHolder target, int toPos, int x, int y)
            {
                // The collection is moved first, then the adapter is told, so the recycler view
                // animates the same swap. For example, dragging from 3 to 2 runs Move(3, 2, true)
                // and then NotifyItemMoved(3, 2). Without the notification, the list would show
                // stale positions.
                viewModel.Contacts.Move(fromPos, toPos, true);

                adapter.NotifyItemMoved(fromPos, toPos);
            }

            /// <summary>
            /// Required by the base class. It is not reached while swipe flags are 0 and swiping is
            /// disabled.
            /// </summary>
            public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
            {

            }
            #endregion
        }
        #endregion
    }
}
