/*
 * Builds a SelectableImageLabel for a key by giving it a selected and a non-selected picture from
 * ResourceManager. The TouchScreen setting decides on each call whether the keyboard or the touch
 * picture set is used. Only the keyboard set covers every key. The touch set covers a few keys and
 * returns the rest without pictures. The class holds no state, so each call returns a new,
 * unselected label.
 */
using etray_core;

namespace etray_core
{
    public static class SelectImageLabelFactory
    {
        /// <summary>
        /// Keys serve only as switch labels here, so their numeric values play no part in which
        /// pictures are chosen.
        /// </summary>
        public enum Key { HIPOT, LOCATE, PINPOINTING, THUMPING, PRELOCATION, SHEATHTEST, SHEATHFAULT, BURNING, TDR, ICE, SETTINGS, TEST, 
            DOWN, UP, OK, NEXTSTEP, OPTIONICON, START, CANCEL, RETRY, SMALL_ADJUST, SMALL_CANCEL, SMALL_BACK, SMALL_RETRY, SMALL_EXPERT, SMALL_ZOOM, 
            SMALL_AUTOMATIC, SMALL_GAIN, SMALL_CURSOR, SMALL_MARKER, SMALL_HOLD, SMALL_CABLE_SPEED, SMALL_CABLE_END, CURSOR, SECTIONALIZING, 
            SECTIONALIZINGCOMED, ZOOM, SMALL_FAULT_TRACE_SELECTION, SMALL_FIND_TRANSFORMERS, SMALL_CHANGE_TRANSFORMER_SENSITIVITY, SMALL_MOVE_ZERO_POINT, 
            SMALL_SAVE_TRACE, SMALL_PULSEWIDTH, SMALL_OPEN_TRACE_MEMORY, SMALL_MOVE_TRACE_Y, SMALL_FULLTRACE2USB_GAIN_PULSEWIDTH, SMALL_DISABLE_LIVE_CAPTURING,
            SMALL_ENABLE_LIVE_CAPTURING, SMALL_MOVE_TRACE, SMALL_DELAYTIME, SMALL_CABLE_LIST, BURN_ARM};




        /// <summary>
        /// The setting is read on every call, so a change affects only labels built afterwards.
        /// Labels already created keep the pictures they were given.
        /// </summary>
        public static SelectableImageLabel createImageLabel(Key key)
        {
            if (SettingsSingleton.getInstance().TouchScreen)
            {
                return createTouchableImageLabel(key);
            }
            else
            {
                return createKeyboardImageLabel(key);
            }
        }
        /// <summary>
        /// Every key in the enum has a case here, and each case sets both pictures. SelectedImage
        /// is set first and NonSelectedImage second. Setting NonSelectedImage resizes the label to
        /// that picture, so that picture decides the label's size.
        /// </summary>
        private static SelectableImageLabel createKeyboardImageLabel(Key key)
        {
            // A new label has no pictures and is unselected. Returned unchanged, it would keep the
            // panel's default size and paint the red cross.
            SelectableImageLabel result = new SelectableImageLabel();

            switch (key)
            {
                case Key.HIPOT:
                    result.SelectedImage = ResourceManager.HipotSelected;
                    result.NonSelectedImage = ResourceManager.Hipot;
                    break;
                case Key.LOCATE:
                    result.SelectedImage = ResourceManager.LocateSelected;
                    result.NonSelectedImage = ResourceManager.Locate;
                    break;
                // Case order inside the switch has no effect on matching. A new key can go
                // anywhere, but it needs both assignments to draw normally in either state.
                case Key.BURN_ARM:
                    result.SelectedImage = ResourceManager.BurnARMSelected;
                    result.NonSelectedImage = ResourceManager.BurnARM;
                    break;
                case Key.PRELOCATION:
                    result.SelectedImage = ResourceManager.PrelocationSelected;
                    result.NonSelectedImage = ResourceManager.Prelocation;
                    break;
                case Key.PINPOINTING:
                    result.SelectedImage = ResourceManager.PinpointingSelected;
                    result.NonSelectedImage = ResourceManager.Pinpointing;
                    break;
                case Key.THUMPING:
                    result.SelectedImage = ResourceManager.ThumpingSelected;
                    result.NonSelectedImage = ResourceManager.Thumping;
                    break;
                case Key.TDR:
                    result.SelectedImage = ResourceManager.TDRSelected;
                    result.NonSelectedImage = ResourceManager.TDR;
                    break;
                case Key.BURNING:
                    result.SelectedImage = ResourceManager.BurningSelected;
                    result.NonSelectedImage = ResourceManager.Burning;
                    break;
                case Key.ICE:
                    result.SelectedImage = ResourceManager.ICESelected;
                    result.NonSelectedImage = ResourceManager.ICE;
                    break;
                case Key.SETTINGS:
                    result.SelectedImage = ResourceManager.SettingsSelected;
                    result.NonSelectedImage = ResourceManager.Settings;
                    break;
                // Both keys fall into the same case, so their labels get identical pictures and
                // cannot be told apart on screen.
                case Key.SECTIONALIZING:
                case Key.SECTIONALIZINGCOMED:
                    result.SelectedImage = ResourceManager.SectionalizingSelected;
                    result.NonSelectedImage = ResourceManager.Sectionalizing;
                    break;
                case Key.SHEATHTEST:
                    result.SelectedImage = ResourceManager.SheathTestSelected;
                    result.NonSelectedImage = ResourceManager.SheathTest;
                    break;
                case Key.SHEATHFAULT:
                    result.SelectedImage = ResourceManager.SheathFaultSelected;
                    result.NonSelectedImage = ResourceManager.SheathFault;
                    break;
                // DOWN, UP and OK also have pictures in the touch set, so these labels exist in
                // both modes.
                case Key.DOWN:
                    result.SelectedImage = ResourceManager.DownSelected;
                    result.NonSelectedImage = ResourceManager.Down;
                    break;
                case Key.UP:
                    result.SelectedImage = ResourceManager.UpSelected;
                    result.NonSelectedImage = ResourceManager.Up;
                    break;
                case Key.OK:
                    result.SelectedImage = ResourceManager.OKSelected;
                    result.NonSelectedImage = ResourceManager.OK;
                    break;
                case Key.START:
                    result.SelectedImage = ResourceManager.StartSelected;
                    result.NonSelectedImage = ResourceManager.Start;
                    break;
                case Key.RETRY:
                    result.SelectedImage = ResourceManager.RetrySelected;
                    result.NonSelectedImage = ResourceManager.Retry;
                    break;
                case Key.CANCEL:
                    result.SelectedImage = ResourceManager.CancelSelected;
                    result.NonSelectedImage = ResourceManager.Cancel;
                    break;
                // SMALL_ keys take the Small pictures. Since the label is sized by its
                // non-selected picture, nothing here scales these labels beyond the pictures
                // themselves.
                case Key.SMALL_ADJUST:
                    result.SelectedImage = ResourceManager.AdjustSmallSelected;
                    result.NonSelectedImage = ResourceManager.AdjustSmall;
                    break;
                case Key.SMALL_BACK:
                    result.SelectedImage = ResourceManager.BackSmallSelected;
                    result.NonSelectedImage = ResourceManager.BackSmall;
                    break;
                case Key.SMALL_CANCEL:
                    result.SelectedImage = ResourceManager.CancelSmallSelected;
                    result.NonSelectedImage = ResourceManager.CancelSmall;
                    break;
                case Key.SMALL_EXPERT:
                    result.SelectedImage = ResourceManager.ExpertSmallSelected;
                    result.NonSelectedImage = ResourceManager.ExpertSmall;
                    break;
                // SMALL_AUTOMATIC gets the same gain pictures as SMALL_GAIN, so both labels look
                // the same.
                case Key.SMALL_AUTOMATIC:
                    result.SelectedImage = ResourceManager.GainSmallSelected;
                    result.NonSelectedImage = ResourceManager.GainSmall;
                    break;
                case Key.SMALL_ZOOM:
                    result.SelectedImage = ResourceManager.ZoomSmallSelected;
                    result.NonSelectedImage = ResourceManager.ZoomSmall;
                    break;
                case Key.SMALL_CURSOR:
                    result.SelectedImage = ResourceManager.CursorSmallSelected;
                    result.NonSelectedImage = ResourceManager.CursorSmall;
                    break;
                // SMALL_MARKER is drawn with the DropMarker pictures.
                case Key.SMALL_MARKER:
                    result.SelectedImage = ResourceManager.DropMarkerSmallSelected;
                    result.NonSelectedImage = ResourceManager.DropMarkerSmall;
                    break;
                case Key.SMALL_FAULT_TRACE_SELECTION:
                    result.SelectedImage = ResourceManager.FaultTraceSelectionSmallSelected;
                    result.NonSelectedImage = ResourceManager.FaultTraceSelectionSmall;
                    break;
                case Key.SMALL_GAIN:
                    result.SelectedImage = ResourceManager.GainSmallSelected;
                    result.NonSelectedImage = ResourceManager.GainSmall;
                    break;
                case Key.SMALL_HOLD:
                    result.SelectedImage = ResourceManager.HoldSmallSelected;
                    result.NonSelectedImage = ResourceManager.HoldSmall;
                    break;
                case Key.SMALL_RETRY:
                    result.SelectedImage = ResourceManager.RetrySmallSelected;
                    result.NonSelectedImage = ResourceManager.RetrySmall;
                    break;
                case Key.SMALL_CABLE_SPEED:
                    result.SelectedImage = ResourceManager.CableSpeedSmallSelected;
                    result.NonSelectedImage = ResourceManager.CableSpeedSmall;
                    break;
                case Key.SMALL_CABLE_LIST:
                    result.SelectedImage = ResourceManager.CableListSmallSelected;
                    result.NonSelectedImage = ResourceManager.CableListSmall;
                    break;
                case Key.SMALL_CABLE_END:
                    result.SelectedImage = ResourceManager.CableEndSmallSelected;
                    result.NonSelectedImage = ResourceManager.CableEndSmall;
                    break;
                case Key.SMALL_FIND_TRANSFORMERS:
                    result.SelectedImage = ResourceManager.FindTransformersSmallSelected;
                    result.NonSelectedImage = ResourceManager.FindTransformersSmall;
                    break;
                case Key.SMALL_DISABLE_LIVE_CAPTURING:
                    result.SelectedImage = ResourceManager.DisableLiveCapturingSmallSelected;
                    result.NonSelectedImage = ResourceManager.DisableLiveCapturingSmall;
                    break;
                case Key.SMALL_ENABLE_LIVE_CAPTURING:
                    result.SelectedImage = ResourceManager.EnableLiveCapturingSmallSelected;
                    result.NonSelectedImage = ResourceManager.EnableLiveCapturingSmall;
                    break;
                case Key.SMALL_PULSEWIDTH:
                    result.SelectedImage = ResourceManager.PulsewidthSmallSelected;
                    result.NonSelectedImage = ResourceManager.PulsewidthSmall;
                    break;
                case Key.SMALL_DELAYTIME:
                    result.SelectedImage = ResourceManager.DelaytimeSmallSelected;
                    result.NonSelectedImage = ResourceManager.DelaytimeSmall;
                    break;
                case Key.SMALL_MOVE_TRACE_Y:
                    result.SelectedImage = ResourceManager.MoveTraceYSmallSelected;
                    result.NonSelectedImage = ResourceManager.MoveTraceYSmall;
                    break;
                case Key.SMALL_MOVE_TRACE:
                    result.SelectedImage = ResourceManager.MoveTraceSmallSelected;
                    result.NonSelectedImage = ResourceManager.MoveTraceSmall;
                    break;
                // This key maps to the FullTrace2USBGainPW pictures.
                case Key.SMALL_FULLTRACE2USB_GAIN_PULSEWIDTH:
                    result.SelectedImage = ResourceManager.FullTrace2USBGainPWSmallSelected;
                    result.NonSelectedImage = ResourceManager.FullTrace2USBGainPWSmall;
                    break;
                case Key.SMALL_OPEN_TRACE_MEMORY:
                    result.SelectedImage = ResourceManager.OpenTraceMemorySmallSelected;
                    result.NonSelectedImage = ResourceManager.OpenTraceMemorySmall;
                    break;
                case Key.SMALL_CHANGE_TRANSFORMER_SENSITIVITY:    
                    result.SelectedImage = ResourceManager.ChangeTransformerSensitivitySmallSelected;
                    result.NonSelectedImage = ResourceManager.ChangeTransformerSensitivitySmall;
                    break;
                // SMALL_MOVE_ZERO_POINT uses the MoveStartMarker pictures.
                case Key.SMALL_MOVE_ZERO_POINT:
                    result.SelectedImage = ResourceManager.MoveStartMarkerSmallSelected;
                    result.NonSelectedImage = ResourceManager.MoveStartMarkerSmall;
                    break;
                case Key.SMALL_SAVE_TRACE:
                    result.SelectedImage = ResourceManager.SaveTraceSmallSelected;
                    result.NonSelectedImage = ResourceManager.SaveTraceSmall;
                    break;
                // CURSOR and ZOOM use their full-size pictures. SMALL_CURSOR and SMALL_ZOOM have
                // separate cases above.
                case Key.CURSOR:
                    result.SelectedImage = ResourceManager.CursorSelected;
                    result.NonSelectedImage = ResourceManager.Cursor;
                    break;
                case Key.ZOOM:
                    result.SelectedImage = ResourceManager.ZoomSelected;
                    result.NonSelectedImage = ResourceManager.Zoom;
                    break;
                // TEST gets its own pictures only in this set. The touch set leaves it empty.
                case Key.TEST:
                    result.SelectedImage = ResourceManager.TestSelected;
                    result.NonSelectedImage = ResourceManager.Test;
                    break;
                case Key.OPTIONICON:
                    result.SelectedImage = ResourceManager.OptionIconSelected;
                    result.NonSelectedImage = ResourceManager.OptionIcon;
                    break;
                case Key.NEXTSTEP:
                    result.SelectedImage = ResourceManager.NextStepSelected;
                    result.NonSelectedImage = ResourceManager.NextStep;
                    break;
            }
            // Keys without a matching case would come back as the bare label created above.
            return result;
        }
        /// <summary>
        /// Only HIPOT, LOCATE, PINPOINTING, THUMPING, SETTINGS, DOWN, UP and OK get pictures, with
        /// the Touched picture as the selected state. Every other key, TEST included, returns a
        /// label with no pictures. That label keeps the panel's default size and paints a red cross
        /// in OnPaint.
        /// </summary>
        private static SelectableImageLabel createTouchableImageLabel(Key key)
        {
            SelectableImageLabel result = new SelectableImageLabel();

            switch (key)
            {
                case Key.HIPOT:
                    result.SelectedImage = ResourceManager.HipotTouched;
                    result.NonSelectedImage = ResourceManager.HipotTouchable;
                    break;
                case Key.LOCATE:
                    result.SelectedImage = ResourceManager.LocateTouched;
                    result.NonSelectedImage = ResourceManager.LocateTouchable;
                    break;
                // PINPOINTING (its group holds thumping) and THUMPING share the thumping touch pictures.
                case Key.PINPOINTING:
                case Key.THUMPING:
                    result.SelectedImage = ResourceManager.ThumpingTouched;
                    result.NonSelectedImage = ResourceManager.ThumpingTouchable;
                    break;
                case Key.SETTINGS:
                    result.SelectedImage = ResourceManager.SettingsTouched;
                    result.NonSelectedImage = ResourceManager.SettingsTouchable;
                    break;
                case Key.DOWN:
                    result.SelectedImage = ResourceManager.DownTouched;
                    result.NonSelectedImage = ResourceManager.DownTouchable;
                    break;
                case Key.UP:
                    result.SelectedImage = ResourceManager.UpTouched;
                    result.NonSelectedImage = ResourceManager.UpTouchable;
                    break;
                case Key.OK:
                    result.SelectedImage = ResourceManager.OKTouched;
                    result.NonSelectedImage = ResourceManager.OKTouchable;
                    break;
                // The explicit empty case behaves exactly like a key with no case.
                case Key.TEST:
                    break;
            }
            // With a touch screen, callers must be ready for a label whose pictures are both null.
            return result;
        }
    }
}
