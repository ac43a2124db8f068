/*
 * Holds the state of one picker wheel: a scroller and velocity tracker for flings, the item list
 * with its selected index, and the rectangles that place the wheel on screen. Assigning
 * ItemsSource resets the selection to -1, cancels pending scroll checks and moves the
 * CollectionChanged subscription to the new list. Later changes to that list re-clamp the
 * selection and call DataSourceChanged. The text X position is recomputed from DisplayRect
 * whenever ItemAlign or the display rectangle changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Valvonix.WheelPickerCore;

namespace Valvonix
{
    internal sealed class Wheel : IDisposable
    {
        #region fields

        public int WheelIndex;
        public readonly OverScroller Scroller;
        public readonly VelocityTracker VelocityTracker;

        public Action DataSourceChanged;
        public int MinFlingY;
        public int MaxFlingY;
        
        private WheelItemAlign itemAlign;
        private int selectedItemIndex;
        private IList<object> itemsSource;
        private float wheelTextX;


        public CancellationTokenSource CancelCheckScrollSource = new CancellationTokenSource();


        public WheelItemAlign ItemAlign
        {
            get { return itemAlign; }
            set
            {
                itemAlign = value;
                ComputeX();
            }
        }

        public WheelItemAlign Alignment { get; set; }

        private float WheelTextX
        {
            set { wheelTextX = value; }
        }

        public float WheelY;
        public float ItemHeight;
        public bool HasCustomItemHeight = false;

        public Rect DisplayRect { get; } = new Rect();
        public Rect InteractionRect { get; } = new Rect();
        public float DisplayCenterX { get; private set; }
        
        public Dictionary<int, View> CachedViews { get; } = new Dictionary<int, View>();
        public Stack<View> FreeCachedViews { get; } = new Stack<View>();

        #endregion

        #region public properties

        public bool IsCircular { get; set; }

        public WheelPicker.ItemPosition[] VisibleItems { get; private set; }

        /// <summary>
        /// Clamps into 0..Count-1 and copies the result into SelectedItemIndexOriginal, and it
        /// reads ItemsSource.Count, so ItemsSource must be non-null. With an empty list Min gives
        /// -1 and Max lifts it to 0, so the stored index is 0.
        /// </summary>
        public int SelectedItemIndex
        {
            get { return selectedItemIndex; }
            set
            {
                var clampedValue = Math.Min(value, ItemsSource!.Count-1);
                clampedValue = Math.Max(clampedValue, 0);
				selectedItemIndex = SelectedItemIndexOriginal = clampedValue;
            }
        }

        public int SelectedItemIndexOriginal { get; private set; }

        public IList<object> ItemsSource
        {
            get => itemsSource;
            set => SetItemsSource(value);
        }

        public int LogicalRows => ItemsSource?.Count ?? 0;

        public Wheel(Context context, int visibleItemCount)
        {
            Scroller = new OverScroller(context);
            VelocityTracker = VelocityTracker.Obtain();
            SetVisibleItemCount(visibleItemCount);
        }
        
        public void SetVisibleItemCount(int visibleItemCount)
        {
            // Replaces the whole array with fresh ItemPosition objects, one per visible slot.
            VisibleItems = new WheelPicker.ItemPosition[visibleItemCount];
            for (var i = 0; i < visibleItemCount; i++)
                VisibleItems[i] = new WheelPicker.ItemPosition();
        }

        #endregion

        #region public methods
        
        /// <summary>
        /// Returns false for a null list, so positions can be tested before any source is assigned.
        /// </summary>
        public bool IsPosInRange(int position) => itemsSource != null && position >= 0 && position < itemsSource.Count;
        
        public void Dispose()
        {
            // Cancels pending scroll checks and detaches from the list, so its change events no
            // longer reach this wheel.
            CancelCheckScrollSource.Cancel();
            if (itemsSource is INotifyCollectionChanged incc)
                incc.CollectionChanged -= DataSourceOnCollectionChanged;
        }

        #endregion

        #region private methods

        private void SetItemsSource(IList<object> value)
        {
            // When the same instance is assigned again, this returns early and leaves the
            // selection and subscription unchanged.
            if (itemsSource == value)
                return;
            
            CancelCheckScrollSource.Cancel();
            // Set directly, bypassing the clamping setter, to mark that nothing is selected.
            selectedItemIndex = SelectedItemIndexOriginal = -1;
            
            // The handler is removed from the old list before the field is overwritten; after that
            // the old reference would be lost and its events would keep arriving.
            if (itemsSource is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= DataSourceOnCollectionChanged;
            }

            itemsSource = value;
            
            if (itemsSource is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += DataSourceOnCollectionChanged;
            }
        }

        private void DataSourceOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Ignores events from a list that is no longer the source.
            if (sender != itemsSource)
                return;
            
            var itemsCount = ItemsSource?.Count ?? 0;

            // For example, with 5 items and index 3, removing 3 items leaves 2; since 3 >= 2 the
            // index becomes 1. Otherwise the stored index is passed through the clamping setter
            // again.
            if (SelectedItemIndexOriginal >= itemsCount)
            {
                SelectedItemIndex = SelectedItemIndexOriginal = itemsCount-1;
            }
            else
            {
                SelectedItemIndex = SelectedItemIndexOriginal;
            }
            
            DataSourceChanged();
        }
        
        public void SetDisplayRect(Rect wheelRect, Rect interactionRect)
        {
            DisplayRect.Set(wheelRect);
            DisplayCenterX = DisplayRect.CenterX();
            
            InteractionRect.Set(interactionRect);
            
            ComputeX();
        }

        private void ComputeX()
        {
            // Left and Right use the display rectangle's edges, and any other alignment uses its
            // centre.
            switch (itemAlign)
            {
                case WheelItemAlign.Left:
                    WheelTextX = DisplayRect.Left;
                    break;
                case WheelItemAlign.Right:
                    WheelTextX = DisplayRect.Right;
                    break;
                default:
                    WheelTextX = DisplayCenterX;
                    break;
            }
        }
        
        #endregion
    }
}
