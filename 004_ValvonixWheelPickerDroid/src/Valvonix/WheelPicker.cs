/*
 * Setting ItemsSource rebuilds one wheel object and one vertical column of five CheckedTextViews
 * per list, and ShowItems fills each column around its wheel's selected index. SelectedItemsIndex
 * may be set before or after ItemsSource: the last value set is kept and reapplied after each
 * rebuild. Taps and flings on a column both end in SelectItem, which redraws that wheel and runs
 * the command only when its index changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Valvonix
{
    /// <summary>
    /// Wheels side by side, one per list of ItemsSource, each showing its selected item (checked) amid its neighbours as item
    /// views. Nothing is drawn: a tap on an item view selects that item, a fling (a swipe up or down on a wheel) turns the wheel
    /// by the items swiped over, and SelectItem does the same from code. A selection so changed runs
    /// SelectedItemsIndexChangedCommand with (wheel, item, every wheel's selected index).
    /// </summary>
    public class WheelPicker : LinearLayout
    {
        private const int VisibleItemCount = 5;
        private const string ItemHeight = "40dp";

        private readonly List<Wheel> wheels = new List<Wheel>();
        private IList<IList<object>> itemsSource;
        private IList<int> selectedItemsIndex;

        public WheelPicker(Context context) : base(context)
        {
        }

        public WheelPicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public WheelPicker(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        public WheelPicker(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs)
        {
        }

        public ICommand SelectedItemsIndexChangedCommand { get; set; }

        public IList<IList<object>> ItemsSource
        {
            get => itemsSource;
            set
            {
                // Old wheels are disposed and their columns removed, so child view i always
                // belongs to wheel i, which ShowItems relies on.
                wheels.ForEach(w => w.Dispose());
                wheels.Clear();
                RemoveAllViews();
                itemsSource = value;
                // itemHeight comes from the "40dp" text and the display metrics; fling distances
                // are divided by it.
                new DimensionConverter().TryStringToDimension(ItemHeight, Context.Resources.DisplayMetrics, out var itemHeight);
                for (var i = 0; i < (value?.Count ?? 0); i++)
                {
                    var wheel = new Wheel(Context, VisibleItemCount) { WheelIndex = i, ItemsSource = value[i], ItemHeight = (float)itemHeight };
                    wheel.DataSourceChanged = () => ShowItems(wheel);
                    wheels.Add(wheel);
                    AddView(CreateWheelView(wheel));
                }
                SelectedItemsIndex = selectedItemsIndex;
            }
        }

        public IList<int> SelectedItemsIndex
        {
            get => wheels.Select(w => w.SelectedItemIndex).ToList();
            set
            {
                selectedItemsIndex = value;
                foreach (var wheel in wheels)
                {
                    // Wheels past the end of value, or all of them when it is null, start at index
                    // 0.
                    wheel.SelectedItemIndex = wheel.WheelIndex < (value?.Count ?? 0) ? value[wheel.WheelIndex] : 0;
                    ShowItems(wheel);
                }
            }
        }

        public void SelectItem(int wheelIndex, int itemIndex)
        {
            var wheel = wheels[wheelIndex];
            var previous = wheel.SelectedItemIndex;
            wheel.SelectedItemIndex = itemIndex;
            if (wheel.SelectedItemIndex == previous)
                return;
            ShowItems(wheel);
            SelectedItemsIndexChangedCommand?.Execute(Tuple.Create(wheelIndex, wheel.SelectedItemIndex, SelectedItemsIndex));
        }

        private View CreateWheelView(Wheel wheel)
        {
            var wheelView = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            // Start RawY minus end RawY is positive for an upward swipe, moving to later items:
            // with items 120 px high, a 250 px swipe up rounds 2.08 to 2 and adds 2.
            var detector = new GestureDetector(Context, new FlingListener(distanceY => SelectItem(wheel.WheelIndex, wheel.SelectedItemIndex + (int)Math.Round(distanceY / wheel.ItemHeight))));
            for (var i = 0; i < VisibleItemCount; i++)
            {
                var position = wheel.VisibleItems[i];
                var itemView = new CheckedTextView(Context);
                // position is the ItemPosition that ShowItems updates, so a tap selects the item
                // shown there now, not the one shown when the view was made.
                itemView.Click += (sender, args) => SelectItem(wheel.WheelIndex, position.ItemIndex);
                // The item view handles only an up that ends a fling: down and a tap's up pass
                // through, so the view still clicks, while a fling does not also click.
                itemView.Touch += (sender, args) => args.Handled = detector.OnTouchEvent(args.Event) && args.Event.ActionMasked == MotionEventActions.Up;
                wheelView.AddView(itemView);
            }
            wheelView.Touch += (sender, args) => args.Handled = detector.OnTouchEvent(args.Event);
            return wheelView;
        }

        private void ShowItems(Wheel wheel)
        {
            var wheelView = (ViewGroup)GetChildAt(wheel.WheelIndex);
            for (var i = 0; i < VisibleItemCount; i++)
            {
                var position = wheel.VisibleItems[i];
                // E.g. selected index 7 gives indices 5 to 9, with the selected one in the middle
                // slot (i = 2).
                position.ItemIndex = wheel.SelectedItemIndex - VisibleItemCount / 2 + i;
                var itemView = (CheckedTextView)wheelView.GetChildAt(i);
                // Out-of-range slots are Gone, so near either end the column shows fewer than five
                // items.
                itemView.Visibility = wheel.IsPosInRange(position.ItemIndex) ? ViewStates.Visible : ViewStates.Gone;
                itemView.Text = wheel.IsPosInRange(position.ItemIndex) ? wheel.ItemsSource[position.ItemIndex]?.ToString() : null;
                itemView.Checked = position.ItemIndex == wheel.SelectedItemIndex;
            }
        }

        internal sealed class ItemPosition
        {
            public int ItemIndex;
        }

        private sealed class FlingListener : GestureDetector.SimpleOnGestureListener
        {
            private readonly Action<float> fling;

            public FlingListener(Action<float> fling)
            {
                this.fling = fling;
            }

            /// <summary>
            /// True on down becomes the column's Handled, so the column keeps receiving the
            /// gesture's later events.
            /// </summary>
            public override bool OnDown(MotionEvent e) => true;

            public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            {
                fling(e1.RawY - e2.RawY);
                return true;
            }
        }
    }
}
