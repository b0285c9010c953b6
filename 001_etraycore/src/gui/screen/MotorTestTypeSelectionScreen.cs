/*
 * Builds the motor test type menu, whose entries depend on the configured unit type and voltage.
 * Two independent switches on the same unit type decide whether the Mode and Cap entries are
 * added. A unit can therefore get both, one or neither of them, and Return is always added last.
 */
using System.Drawing;
using static etray_core.Util;

namespace etray_core.gui.screen
{
    public class MotorTestTypeSelectionScreen : DefaultScrollingMenuScreen
    {

        public enum Field
        {
            Mode, Cap, Return
        }

        public MotorTestTypeSelectionScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.MotorTestTypeSelectionScreen, size, etrayScreen)
        {
            Const.UnitType unitType = Screen.getSettings().UnitSettings.UnitType;
            short voltage = Screen.getSettings().UnitSettings.Voltage;

            // The Mode entry is added for the six listed unit types; any other unit type falls
            // through the switch with no entry.
            switch (unitType)
            {
                case Const.UnitType.UN_EZThump:
                case Const.UnitType.UN_SmartThump:
                case Const.UnitType.UN_EZThump_V2:
                case Const.UnitType.UN_SmartThump_V2:
                case Const.UnitType.UN_MThump:
                case Const.UnitType.UN_EZThump_V3:
                    this.menuItems.Add(new MenuItem()
                        {
                            key = Field.Mode,
                            value = "Mode switch",
                            text = "Mode Switch Tests"
                        });
                    break;
            }

            // The Cap entry is always added for SmartThump, SmartThump_V2 and MThump. For
            // EZThump_V2 and EZThump_V3 it is added only at voltage 3. UN_EZThump never gets it,
            // even though it gets Mode.
            switch (unitType)
            {
                case Const.UnitType.UN_SmartThump:
                case Const.UnitType.UN_SmartThump_V2:
                case Const.UnitType.UN_MThump:
                    this.menuItems.Add(new MenuItem()
                    {
                        key = Field.Cap,
                        value = "Cap switch",
                        text = "Cap Switch Tests"
                    });
                    break;
                case Const.UnitType.UN_EZThump_V2:
                case Const.UnitType.UN_EZThump_V3:
                    // Example: UN_EZThump_V3 with voltage 5 skips Cap, leaving Mode and Return;
                    // with voltage 3, all three entries appear.
                    if (3 == voltage)
                    {
                        this.menuItems.Add(new MenuItem()
                        {
                            key = Field.Cap,
                            value = "Cap switch",
                            text = "Cap Switch Tests"
                        });
                    }
                    break;
            }

            this.menuItems.Add(new MenuItem()
                {
                    key = Field.Return,
                    value = "Return",
                    text = "Return to Test Screen"
                });

        }

        public override void initializeScreen()
        {
            base.initializeScreen();
            this.etrayScreen.turnNavigationLabelOn();
            this.etrayScreen.getNavigationPanel().EnableDownLabel = true;
            this.etrayScreen.getNavigationPanel().EnableUpLabel = false;
        }

    }
}
