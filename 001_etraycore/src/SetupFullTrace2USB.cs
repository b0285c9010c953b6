using System.Drawing;

namespace etray_core
{
    namespace gui.screen
    {
        /// <summary>
        /// Menu for choosing how traces are stored to USB: one trace, or a sweep over gains, pulses
        /// or both.
        /// </summary>
        public class SetupFullTrace2USB : DefaultScrollingMenuScreen
        {
            /*!< the fields or "Items" of this screen*/
            public enum Field
            {
                /*!< Field SingleTrace*/
                SingleTrace
            ,
                /*!< Field FullGain*/FullGain
            ,
                /*!< Field FullPulse*/FullPulse
            ,
                /*!< Field FullGainPulse*/FullGainPulse
            ,
                /*!< Field Return*/Return
            };

            /// <summary>
            /// Static and non-readonly, so any code can reassign this key.
            /// </summary>
            public static string KEY_CHOICE_TRACECAPTURE = "SetupFullTrace2USB.choiceTraceCapture"; //!< the String for store a given trace over gain or pulses

            /**
            * \brief Construct the screen for storing a trace to USB in full diagnostics mode
            *
            * Construct a ScrollingMenuScreen with the elements of Field
            * \param size Size the expected window size
            * \param etrayScreen the instance of the screen managment
            */
            public SetupFullTrace2USB(Size size, EtrayScreen etrayScreen) : base(ScreenKey.SetupFullTrace2USB, size, etrayScreen)
            {
                // Items are shown in insertion order; each key is a Field value, so keep this
                // order in step with the Field enum.
                menuItems.Add(
                    new MenuItem()
                    {
                        key = (object)Field.SingleTrace
                        ,
                        value = "Single trace"
                        ,
                        text = "Store trace with given gain & pulse"
                    }
                );
                menuItems.Add(new MenuItem()
                {
                    key = (object)Field.FullGain
                    ,
                    value = "Full gain"
                    ,
                    text = "Store traces over all gains & given pulse"
                }
                   );
                menuItems.Add(new MenuItem()
                {
                    key = (object)Field.FullPulse
                    ,
                    value = "Full pulse"
                    ,
                    text = "Store traces with given gain & over all pulses"
                }
                   );
                menuItems.Add(new MenuItem()
                {
                    key = (object)Field.FullGainPulse
                    ,
                    value = "Full gain & pulse"
                    ,
                    text = "Store trace over all gains & pulses"
                }
                   );
                // Return is the last item, matching Field.Return.
                menuItems.Add(new MenuItem()
                {
                    key = (object)Field.Return
                    ,
                    value = "Return"
                    ,
                    text = "Leave"
                }
                );
            }

            /**
             * \brief Initializes the screen
             *
             * Initializes the screen. Enabling the navigation and the down-bevel becomes visible. The up bevel is invisible
             */
            public override void initializeScreen()
            {
                base.initializeScreen();

                etrayScreen.turnNavigationLabelOn();
                // The list opens at its first item, so only scrolling down is possible at first.
                etrayScreen.getNavigationPanel().EnableDownLabel = true;
                etrayScreen.getNavigationPanel().EnableUpLabel = false;
            }

        }
    }
}
