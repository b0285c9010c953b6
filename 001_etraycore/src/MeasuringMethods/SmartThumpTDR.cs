/*
 * A TDR-only variant of the LocateNew measuring screen. It sets tdrOnly before the base setup,
 * rewrites navigation style flags before passing them on, and maps START and NEXT to OK. It also
 * changes what OK does and shows in the trace, calibration result and option panel states. The
 * button overload of setupCurrentNavigation calls the flags overload first, so the flag rewrite
 * always applies.
 */
using System;
using System.Drawing;

namespace etray_core.MeasuringMethods
{
    class SmartThumpTDR : LocateNew
    {
        public SmartThumpTDR(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.SmartThumpTDR, size, etrayScreen)
        {
        }

        /// <summary>
        /// Each style bit is cleared with XOR only after it was found set, and
        /// CANCEL_AND_CONFIRM_BUTTONS is added in its place. With both bits set, both are cleared
        /// and the cancel and confirm buttons are set once.
        /// </summary>
        protected override void setupCurrentNavigation(long flags)
        {
            if ((flags & (long)DynamicStateSupportScreen.Style.CABLE_END_DETECTION_ON) ==
                    (long)DynamicStateSupportScreen.Style.CABLE_END_DETECTION_ON)
            {
                flags ^= (long)DynamicStateSupportScreen.Style.CABLE_END_DETECTION_ON;
                flags |= (long)DynamicStateSupportScreen.Style.CANCEL_AND_CONFIRM_BUTTONS;
            }
            if ((flags & (long)DynamicStateSupportScreen.Style.PULSEGENNOTINSTALLED) ==
                    (long)DynamicStateSupportScreen.Style.PULSEGENNOTINSTALLED)
            {
                flags ^= (long)DynamicStateSupportScreen.Style.PULSEGENNOTINSTALLED;
                flags |= (long)DynamicStateSupportScreen.Style.CANCEL_AND_CONFIRM_BUTTONS;
            }
            base.setupCurrentNavigation(flags);
        }

        public override void setupMeasuringMethod()
        {
            // Must be set before the base setup so that it already sees the TDR-only mode.
            tdrOnly = true;
            base.setupMeasuringMethod();
            if (SettingsSingleton.getInstance().UnitSettings.CaptureBoardType == Const.CaptureBoardType.MULTISHOT)
            {
                Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode);
            }
        }

        /// <summary>
        /// START and NEXT become OK, so OK is the selected button where the base would have
        /// selected those.
        /// </summary>
        protected override void setupCurrentNavigation(long flags, DynamicStateSupportScreen.Button button)
        {
            setupCurrentNavigation(flags);
            if (button == DynamicStateSupportScreen.Button.START ||
                 button == DynamicStateSupportScreen.Button.NEXT)
            {
                button = DynamicStateSupportScreen.Button.OK;
            }
            navigation.Current = button;
        }

        protected override string getDefaultMethodName()
        {
            return Screen.getMessage("MainScreen.Navigation.Measurement.TDR");
        }

        /// <summary>
        /// Does nothing while the release is marked invalid. In TDR_TRACE, CANCEL marks the cable
        /// end as confirmed and goes on to the base handling, and OK leaves the test directly
        /// without it. In TDR_TRACE_CALIBRATION_RESULT, OK marks the cable end as confirmed before
        /// the base handling.
        /// </summary>
        public override void okReleaseEvent(object sender, EventArgs ea)
        {
            if (currentlyReleaseInvalid)
            {
                return;
            }
            currentlyPressed = false;
            if (stateEngine.CurrentState == TDR_TRACE)
            {
                switch (navigation.Current)
                {
                    case DynamicStateSupportScreen.Button.CANCEL:
                        justTDRCableEndConfirmed = true;
                        base.okReleaseEvent(sender, ea);
                        break;
                    case DynamicStateSupportScreen.Button.OK:
                        stateEngine.performTo(LEAVE_TEST);
                        break;
                    default:
                        base.okReleaseEvent(sender, ea);
                        break;
                }
            }
            else if (stateEngine.CurrentState == TDR_TRACE_CALIBRATION_RESULT)
            {
                if (navigation.Current == DynamicStateSupportScreen.Button.OK)
                {
                    justTDRCableEndConfirmed = true;
                }
                base.okReleaseEvent(sender, ea);
            }
            else
            {
                base.okReleaseEvent(sender, ea);
            }
        }
       
        /// <summary>
        /// In TDR_TRACE, OK is labelled Leave Test, as okReleaseEvent makes it leave the test. On
        /// the option panel, manual TDR mode on a multishot board labels OK Continue in reopen mode
        /// and Leave Test otherwise; all other cases use the base labels.
        /// </summary>
        protected override string getButtonDescription(State state, DynamicStateSupportScreen.Button button)
        {
            if (state == TDR_TRACE)
            {
                switch (button)
                {
                    case DynamicStateSupportScreen.Button.OK:
                        return Screen.getMessage("General.LeaveTest");
                    default:
                        return base.getButtonDescription(state, button);
                }
            }
            else if (state == SELECT_OPTION_PANEL)
            {
                switch (button)
                {
                    case DynamicStateSupportScreen.Button.OK:
                        if ((Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode) == Settings.TDRMode.Manual) &&
                            (Screen.getSettings().UnitSettings.CaptureBoardType == Const.CaptureBoardType.MULTISHOT))
                        {
                            if (reopenMode)
                            {
                                return Screen.getMessage("General.Continue");
                            }
                            else
                            {
                                return Screen.getMessage("General.LeaveTest");
                            }
                        }
                        else
                        {
                            return base.getButtonDescription(state, button);
                        }
                        
                    default:
                        return base.getButtonDescription(state, button);
                }
            }
            else
            {
                return base.getButtonDescription(state, button);
            }
        }

        /// <summary>
        /// Returns the base configuration unchanged.
        /// </summary>
        protected override OptionAccessConfig getOptionConfig()
        {
            OptionAccessConfig optionConfig = base.getOptionConfig();
            return optionConfig;
        }


    }
}
