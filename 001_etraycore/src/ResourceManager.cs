using System;
using System.Drawing;

namespace etray_core
{
    /*
     * Class for management/handling of all application related resources
     * such as images.
     */
    public class ResourceManager
    {

        /// <summary>
        /// Every caller gets a new Bitmap that it owns and must dispose. Nothing is cached, so each
        /// property read opens the file again. A Bitmap built from a file path keeps that file open
        /// until the Bitmap is disposed, so an undisposed image also blocks replacing its file on
        /// disk.
        /// </summary>
        private static Bitmap loadImage(String imagepath)
        {
            // Any failure falls back to the placeholder, not just a missing file. That includes an
            // unreadable or corrupt image and a bad path. The caller never sees an exception from
            // here and always gets a non-null image.
            try
            {
                return new Bitmap(imagepath);
            }
            catch (Exception e)
            {
                // The placeholder is a fixed 96 by 96 pixels whatever the size of the image it
                // replaces, so layouts sized from the image will shrink or grow to that size.
                Bitmap errorimage = new Bitmap(96, 96);
                Graphics g = Graphics.FromImage(errorimage);
                // A solid red fill across the whole area makes a missing resource obvious on
                // screen rather than leaving a blank control.
                g.FillRectangle(new SolidBrush(Color.Red), new Rectangle(0, 0, errorimage.Width, errorimage.Height));
                return errorimage;
            }
        }

        /// <summary>
        /// The folder and file name are joined by plain string concatenation with no separator
        /// added. ResourcePath must therefore end with a path separator. For example, a folder
        /// "C:\res\" plus "AdjustSmall.bmp" gives "C:\res\AdjustSmall.bmp", while "C:\res" would
        /// give "C:\resAdjustSmall.bmp" and load the placeholder instead.
        /// </summary>
        public static Bitmap AdjustSmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_ADJUST_SMALL); } }
        public static Bitmap AdjustSmallSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_ADJUST_SMALL_SELECTED); } }
        public static Bitmap AdjustSmallTouchable { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_ADJUST_SMALL_TOUCHABLE); } }
        public static Bitmap BackSmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_BACK_SMALL); } }
        public static Bitmap BackSmallSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_BACK_SMALL_SELECTED); } }
        public static Bitmap AdjustSmallTouched { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_ADJUST_SMALL_TOUCHED); } }
        public static Bitmap Cancel { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_CANCEL); } }
        public static Bitmap CancelSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_CANCEL_SELECTED); } }
        public static Bitmap CancelSmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_CANCEL_SMALL); } }
        public static Bitmap CancelSmallSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_CANCEL_SMALL_SELECTED); } }
        public static Bitmap NextStep { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_NEXTSTEP); } }
        public static Bitmap NextStepSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_NEXTSTEP_SELECTED); } }
        public static Bitmap CancelSmallTouchable { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_CANCEL_SMALL_TOUCHABLE); } }
        public static Bitmap CancelSmallTouched { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_CANCEL_SMALL_TOUCHED); } }
        public static Bitmap CancelTouchable { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_CANCEL_TOUCHABLE); } }
        public static Bitmap CancelTouched { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_CANCEL_TOUCHED); } }
        /// <summary>
        /// Cursor and CursorSmall are separate files. The same holds for Zoom and ZoomSmall, and
        /// for Cancel and CancelSmall, so each size has to be present in the folder.
        /// </summary>
        public static Bitmap Cursor { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_CURSOR); } }
        public static Bitmap CursorSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_CURSOR_SELECTED); } }
        public static Bitmap Down { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_DOWN); } }
        public static Bitmap DownSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_DOWN_SELECTED); } }
        public static Bitmap DownTouchable { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_DOWN_TOUCHABLE); } }
        public static Bitmap DownTouched { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_DOWN_TOUCHED); } }
        public static Bitmap Exclamation { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_EXCLAMATION); } }
        public static Bitmap Hipot { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_HIPOT); } }
        public static Bitmap HipotSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_HIPOT_SELECTED); } }
        public static Bitmap HipotTouchable { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_HIPOT_TOUCHABLE); } }
        public static Bitmap HipotTouched { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_HIPOT_TOUCHED); } }
        public static Bitmap Prelocation { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_PRELOCATION); } }
        public static Bitmap PrelocationSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_PRELOCATION_SELECTED); } }
        public static Bitmap Locate { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_LOCATE); } }
        public static Bitmap LocateSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_LOCATE_SELECTED); } }
        /// <summary>
        /// Picks the disabled artwork while a burn cooldown is running for this unit type. The
        /// check runs on every read, so the image reflects the state at the moment of the call. A
        /// control showing the button has to read the property again once the cooldown ends, or it
        /// keeps the disabled look.
        /// </summary>
        public static Bitmap BurnARM
        {
            get
            {
                String filename = String.Empty;

                // Unit type and cooldown end ticks are read separately from the settings instance.
                // Both are passed to Util.BurnARMCooldownInProgress, which alone decides whether
                // the cooldown is active.
                Const.UnitType unit_type = SettingsSingleton.getInstance().UnitSettings.UnitType;
                long endTicks = SettingsSingleton.getInstance().BurnARMCooldownCompleteTicks;

                // Only the choice of file depends on the cooldown. The path and the fallback to
                // the placeholder work as they do for every other image.
                if (Util.BurnARMCooldownInProgress(unit_type, endTicks))
                {
                    filename = IMG_BURN_ARM_DISABLED;
                }
                else
                {
                    filename = IMG_BURN_ARM;
                }

                return loadImage(SettingsSingleton.getInstance().ResourcePath + filename);
            }
        }

        /// <summary>
        /// Selected counterpart of BurnARM. It uses the same cooldown test, so the plain and
        /// selected images always agree on whether the disabled artwork is shown, provided the
        /// settings do not change between the two reads.
        /// </summary>
        public static Bitmap BurnARMSelected 
        { 
            get 
            { 
                String filename = String.Empty;
            
                Const.UnitType unit_type = SettingsSingleton.getInstance().UnitSettings.UnitType;
                long endTicks = SettingsSingleton.getInstance().BurnARMCooldownCompleteTicks; 
            
                // Must stay the same test as in BurnARM. If the two differ, focusing the button
                // could switch between the enabled and disabled look.
                if (Util.BurnARMCooldownInProgress(unit_type, endTicks))
                {
                    filename = IMG_BURN_ARM_DISABLED_SELECTED; 
                }
                else
                {
                    filename = IMG_BURN_ARM_SELECTED; 
                } 
            
                return loadImage(SettingsSingleton.getInstance().ResourcePath + filename); 
            } 
        }
        public static Bitmap LocateTouchable { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_LOCATE_TOUCHABLE); } }
        public static Bitmap LocateTouched { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_LOCATE_TOUCHED); } }
        public static Bitmap LogoTORTEDOR { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_LOGO_TORTEDOR); } }
        public static Bitmap OK { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_OK); } }
        public static Bitmap OKSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_OK_SELECTED); } }
        public static Bitmap OKTouchable { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_OK_TOUCHABLE); } }
        public static Bitmap OKTouched { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_OK_TOUCHED); } }
        public static Bitmap Pinpointing { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_PINPOINTING); } }
        public static Bitmap PinpointingSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_PINPOINTING_SELECTED); } }
        /// <summary>
        /// The battery level images are separate files, one for each charge step. This class does
        /// not pick which one to show for a given charge.
        /// </summary>
        public static Bitmap LowBattery { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_LOWBATTERY); } }
        public static Bitmap QuarterChargedBattery { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_QUARTER_CHARGED_BATTERY); } }
        public static Bitmap HalfChargedBattery { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_HALF_CHARGED_BATTERY); } }
        public static Bitmap ThreeQuartersChargedBattery { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_THREE_QUARTERS_CHARGED_BATTERY); } }
        public static Bitmap FullyChargedBattery { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_FULLY_CHARGED_BATTERY); } }
        /// <summary>
        /// HVActive and Discharged are plain file lookups. This class does not read the unit's
        /// high-voltage state to choose between them.
        /// </summary>
        public static Bitmap HVActive { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_HV_ACTIVE); } }
        public static Bitmap Discharged { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_DISCHARGED); } }
        /// <summary>
        /// This is the only image in this class loaded from a PNG file. Bitmap decodes it the same
        /// way, so transparency stored in the file is kept.
        /// </summary>
        public static Bitmap CustomerLogo { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_CUSTOMER_LOGO); } }
        public static Bitmap Ring { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_RING); } }
        public static Bitmap RingSmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_RING_SMALL); } }
        public static Bitmap RingTransparent { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_RING_TRANSPARENT); } }
        public static Bitmap RingGrey { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_RING_GREY); } }
        public static Bitmap Settings { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_SETTINGS); } }
        public static Bitmap SettingsSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_SETTINGS_SELECTED); } }

        public static Bitmap SheathTest { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_SHEATHTEST); } }
        public static Bitmap SheathTestSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_SHEATHTEST_SELECTED); } }

        public static Bitmap Test { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_TEST); } }
        public static Bitmap TestSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_TEST_SELECTED); } }

        public static Bitmap SheathFault { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_SHEATHFAULT); } }
        public static Bitmap SheathFaultSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_SHEATHFAULT_SELECTED); } }

        /// <summary>
        /// Shows the disabled sectionalizing artwork only when both conditions hold: the current
        /// unit mode maps to the manual TDR mode, and the capture board is of the MULTISHOT type.
        /// Any other mode or board type gets the normal image.
        /// </summary>
        public static Bitmap Sectionalizing 
        { 
            get 
            {
                // CurrentUnitMode is converted through Util.reinterpretTDRMode before it is
                // compared, so the test is made against the TDR mode value and not against the raw
                // unit mode.
                if (Util.reinterpretTDRMode(SettingsSingleton.getInstance().CurrentUnitMode) == etray_core.Settings.TDRMode.Manual 
                    && SettingsSingleton.getInstance().UnitSettings.CaptureBoardType == Const.CaptureBoardType.MULTISHOT)
                {
                    return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_SECTIONALIZING_DISABLED);
                }
                else
                {
                    return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_SECTIONALIZING); 
                }
            }
        }

        /// <summary>
        /// Selected counterpart of Sectionalizing. It applies the same two conditions, so both
        /// images switch together. Changing the condition here without changing it there makes the
        /// highlighted and normal states disagree.
        /// </summary>
        public static Bitmap SectionalizingSelected
        {
            get
            {
                if (Util.reinterpretTDRMode(SettingsSingleton.getInstance().CurrentUnitMode) == etray_core.Settings.TDRMode.Manual
                    && SettingsSingleton.getInstance().UnitSettings.CaptureBoardType == Const.CaptureBoardType.MULTISHOT)
                {
                    return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_SECTIONALIZING_DISABLED_SELECTED);
                }
                else
                { 
                    return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_SECTIONALIZING_SELECTED);
                }
            }
        }

        public static Bitmap SettingsTouchable { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_SETTINGS_TOUCHABLE); } }
        public static Bitmap SettingsTouched { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_SETTINGS_TOUCHED); } }
        public static Bitmap RetrySmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_RETRY_SMALL); } }
        public static Bitmap RetrySmallSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_RETRY_SMALL_SELECTED); } }
        public static Bitmap ZoomSmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_ZOOM_SMALL); } }
        public static Bitmap ZoomSmallSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_ZOOM_SMALL_SELECTED); } }
        public static Bitmap CursorSmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_CURSOR_SMALL); } }
        public static Bitmap CursorSmallSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_CURSOR_SMALL_SELECTED); } }
        public static Bitmap DropMarkerSmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_DROP_MARKER_SMALL); } }
        public static Bitmap DropMarkerSmallSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_DROP_MARKER_SMALL_SELECTED); } }
        public static Bitmap HoldSmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_HOLD_SMALL); } }
        public static Bitmap HoldSmallSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_HOLD_SMALL_SELECTED); } }
        public static Bitmap CableSpeedSmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_CABLE_SPEED_SMALL); } }
        public static Bitmap CableSpeedSmallSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_CABLE_SPEED_SMALL_SELECTED); } }
        public static Bitmap CableListSmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_CABLE_LIST_SMALL); } }
        public static Bitmap CableListSmallSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_CABLE_LIST_SMALL_SELECTED); } }
        public static Bitmap CableEndSmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_CABLE_END_SMALL); } }
        public static Bitmap CableEndSmallSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_CABLE_END_SMALL_SELECTED); } }
        public static Bitmap OptionIcon { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_OPTIONICON); } }
        public static Bitmap OptionIconSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_OPTIONICON_SELECTED); } }
        public static Bitmap AutomaticSmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_AUTOMATIC_SMALL); } }
        public static Bitmap AutomaticSmallSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_AUTOMATIC_SMALL_SELECTED); } }
        public static Bitmap FaultTraceSelectionSmallSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_FAULT_TRACE_SELECTION_SMALL_SELECTED); } }
        public static Bitmap FaultTraceSelectionSmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_FAULT_TRACE_SELECTION_SMALL); } }
        public static Bitmap GainSmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_GAIN_SMALL); } }
        public static Bitmap GainSmallSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_GAIN_SMALL_SELECTED); } }
        public static Bitmap FindTransformersSmallSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_FIND_TRANSFORMERS_SMALL_SELECTED); } }
        public static Bitmap FindTransformersSmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_FIND_TRANSFORMERS_SMALL); } }
        public static Bitmap MoveStartMarkerSmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_MOVE_START_MARKER_SMALL); } }
        public static Bitmap MoveStartMarkerSmallSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_MOVE_START_MARKER_SMALL_SELECTED); } }
        public static Bitmap SaveTraceSmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_SAVE_TRACE_SMALL); } }
        public static Bitmap SaveTraceSmallSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_SAVE_TRACE_SMALL_SELECTED); } }
        public static Bitmap PulsewidthSmallSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_PULSEWIDTH_SMALL_SELECTED); } }
        public static Bitmap PulsewidthSmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_PULSEWIDTH_SMALL); } }
        public static Bitmap OpenTraceMemorySmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_OPEN_TRACE_MEMORY_SMALL); } }
        public static Bitmap OpenTraceMemorySmallSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_OPEN_TRACE_MEMORY_SMALL_SELECTED); } }
        public static Bitmap MoveTraceYSmallSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_MOVE_TRACE_Y_SMALL_SELECTED); } }
        public static Bitmap MoveTraceYSmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_MOVE_TRACE_Y_SMALL); } }
        public static Bitmap MoveTraceSmallSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_MOVE_TRACE_SMALL_SELECTED); } }
        public static Bitmap MoveTraceSmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_MOVE_TRACE_SMALL); } }
        public static Bitmap DelaytimeSmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_DELAYTIME_SMALL); } }
        public static Bitmap DelaytimeSmallSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_DELAYTIME_SMALL_SELECTED); } } 
        public static Bitmap FullTrace2USBGainPWSmallSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_FULLTRACE2USB_GAIN_PW_SMALL_SELECTED); } }
        public static Bitmap FullTrace2USBGainPWSmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_FULLTRACE2USB_GAIN_PW_SMALL); } }
        public static Bitmap DisableLiveCapturingSmallSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_DISABLE_LIVE_CAPTURING_SMALL_SELECTED); } }
        public static Bitmap DisableLiveCapturingSmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_DISABLE_LIVE_CAPTURING_SMALL); } }
        public static Bitmap EnableLiveCapturingSmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_ENABLE_LIVE_CAPTURING_SMALL); } }
        public static Bitmap EnableLiveCapturingSmallSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_ENABLE_LIVE_CAPTURING_SMALL_SELECTED); } }
        public static Bitmap ChangeTransformerSensitivitySmallSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_CHANGE_TRANSFORMER_SENSITIVITY_SMALL_SELECTED); } }
        public static Bitmap ChangeTransformerSensitivitySmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_CHANGE_TRANSFORMER_SENSITIVITY_SMALL); } }
        public static Bitmap ExpertSmall { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_EXPERT_SMALL); } }
        public static Bitmap ExpertSmallSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_EXPERT_SMALL_SELECTED); } }
        /// <summary>
        /// Retry and RetrySelected read the same files as Start and StartSelected. Changing
        /// IMG_START or IMG_START_SELECTED therefore changes both buttons.
        /// </summary>
        public static Bitmap Retry { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_START); } }
        public static Bitmap RetrySelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_START_SELECTED); } }
        public static Bitmap Start { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_START); } }
        public static Bitmap StartSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_START_SELECTED); } }
        public static Bitmap StartTouchable { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_START_TOUCHABLE); } }
        public static Bitmap StartTouched { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_START_TOUCHED); } }
        public static Bitmap ICE { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_ICE); } }
        public static Bitmap ICESelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_ICE_SELECTED); } }
        public static Bitmap Burning { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_BURNING); } }
        public static Bitmap BurningSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_BURNING_SELECTED); } }
        public static Bitmap TDR { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_TDR); } }
        public static Bitmap TDRSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_TDR_SELECTED); } }
        public static Bitmap Thumping { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_THUMPING); } }
        public static Bitmap ThumpingSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_THUMPING_SELECTED); } }
        public static Bitmap ThumpingTouchable { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_THUMPING_TOUCHABLE); } }
        public static Bitmap ThumpingTouched { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_THUMPING_TOUCHED); } }
        public static Bitmap Up { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_UP); } }
        public static Bitmap UpSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_UP_SELECTED); } }
        public static Bitmap UpTouchable { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_UP_TOUCHABLE); } }
        public static Bitmap UpTouched { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_UP_TOUCHED); } }
        public static Bitmap VoltageMeter { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_VOLTAGE_METER); } }
        /// <summary>
        /// Loads the image for a 7 inch display. The caller chooses between this property and
        /// VoltageMeter.
        /// </summary>
        public static Bitmap VoltageMeter7Inch { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_VOLTAGE_METER_7_INCH); } }

        public static Bitmap Zoom { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_ZOOM); } }
        public static Bitmap ZoomSelected { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_ZOOM_SELECTED); } }

        // legend marker pictures
        public static Bitmap PointRed { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_POINT_RED); } }
        public static Bitmap PointGreen { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_POINT_GREEN); } }
        public static Bitmap PointYellow { get { return loadImage(SettingsSingleton.getInstance().ResourcePath + IMG_POINT_YELLOW); } }

        /// <summary>
        /// Each image file name is joined to ResourcePath at load time. Names are matched against
        /// files on disk, so a change here must match the file actually shipped, or the red
        /// placeholder appears.
        /// </summary>
        private static String IMG_QUARTER_CHARGED_BATTERY = "QuarterChargedBattery.bmp";
        private static String IMG_HALF_CHARGED_BATTERY = "HalfChargedBattery.bmp";
        private static String IMG_THREE_QUARTERS_CHARGED_BATTERY = "ThreeQuartersChargedBattery.bmp";
        private static String IMG_FULLY_CHARGED_BATTERY = "FullyChargedBattery.bmp";
        private static String IMG_HV_ACTIVE = "HVActive.bmp";
        private static String IMG_DISCHARGED = "Discharged.bmp";
        private static String IMG_ADJUST_SMALL = "AdjustSmall.bmp";
        private static String IMG_ADJUST_SMALL_SELECTED = "AdjustSmallSelected.bmp";
        private static String IMG_ADJUST_SMALL_TOUCHABLE = "AdjustSmallTouchable.bmp";
        private static String IMG_ADJUST_SMALL_TOUCHED = "AdjustSmallTouched.bmp";
        private static String IMG_AUTOMATIC_SMALL = "AutomaticSmall.bmp";
        private static String IMG_AUTOMATIC_SMALL_SELECTED = "AutomaticSmallSelected.bmp";
        private static String IMG_BACK_SMALL = "BackSmall.bmp";
        private static String IMG_BACK_SMALL_SELECTED = "BackSmallSelected.bmp";
        private static String IMG_BURNING = "Burning.bmp";
        private static String IMG_BURNING_SELECTED = "BurningSelected.bmp";
        private static String IMG_CANCEL = "Cancel.bmp";
        private static String IMG_CANCEL_SELECTED = "CancelSelected.bmp";
        private static String IMG_CANCEL_SMALL = "CancelSmall.bmp";
        private static String IMG_CANCEL_SMALL_SELECTED = "CancelSmallSelected.bmp";
        private static String IMG_CANCEL_SMALL_TOUCHABLE = "CancelSmallTouchable.bmp";
        private static String IMG_CANCEL_SMALL_TOUCHED = "CancelSmallTouched.bmp";
        private static String IMG_CANCEL_TOUCHABLE = "CancelTouchable.bmp";
        private static String IMG_CANCEL_TOUCHED = "CancelTouched.bmp";
        private static String IMG_CUSTOMER_LOGO = "CustomerLogo.png";
        private static String IMG_CURSOR = "Cursor.bmp";
        private static String IMG_CURSOR_SELECTED = "CursorSelected.bmp";
        private static String IMG_CURSOR_SMALL = "CursorSmall.bmp";
        private static String IMG_CURSOR_SMALL_SELECTED = "CursorSmallSelected.bmp";
        private static String IMG_DROP_MARKER_SMALL = "DropMarkerSmall.bmp";
        private static String IMG_DROP_MARKER_SMALL_SELECTED = "DropMarkerSmallSelected.bmp";
        private static String IMG_HOLD_SMALL = "HoldSmall.bmp";
        private static String IMG_HOLD_SMALL_SELECTED = "HoldSmallSelected.bmp";
        private static String IMG_DOWN = "Down.bmp";
        private static String IMG_DOWN_SELECTED = "DownSelected.bmp";
        private static String IMG_DOWN_TOUCHABLE = "DownTouchable.bmp";
        private static String IMG_DOWN_TOUCHED = "DownTouched.bmp";
        /// <summary>
        /// The Expert images use the file names Expert.bmp and ExpertSelected.bmp, with no "Small"
        /// in the name, even though the properties are called ExpertSmall and ExpertSmallSelected.
        /// </summary>
        private static String IMG_EXPERT_SMALL = "Expert.bmp";
        private static String IMG_EXPERT_SMALL_SELECTED = "ExpertSelected.bmp";
        private static String IMG_EXCLAMATION = "Exclamation.bmp";
        /// <summary>
        /// The selected file name here has an underscore before "Selected". The other selected
        /// images have none, so the name on disk must match this exact spelling.
        /// </summary>
        private static String IMG_FAULT_TRACE_SELECTION_SMALL_SELECTED = "FaultTraceSelectionSmall_Selected.bmp";
        private static String IMG_FAULT_TRACE_SELECTION_SMALL = "FaultTraceSelectionSmall.bmp";
        private static String IMG_GAIN_SMALL = "GainSmall.bmp";
        private static String IMG_GAIN_SMALL_SELECTED = "GainSmallSelected.bmp";
        private static String IMG_FIND_TRANSFORMERS_SMALL_SELECTED = "FindTransformersSmallSelected.bmp";
        private static String IMG_FIND_TRANSFORMERS_SMALL = "FindTransformersSmall.bmp";
        private static String IMG_MOVE_START_MARKER_SMALL = "MoveStartMarkerSmall.bmp";
        private static String IMG_MOVE_START_MARKER_SMALL_SELECTED = "MoveStartMarkerSmallSelected.bmp";
        private static String IMG_SAVE_TRACE_SMALL = "SaveTraceSmall.bmp";
        private static String IMG_SAVE_TRACE_SMALL_SELECTED = "SaveTraceSmallSelected.bmp";
        private static String IMG_PULSEWIDTH_SMALL = "PulsewidthSmall.bmp";
        private static String IMG_PULSEWIDTH_SMALL_SELECTED = "PulsewidthSmallSelected.bmp";
        private static String IMG_OPEN_TRACE_MEMORY_SMALL = "OpenTraceMemorySmall.bmp";
        private static String IMG_OPEN_TRACE_MEMORY_SMALL_SELECTED = "OpenTraceMemorySmallSelected.bmp";
        private static String IMG_MOVE_TRACE_Y_SMALL = "MoveTraceYSmall.bmp";
        private static String IMG_MOVE_TRACE_Y_SMALL_SELECTED = "MoveTraceYSmallSelected.bmp";
        private static String IMG_MOVE_TRACE_SMALL_SELECTED = "MoveTraceSmallSelected.bmp";
        private static String IMG_MOVE_TRACE_SMALL = "MoveTraceSmall.bmp";
        private static String IMG_DELAYTIME_SMALL = "DelaytimeSmall.bmp";
        private static String IMG_DELAYTIME_SMALL_SELECTED = "DelaytimeSmallSelected.bmp";
        private static String IMG_FULLTRACE2USB_GAIN_PW_SMALL_SELECTED = "FullTrace2USBGainPulsewidthSmallSelected.bmp";
        private static String IMG_FULLTRACE2USB_GAIN_PW_SMALL = "FullTrace2USBGainPulsewidthSmall.bmp";
        private static String IMG_DISABLE_LIVE_CAPTURING_SMALL_SELECTED = "DisableLiveCapturingSmallSelected.bmp";
        private static String IMG_DISABLE_LIVE_CAPTURING_SMALL = "DisableLiveCapturingSmall.bmp";
        private static String IMG_ENABLE_LIVE_CAPTURING_SMALL_SELECTED = "EnableLiveCapturingSmallSelected.bmp";
        private static String IMG_ENABLE_LIVE_CAPTURING_SMALL = "EnableLiveCapturingSmall.bmp";
        private static String IMG_CHANGE_TRANSFORMER_SENSITIVITY_SMALL_SELECTED = "ChangeTransformerSensitivitySmallSelected.bmp";
        private static String IMG_CHANGE_TRANSFORMER_SENSITIVITY_SMALL = "ChangeTransformerSensitivitySmall.bmp";
        private static String IMG_HIPOT = "Hipot.bmp";
        private static String IMG_HIPOT_SELECTED = "HipotSelected.bmp";
        private static String IMG_HIPOT_TOUCHABLE = "HipotTouchable.bmp";
        private static String IMG_HIPOT_TOUCHED = "HipotTouched.bmp";
        private static String IMG_ICE = "ICE.bmp";
        private static String IMG_ICE_SELECTED = "ICESelected.bmp";
        private static String IMG_LOCATE_TOUCHABLE = "LocateTouchable.bmp";
        private static String IMG_LOCATE_TOUCHED = "LocateTouched.bmp";
        private static String IMG_LOGO_TORTEDOR = "LogoTORTEDOR.bmp";
        private static String IMG_LOCATE = "Locate.bmp";
        private static String IMG_LOCATE_SELECTED = "LocateSelected.bmp";
        /// <summary>
        /// These four names are public so that code outside this class can refer to the burn arm
        /// file names directly. They are static fields that are not read-only, so any code can
        /// reassign them. Such a change affects later reads of BurnARM and BurnARMSelected.
        /// </summary>
        public static String IMG_BURN_ARM = "BurnARM.bmp";
        public static String IMG_BURN_ARM_SELECTED = "BurnARMSelected.bmp";
        public static String IMG_BURN_ARM_DISABLED = "BurnARMDisabled.bmp";
        public static String IMG_BURN_ARM_DISABLED_SELECTED = "BurnARMDisabledSelected.bmp";
        private static String IMG_LOWBATTERY = "LowBattery.bmp";
        private static String IMG_NEXTSTEP = "NextStep.bmp";
        private static String IMG_NEXTSTEP_SELECTED = "NextStepSelected.bmp";
        private static String IMG_OK = "OK.bmp";
        private static String IMG_OK_SELECTED = "OKSelected.bmp";
        private static String IMG_OK_TOUCHABLE = "OKTouchable.bmp";
        private static String IMG_OK_TOUCHED = "OKTouched.bmp";
        private static String IMG_PINPOINTING = "Pinpointing.bmp";
        private static String IMG_PINPOINTING_SELECTED = "PinpointingSelected.bmp";
        private static String IMG_PRELOCATION = "Prelocation.bmp";
        private static String IMG_PRELOCATION_SELECTED = "PrelocationSelected.bmp";
        private static String IMG_RING = "Ring.bmp";
        private static String IMG_RING_SMALL = "RingSmall.bmp";
        private static String IMG_RING_TRANSPARENT = "RingTransparent.bmp";
        private static String IMG_RING_GREY = "RingGrey.bmp";
        private static String IMG_SETTINGS = "Settings.bmp";
        private static String IMG_SETTINGS_SELECTED = "SettingsSelected.bmp";
        private static String IMG_SETTINGS_TOUCHABLE = "SettingsTouchable.bmp";
        private static String IMG_SETTINGS_TOUCHED = "SettingsTouched.bmp";
        private static String IMG_SECTIONALIZING = "Sectionalizing.bmp";
        private static String IMG_SECTIONALIZING_SELECTED = "SectionalizingSelected.bmp";
        /// <summary>
        /// The disabled sectionalizing files put "Disabled" at the front of the name, while the
        /// burn arm files put it after "BurnARM".
        /// </summary>
        private static String IMG_SECTIONALIZING_DISABLED = "DisabledSectionalizing.bmp";
        private static String IMG_SECTIONALIZING_DISABLED_SELECTED = "DisabledSectionalizingSelected.bmp";
        private static String IMG_SHEATHTEST = "SheathTest.bmp";
        private static String IMG_SHEATHTEST_SELECTED = "SheathTestSelected.bmp";
        private static String IMG_SHEATHFAULT = "SheathFault.bmp";
        private static String IMG_SHEATHFAULT_SELECTED = "SheathFaultSelected.bmp";
        private static String IMG_START = "Start.bmp";
        private static String IMG_START_SELECTED = "StartSelected.bmp";
        private static String IMG_START_TOUCHABLE = "StartTouchable.bmp";
        private static String IMG_START_TOUCHED = "StartTouched.bmp";
        private static String IMG_RETRY_SMALL = "RetrySmall.bmp";
        private static String IMG_RETRY_SMALL_SELECTED = "RetrySmallSelected.bmp";
        private static String IMG_TDR = "TDR.bmp";
        private static String IMG_TDR_SELECTED = "TDRSelected.bmp";
        private static String IMG_THUMPING = "Thumping.bmp";
        private static String IMG_THUMPING_SELECTED = "ThumpingSelected.bmp";
        private static String IMG_THUMPING_TOUCHABLE = "ThumpingTouchable.bmp";
        private static String IMG_THUMPING_TOUCHED = "ThumpingTouched.bmp";
        private static String IMG_UP = "Up.bmp";
        private static String IMG_UP_SELECTED = "UpSelected.bmp";
        private static String IMG_UP_TOUCHABLE = "UpTouchable.bmp";
        private static String IMG_UP_TOUCHED = "UpTouched.bmp";
        private static String IMG_ZOOM = "Zoom.bmp";
        private static String IMG_ZOOM_SELECTED = "ZoomSelected.bmp";
        private static String IMG_ZOOM_SMALL = "ZoomSmall.bmp";
        private static String IMG_ZOOM_SMALL_SELECTED = "ZoomSmallSelected.bmp";
        private static String IMG_CABLE_SPEED_SMALL = "CableSpeedSmall.bmp";
        private static String IMG_CABLE_SPEED_SMALL_SELECTED = "CableSpeedSmallSelected.bmp";
        /// <summary>
        /// The cable list images use file names that start with "SmallCableListBulleted", so they
        /// do not follow the property names.
        /// </summary>
        private static String IMG_CABLE_LIST_SMALL = "SmallCableListBulleted.bmp";
        private static String IMG_CABLE_LIST_SMALL_SELECTED = "SmallCableListBulletedSelected.bmp";
        private static String IMG_CABLE_END_SMALL = "CableEndSmall.bmp";
        private static String IMG_CABLE_END_SMALL_SELECTED = "CableEndSmallSelected.bmp";
        private static String IMG_OPTIONICON = "OptionIcon.bmp";
        private static String IMG_OPTIONICON_SELECTED = "OptionIconSelected.bmp";
        private static String IMG_TEST = "Test.bmp";
        private static String IMG_TEST_SELECTED = "TestSelected.bmp";

        /// <summary>
        /// Small coloured markers used as legend entries next to traces. Like every other image
        /// here, each read creates a new Bitmap.
        /// </summary>
        private static String IMG_POINT_RED = "RedPointSmall.bmp";
        private static String IMG_POINT_GREEN = "GreenPointSmall.bmp";
        private static String IMG_POINT_YELLOW = "YellowPointSmall.bmp";

        /// <summary>
        /// Template file names for trace export. They are only names: this class never loads them
        /// or adds ResourcePath to them, so the code that uses them decides which folder they are
        /// read from.
        /// </summary>
        public static String TMPL_INDEX_HTML_TRACE_EXPORT = "trace_export_index_html.tmpl";
        public static String TMPL_HTML_TRACE_EXPORT = "trace_export_html.tmpl";
        public static String TMPL_UNIT_DIV_CODE = "unit_tracelist_divcode.tmpl";

        /// <summary>
        /// Public file name of the voltage meter image. The 7 inch variant below is a separate file
        /// that VoltageMeter7Inch loads; nothing here chooses between the two by screen size.
        /// </summary>
        public static String IMG_VOLTAGE_METER = "voltagemeter.bmp";
        public static String IMG_VOLTAGE_METER_7_INCH = "voltagemeter_7_inch.bmp";
    }
}
