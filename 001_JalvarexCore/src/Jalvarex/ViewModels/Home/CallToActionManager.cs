/*
 * Keeps a list of call-to-action items and picks the one to show for a given home state. Callers
 * ask for the current item through GetItem or IsVisible, and TryAdd, TryRemove and OnTap change
 * the list and raise OnChange so the view can ask again. GetItem also remembers the last item it
 * returned and fires that item's ActionOnDisplayed whenever the choice changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalvarex.Lib.Services;

namespace Jalvarex.ViewModels.Home
{
    public class CallToActionItem
    {
        public int Id { get; set; }
        public int Priority { get; set; }
        public bool IsVisibleOnDisabled { get; set; }
        public bool IsVisibleOnIdle { get; set; }
        public bool IsVisibleOnRunning { get; set; }
        public bool RemoveOnTap { get; set; }
        public Func<CallToActionItem,Task> ActionOnTap { get; set; }
        public Action ActionOnDisplayed { get; set; }
        public string DisplayTitle { get; set; }
    }


    public class CallToActionManager
    {
        private List<CallToActionItem> Items { get; } = new List<CallToActionItem>();
        private CallToActionItem displayedItem;

        /// <summary>
        /// Raised after any add or remove so listeners can refresh.
        /// </summary>
        public Action OnChange { get; set; }

        /// <summary>
        /// When false, GetItem returns null and no display callback fires.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// This calls GetItem, so it can also trigger ActionOnDisplayed.
        /// </summary>
        public bool IsVisible(HomeState state) => Enabled && GetItem(state) != null;

        public CallToActionItem GetItem(HomeState state)
        {
            if (!Enabled)
                return null;

            // Works on a copy of the list. Items visible in the given state are sorted by
            // Priority, highest first. On a tie the item added earliest wins, because the sort
            // keeps the original order.
            var ctaItem = Items
                .ToList()
                .Where(item => item.IsVisibleOnIdle && state == HomeState.Idle
                            || item.IsVisibleOnDisabled && state == HomeState.Disabled
                            || item.IsVisibleOnRunning && state == HomeState.Running)
                .OrderByDescending(item => item.Priority).FirstOrDefault();

            // Fires ActionOnDisplayed only when the chosen item differs from the previous one.
            // Going to null resets the tracking, so the same item fires again when it reappears.
            if (ctaItem != displayedItem)
            {
                displayedItem = ctaItem;
                ctaItem?.ActionOnDisplayed?.Invoke();
            }

            return ctaItem;
        }

        public void TryAdd(CallToActionItem item)
        {
            // Contains compares references here, so two separate items with the same Id can both
            // be added.
            if (!Items.Contains(item))
            {
                Items.Add(item);
                OnChange?.Invoke();
            }
        }

        public void TryRemove(int id)
        {
            // Removes only the first item whose Id matches.
            var itemToRemove = Items.FirstOrDefault(item => item.Id == id);
            if (itemToRemove != null)
            {
                Items.Remove(itemToRemove);
                OnChange?.Invoke();
            }
        }

        /// <summary>
        /// The tap acts on the item GetItem picks for the state. ActionOnTap is awaited before any
        /// removal.
        /// </summary>
        public async Task OnTap(HomeState homeState)
        {
            var ctaItem = GetItem(homeState);
            if (ctaItem != null)
            {
                if (ctaItem.ActionOnTap != null)
                {
                    await ctaItem.ActionOnTap(ctaItem);
                }
                if (ctaItem.RemoveOnTap)
                {
                    Items.Remove(ctaItem);
                    OnChange?.Invoke();
                }
            }
        }
    }
}
