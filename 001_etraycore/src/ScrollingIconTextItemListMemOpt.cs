using System;
using System.Drawing;

using System.Windows.Forms;
using etray_analyze;

namespace etray_core {
    /// <summary>
    /// Icon list that drops decoded icons of items far outside the visible window, so they can be
    /// rebuilt from their byte form when needed again.
    /// </summary>
    internal class ScrollingIconTextItemListMemOpt : ScrollingIconTextItemList {

        /// <summary>
        /// Starts at 10 so the first value change already runs the cleanup; after that it runs on
        /// every eleventh change.
        /// </summary>
        int count = 10;

        public ScrollingIconTextItemListMemOpt(IconText[] items, Font font)
            : base(items, font) {
            this.valueChanged += new EventHandler<EventArgs>(ScrollingIconTextItemListMemOpt_valueChanged);
        }

        // if the displayed items changed, all items in the background searching is freed
        // the memory cleanup should run only if an amount of 10 times (see member count)
        void ScrollingIconTextItemListMemOpt_valueChanged(object sender, EventArgs e) {
            // Post-increment: the cleanup runs only once count has reached 10 before the
            // increment, then count is reset to 0.
            if (count++ < 10) {
                return;
            }
            // Only items more than one page before the view are cleared, so a page on either side
            // keeps its icons. A negative bound skips the loop.
            for (int i = 0; i < viewIndex - viewItems; i++) {
                // Icons without a byte source are kept, since nothing could rebuild them.
                if (items[i].iconAsByte != null) {
                    items[i].icon = null;
                }
            }
            for (int i = viewIndex + viewItems; i < items.Length; i++) {
                if (items[i].iconAsByte != null) {
                    items[i].icon = null;
                }
            }
            count = 0;
            // Forces collection so the released bitmaps are freed at once instead of at the next
            // natural collection.
            GC.Collect();
        }
    }
}
