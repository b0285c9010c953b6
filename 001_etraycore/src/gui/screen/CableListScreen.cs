/*
 * Shows the cables of the currently selected cable list as a read-only two-column table. On
 * leaving, it hands the velocity of the focused cable to the shared Memory instance. The
 * constructor reads the list file named in the settings once and turns each cable into a menu item
 * keyed by its CableDef.
 */
using System.Collections.Generic;
using System.Drawing;

namespace etray_core.gui.screen
{
    class CableListScreen : DefaultScrollingMenuScreen
    {
        private CableList cdList;

        public CableListScreen(Size size, EtrayScreen etrayScreen) : 
            base(ScreenKey.CableListScreen, size, etrayScreen)
        {

            // If reading yields null, the menu stays empty.
            cdList = new CableListFileReader().readCableList(getSettings().SelectedCableListFile);
            if (cdList != null)
            {
                foreach (CableDef cableDef in cdList.Cables)
                {
                    // The row text joins TYPE with MILS, KV (suffixed "kV") and GAUGE when
                    // present; for example, TYPE A with KV 5 and the others missing gives "A 5kV".
                    // Velocity shows one decimal in meters (198.4m/µs) and none in feet.
                    menuItems.Add(new DefaultScrollingMenuScreen.MenuItem
                    {
                        key = cableDef,
                        value = new TableRowSettings
                        {
                            IsEditable = false,
                            Value =
                            new string[]{
                                cableDef.getCableAttr("TYPE") +
                                ((cableDef.getCableAttr("MILS") != null)?(" " + cableDef.getCableAttr("MILS")):"") +
                                ((cableDef.getCableAttr("KV") != null)?(" " + cableDef.getCableAttr("KV") + "kV"):"")+
                                ((cableDef.getCableAttr("GAUGE") != null) ? (" " + cableDef.getCableAttr("GAUGE")) : ""),
                                string.Format((cableDef.CableVelocity.Unit == Settings.MeasuringUnit.Meter ? "{0:0.0}m/µs" : "{0:0}ft/µs"), cableDef.CableVelocity.Value)
                            }
                        }.ToString(),
                        text = ""
                    });
                }
            }
        }

        protected override ScrollingItemList intanziateScrollingItemList(List<KeyValuePair<object, string>> list)
        {
            return new ScrollingMiniTable(list.ToArray(), getSettings().getSmallFont);
        }

        protected override int drawableLines()
        {
            return 6;
        }

        public override void leaveScreenEvent(ScreenEventArgs ea)
        {
            // The value is stored in m/µs whatever unit the row displayed, and the cast requires
            // the focused key to be a CableDef.
            Memory.getInstance().CableVelocityValue = ((CableDef)this.sil.Current.Key).CableVelocity.getValueInMeterPerMicroSecond();
            base.leaveScreenEvent(ea);
        }
    }
}
