/*
 * Lists the operator modes whose menu options can be configured, followed by Return. Each mode is
 * offered only when the unit decoder or the login level allows it. Mode items are keyed by
 * Const.OperatorMode and carry a TableRowSettings string as their value, which the
 * enabled/disabled list created in intanziateScrollingItemList displays; Return is keyed by
 * Field.Return instead. When all-access is enabled, the Expert entry is shown as not editable with
 * a locked-out description, and okReleaseEvent ignores OK on it.
 */
using System;
using System.Collections.Generic;

namespace etray_core.gui.screen {
    internal class LocateOptionSettingsSelectModeScreen : DefaultScrollingMenuScreen {

        public enum Field : int {
            Return
        }

        public LocateOptionSettingsSelectModeScreen(System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.LocateOptionSettingsSelectModeScreen, size, etrayScreen) {
            Settings settings = Screen.getSettings();
            if (Util.UnitDecoder.isConfigured()) {
                // QuickStep and Expert depend on the same isConfigured check, so an unconfigured
                // unit can only show Step-by-Step, the service entry and Return.
                this.menuItems.Add(new MenuItem {
                    key = Const.OperatorMode.QuickStep,
                    value = new TableRowSettings{
                        IsEditable= true,
                        Value= new String[]{
                            Screen.getMessage("General.QuickStep")
                        }
                    }.ToString(),
                    text = String.Format(Screen.getMessage("LocateOptionSetup.Mode.Description"), Screen.getMessage("General.QuickStep"))
                });
            }
            // Step-by-Step is offered for the units matched by either decoder check, whether or
            // not isConfigured holds.
            if(Util.UnitDecoder.isTDR3050_3090() || Util.UnitDecoder.isTDR3060()){
                this.menuItems.Add(new MenuItem {
                    key = Const.OperatorMode.StepByStep,
                    value = new TableRowSettings{
                        IsEditable = true,
                        Value = new String[]{    
                            Screen.getMessage("General.Step-by-Step")
                        }
                    }.ToString(),
                    text = String.Format(Screen.getMessage("LocateOptionSetup.Mode.Description"), Screen.getMessage("General.Step-by-Step"))
                });
            }

            if (Util.UnitDecoder.isConfigured()) {
                // AllAccessEnabled drives three things together: the row's IsEditable flag, the
                // description text and the OK blocking in okReleaseEvent.
                this.menuItems.Add(new MenuItem { 
                    key = Const.OperatorMode.Expert, 
                    value = new TableRowSettings{
                        IsEditable = !SettingsSingleton.getInstance().AllAccessEnabled, 
                        Value = new String[]{ 
                            Screen.getMessage("General.ExpertAuto")
                        }
                    }.ToString(),
                    text = SettingsSingleton.getInstance().AllAccessEnabled ? Screen.getMessage("LocateOptionSetup.Expert.MenuLockedOut.Description") : String.Format(Screen.getMessage("LocateOptionSetup.Mode.Description"), Screen.getMessage("General.ExpertAuto"))
                });
            }

            // The >= comparison also admits user types ranked above TORTEDOR_SERVICE.
            if (Screen.getSettings().LoggedInUser >= Settings.LoggedInUserType.TORTEDOR_SERVICE) {
                this.menuItems.Add(new MenuItem { 
                    key = Const.OperatorMode.TORTEDORService, 
                    value = new TableRowSettings{
                        IsEditable = true, 
                        Value = new String[]{ 
                            "TORTEDOR service"
                        }
                    }.ToString(),
                    text = String.Format(Screen.getMessage("Configure menu options for {0}"), "TORTEDOR service")
                });
            }
            // Return comes last and uses the Field key rather than an OperatorMode, so
            // okReleaseEvent takes its else branch for it.
            this.menuItems.Add(new MenuItem { key = Field.Return, value = Screen.getMessage("General.Return"), text = Screen.getMessage("General.Return.Description") });
        }

        public override void initializeScreen() {
            base.initializeScreen();
            this.etrayScreen.turnNavigationLabelOn();
            this.etrayScreen.getNavigationPanel().EnableDownLabel = true;
            this.etrayScreen.getNavigationPanel().EnableUpLabel = false;
        }

        /// <summary>
        /// Only Expert under AllAccessEnabled is swallowed. Every other selection, including
        /// Return, goes to the base handler.
        /// </summary>
        public override void okReleaseEvent(object sender, EventArgs e) {
            if (sil.Current.Key is Const.OperatorMode) {
                Const.OperatorMode currentItem = (Const.OperatorMode)sil.Current.Key;
                if(currentItem == Const.OperatorMode.Expert && SettingsSingleton.getInstance().AllAccessEnabled){
                    return;
                }
                base.okReleaseEvent(sender, e);
            } else {
                base.okReleaseEvent(sender, e);
            }
        }

        /// <summary>
        /// Replaces the list type so each row is rendered through
        /// ScrollingTableEnabledDisabledSingleItemList, using the default font from settings.
        /// </summary>
        protected override ScrollingItemList intanziateScrollingItemList(List<KeyValuePair<object, string>> list) {
            return new ScrollingTableEnabledDisabledSingleItemList(list.ToArray(), Screen.getSettings().getDefaultFont);
        }        
    }
}
