using System;
using System.Drawing;

namespace etray_core.gui.screen
{
    /// <summary>
    /// Service screen: memory load and free physical memory of the system, and the size of the
    /// program's managed heap, refreshed once a second. OK returns to the settings. Texts are
    /// fixed English like the other service screens.
    /// </summary>
    public class SystemMemInfoScreen : DefaultMessageScreen
    {
        private long lastRefresh = 0;

        public SystemMemInfoScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.SystemMemInfoScreen, size, etrayScreen)
        {
            this.caption = "Memory information";
        }

        public override void focus()
        {
            InformationLabel.Visible = true;
            InformationSecondLabel.Visible = true;
            descriptionLabel.Text = "Return to Settings Screen";
            enableNavigation(Navigation.OK, Button.OK);
            refresh();
        }

        public override void update()
        {
            if (Util.lastEventOlderThan(lastRefresh, 1000L))
            {
                refresh();
            }
        }

        public override void okReleaseEvent(object sender, EventArgs ea)
        {
            leaveScreenEvent(new ScreenEventArgs());
        }

        private void refresh()
        {
            lastRefresh = DateTime.Now.Ticks;

            InteropServicesWrapper.MemoryStatus status = new InteropServicesWrapper.MemoryStatus();
            if (InteropServicesWrapper.GlobalMemoryStatus(ref status))
            {
                InformationLabel.Text = String.Format("Load {0}%, free {1} of {2} MB",
                    status.dwMemoryLoad, status.ullAvailPhys / (1024 * 1024), status.ullTotalPhys / (1024 * 1024));
            }
            else
            {
                InformationLabel.Text = "System memory status not available";
            }
            InformationSecondLabel.Text = String.Format("Program heap {0} kB", GC.GetTotalMemory(false) / 1024);
        }
    }
}
