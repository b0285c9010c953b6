<?xml version="1.0" encoding="utf-8"?>
<!--
  English texts of the user interface (LanguageTranslator: Language/<locale>/<locale>_translation.ts).
  Each <pair> maps a text key to its text. A key missing here shows as the part after its last dot;
  a value of three dashes stands for an intentionally empty text. Texts used as format strings keep their
  {0}, {1} placeholders.
-->
<translation locale="en">
  <pair><key>Action.ChargingUp</key><value>Charging...</value></pair>
  <pair><key>Action.DischargingCable</key><value>Discharging the cable...</value></pair>
  <pair><key>Action.DischargingCap</key><value>Discharging the capacitor...</value></pair>
  <pair><key>Action.Idle</key><value>Ready</value></pair>
  <pair><key>Action.NONE</key><value>Ready</value></pair>
  <pair><key>Action.None</key><value>Ready</value></pair>
  <pair><key>Action.NOTHING</key><value>Ready</value></pair>
  <pair><key>Action.NotSwitched</key><value>Ready</value></pair>
  <pair><key>Action.ReadyCommand</key><value>Ready</value></pair>
  <pair><key>Action.ReleaseShoot</key><value>Releasing the surge...</value></pair>
  <pair><key>Action.Selftest</key><value>Self test...</value></pair>
  <pair><key>Action.SwitchingHVPS</key><value>Switching the high voltage supply...</value></pair>
  <pair><key>Action.SwitchingToARM</key><value>Switching to ARM...</value></pair>
  <pair><key>Action.SwitchingToDirect</key><value>Switching to direct output...</value></pair>
  <pair><key>Action.SwitchingToGround</key><value>Switching to ground...</value></pair>
  <pair><key>Action.SwitchingToNoCap</key><value>Switching off the capacitor...</value></pair>
  <pair><key>Action.SwitchingToPar</key><value>Switching to parallel stage...</value></pair>
  <pair><key>Action.SwitchingToSerial</key><value>Switching to serial stage...</value></pair>
  <pair><key>Action.WaitingForNominal</key><value>Waiting for the nominal voltage...</value></pair>
  <pair><key>BacklightContrastSetting.Caption</key><value>Contrast</value></pair>
  <pair><key>BacklightContrastSetting.Contrast.High</key><value>High</value></pair>
  <pair><key>BacklightContrastSetting.Contrast.High.Description</key><value>High display contrast</value></pair>
  <pair><key>BacklightContrastSetting.Contrast.Low</key><value>Low</value></pair>
  <pair><key>BacklightContrastSetting.Contrast.Low.Description</key><value>Low display contrast</value></pair>
  <pair><key>BacklightContrastSetting.Contrast.Medium</key><value>Medium</value></pair>
  <pair><key>BacklightContrastSetting.Contrast.Medium.Description</key><value>Medium display contrast</value></pair>
  <pair><key>BacklightContrastSetting.Identifier</key><value>Contrast</value></pair>
  <pair><key>BacklightSettings.Caption</key><value>Backlight</value></pair>
  <pair><key>BacklightSettings.Contrast</key><value>Contrast</value></pair>
  <pair><key>BacklightSettings.Contrast.Description</key><value>Contrast of the display</value></pair>
  <pair><key>BacklightTimeoutSetting.Caption</key><value>Backlight timeout</value></pair>
  <pair><key>BacklightTimeoutSetting.Identifier</key><value>Timeout</value></pair>
  <pair><key>BacklightTimeoutSetting.Infinite</key><value>Always on</value></pair>
  <pair><key>BacklightTimeoutSetting.Infinite.Description</key><value>The backlight stays on</value></pair>
  <pair><key>BacklightTimeoutSetting.XMin.Description</key><value>The backlight dims after {0} minutes without use</value></pair>
  <pair><key>Battery.Low</key><value>Battery low</value></pair>
  <pair><key>Battery.PleaseRecharge</key><value>Please recharge the battery</value></pair>
  <pair><key>Battery.TooLowForHVPS</key><value>Battery too low for high voltage</value></pair>
  <pair><key>BurnARM.Caption</key><value>Burn ARM</value></pair>
  <pair><key>Burning.Caption</key><value>Burning</value></pair>
  <pair><key>Burning.Message.Discharging</key><value>Discharging...</value></pair>
  <pair><key>Burning.Message.LowResistance</key><value>Low resistance reached at {0:0.0}{1}</value></pair>
  <pair><key>Burning.Message.MeasurmentAborted</key><value>Burning aborted</value></pair>
  <pair><key>Burning.Message.NoValueChange</key><value>No change of the measured value</value></pair>
  <pair><key>Burning.Navigation.MeasurementFinished.Cancel</key><value>Leave burning</value></pair>
  <pair><key>Burning.Navigation.MeasurementFinished.Retry</key><value>Burn again</value></pair>
  <pair><key>Burning.SelectVoltage.Caption</key><value>Burning voltage</value></pair>
  <pair><key>Burning.SelectVoltage.Description</key><value>Select the burning voltage</value></pair>
  <pair><key>Burning.SelectVoltage.Identifier</key><value>Voltage</value></pair>
  <pair><key>BurningTestScreen.BurnARMTimeRemaining</key><value>remaining for {0}</value></pair>
  <pair><key>BurningTestScreen.TakeFaultTraceDescription</key><value>Capture a fault trace during {0}</value></pair>
  <pair><key>cablelist.delete.button.cancel</key><value>Keep the cable list</value></pair>
  <pair><key>cablelist.delete.button.ok</key><value>Delete the cable list</value></pair>
  <pair><key>cablelist.delete.caption</key><value>Delete cable list</value></pair>
  <pair><key>cablelist.delete.confirm.first</key><value>Delete this cable list?</value></pair>
  <pair><key>cablelist.delete.confirm.second</key><value>The list cannot be restored</value></pair>
  <pair><key>cablelist.delete.lastone.first</key><value>This is the last cable list</value></pair>
  <pair><key>cablelist.delete.lastone.second</key><value>The last cable list cannot be deleted</value></pair>
  <pair><key>cablelist.delete.success</key><value>Cable list deleted</value></pair>
  <pair><key>cablelist.export.caption</key><value>Export cable list</value></pair>
  <pair><key>cablelist.export.error.first</key><value>The cable list could not be exported</value></pair>
  <pair><key>cablelist.export.fileexist.first</key><value>The file exists on the USB stick</value></pair>
  <pair><key>cablelist.export.fileexist.second</key><value>Overwrite it?</value></pair>
  <pair><key>cablelist.export.override.button.cancel</key><value>Keep the file</value></pair>
  <pair><key>cablelist.export.override.button.ok</key><value>Overwrite the file</value></pair>
  <pair><key>cablelist.export.usb.na.button.cancel</key><value>Cancel</value></pair>
  <pair><key>cablelist.export.usb.na.button.ok</key><value>Retry</value></pair>
  <pair><key>cablelist.import.caption</key><value>Import cable list</value></pair>
  <pair><key>cablelist.import.fileexist.first</key><value>The cable list exists on the unit</value></pair>
  <pair><key>cablelist.import.fileexist.second</key><value>Overwrite it?</value></pair>
  <pair><key>cablelist.import.nocablelist.first</key><value>No cable list found</value></pair>
  <pair><key>cablelist.import.nocablelist.second</key><value>Copy a cable list to the USB stick</value></pair>
  <pair><key>cablelist.setup.caption</key><value>Select cable list</value></pair>
  <pair><key>cablelist.setup.changed.success</key><value>Cable list selected</value></pair>
  <pair><key>cablelist.setup.lastone.first</key><value>This is the only cable list</value></pair>
  <pair><key>cablelist.setup.lastone.second</key><value>It stays selected</value></pair>
  <pair><key>cablelist.usb.cantread.first</key><value>The USB stick cannot be read</value></pair>
  <pair><key>cablelist.usb.cantread.second</key><value>Check the USB stick</value></pair>
  <pair><key>cablelist.usb.cantwrite.first</key><value>The USB stick cannot be written</value></pair>
  <pair><key>cablelist.usb.cantwrite.second</key><value>Check the USB stick</value></pair>
  <pair><key>cablelist.usb.copied.first</key><value>Cable list copied</value></pair>
  <pair><key>cablelist.usb.search.progress</key><value>Searching the USB stick...</value></pair>
  <pair><key>CableListOptionScreen.Delete</key><value>Delete</value></pair>
  <pair><key>CableListOptionScreen.Delete.Description</key><value>Delete a cable list</value></pair>
  <pair><key>CableListOptionScreen.Export</key><value>Export</value></pair>
  <pair><key>CableListOptionScreen.Export.Description</key><value>Export a cable list to a USB stick</value></pair>
  <pair><key>CableListOptionScreen.Import</key><value>Import</value></pair>
  <pair><key>CableListOptionScreen.Import.Description</key><value>Import a cable list from a USB stick</value></pair>
  <pair><key>CableListOptionScreen.SelectUsed</key><value>Select</value></pair>
  <pair><key>CableListOptionScreen.SelectUsed.Description</key><value>Select the cable list in use</value></pair>
  <pair><key>CableVelocity.ByCableList.Description</key><value>Take the velocity from the cable list</value></pair>
  <pair><key>CableVelocity.ByField.Description</key><value>Enter the velocity</value></pair>
  <pair><key>ChangePassword.Caption</key><value>Change PIN</value></pair>
  <pair><key>ChangePassword.Description.Failed</key><value>The PINs do not match</value></pair>
  <pair><key>ChangePassword.Description.NewPin1</key><value>Enter the new PIN</value></pair>
  <pair><key>ChangePassword.Description.NewPin2</key><value>Enter the new PIN again</value></pair>
  <pair><key>ChangePassword.Description.Relogin</key><value>Log in with the new PIN</value></pair>
  <pair><key>ChangePassword.Information.Successful</key><value>PIN changed</value></pair>
  <pair><key>ChangePassword.InformationSecond.Failed</key><value>The PIN was not changed</value></pair>
  <pair><key>ChangePassword.InformationSecond.Successful</key><value>The new PIN is active</value></pair>
  <pair><key>charging.adjust.description</key><value>Adjust the voltage</value></pair>
  <pair><key>charging.cancel.description</key><value>Stop and discharge</value></pair>
  <pair><key>charging.start.description</key><value>Start charging</value></pair>
  <pair><key>Configure menu options for {0}</key><value>Configure menu options for {0}</value></pair>
  <pair><key>CopyToUsb.AbortByUser</key><value>Copy aborted by the user</value></pair>
  <pair><key>CopyToUsb.Caption</key><value>Copy to USB</value></pair>
  <pair><key>CopyToUsb.CopyLogfileToUsb</key><value>Copying the log files...</value></pair>
  <pair><key>CopyToUsb.Error</key><value>Copy error</value></pair>
  <pair><key>CopyToUsb.Error.Second</key><value>The files could not be copied</value></pair>
  <pair><key>CopyToUsb.Error.Secound</key><value>The files could not be copied</value></pair>
  <pair><key>CopyToUsb.ExportFinish</key><value>Export finished</value></pair>
  <pair><key>CopyToUsb.InformationLabel.CannotExportLog</key><value>The log cannot be exported</value></pair>
  <pair><key>CopyToUsb.InformationSecondLabel.microSDNotFound</key><value>No memory card found</value></pair>
  <pair><key>CopyToUsb.InsertUsbStick</key><value>Insert a USB stick</value></pair>
  <pair><key>CopyToUsb.LogfileSuccessfulCopied</key><value>Log files copied</value></pair>
  <pair><key>CopyToUsb.NoTracesToCopy</key><value>No traces to copy</value></pair>
  <pair><key>CopyToUsb.NoUsbStick</key><value>No USB stick found</value></pair>
  <pair><key>CopyToUsb.RemoveUsbStick</key><value>Remove the USB stick</value></pair>
  <pair><key>CopyToUsb.UsbNotWritable</key><value>The USB stick is not writable</value></pair>
  <pair><key>CopyToUsb.UsbNotWritable.Second</key><value>Check the write protection</value></pair>
  <pair><key>ErrorMSG.Error</key><value>Error</value></pair>
  <pair><key>ErrorMSG.NoTraceAvailable</key><value>No trace available</value></pair>
  <pair><key>ErrorMSG.Pinpointing.HVON.NoUserAction</key><value>High voltage on without user action</value></pair>
  <pair><key>ErrorMSG.Usb.NoUsbStick.Information</key><value>No USB stick found</value></pair>
  <pair><key>ErrorMSG.Usb.NoUsbStick.InformationSecond</key><value>Insert a USB stick</value></pair>
  <pair><key>ErrorMSG.Warning</key><value>Warning</value></pair>
  <pair><key>ErrorWarningScreen.Login</key><value>Log in</value></pair>
  <pair><key>ErrorWarningScreen.Login.Description</key><value>Enter the PIN to open the settings</value></pair>
  <pair><key>ErrorWarningScreen.MainScreen</key><value>Main menu</value></pair>
  <pair><key>ErrorWarningScreen.MainScreen.Description</key><value>Go on to the main menu despite the error</value></pair>
  <pair><key>ErrorWarningScreen.Settings</key><value>Settings</value></pair>
  <pair><key>ErrorWarningScreen.Settings.Description</key><value>Open the settings of the unit</value></pair>
  <pair><key>ExceptionScreen.Caption</key><value>Error</value></pair>
  <pair><key>ExceptionScreen.Description</key><value>Press the knob to continue</value></pair>
  <pair><key>ExceptionScreen.Information.Exception</key><value>The program met an unexpected error</value></pair>
  <pair><key>ExceptionScreen.Information.HardwareError</key><value>The unit reported a hardware error</value></pair>
  <pair><key>ExceptionScreen.Information.NoConnection</key><value>No connection to the unit</value></pair>
  <pair><key>ExceptionScreen.Information.Unknown</key><value>An unknown error occurred</value></pair>
  <pair><key>ExceptionScreen.InformationSecond.NoConnection</key><value>Check the unit and switch it on again</value></pair>
  <pair><key>ExitScreen.Caption</key><value>Program end</value></pair>
  <pair><key>ExitScreen.Information</key><value>The program has ended</value></pair>
  <pair><key>ExitScreen.InformationSecond</key><value>The unit can be switched off now</value></pair>
  <pair><key>ExportMeasurements2CSV.Caption</key><value>Export measurements</value></pair>
  <pair><key>ExportMeasurements2CSV.ContinueNoExport</key><value>Continue without export</value></pair>
  <pair><key>ExportMeasurements2CSV.Export</key><value>Export as CSV</value></pair>
  <pair><key>ExportMeasurements2CSV.Info</key><value>Export the measurements to a USB stick</value></pair>
  <pair><key>ExportTrace2Usb.Caption</key><value>Export traces</value></pair>
  <pair><key>ExportTrace2Usb.Export.MoreThanOneTrace</key><value>Export {0} traces</value></pair>
  <pair><key>ExportTrace2Usb.Export.OneTrace</key><value>Export {0} trace</value></pair>
  <pair><key>Format.Capacity</key><value>J</value></pair>
  <pair><key>Format.Date</key><value>{0:yyyy-MM-dd}</value></pair>
  <pair><key>Format.kV</key><value>kV</value></pair>
  <pair><key>Format.Length.Feet</key><value>{0:0}{1}</value></pair>
  <pair><key>Format.Length.Feet.Unit</key><value>ft</value></pair>
  <pair><key>Format.Length.Meter</key><value>{0:0.0}{1}</value></pair>
  <pair><key>Format.Length.Meter.Unit</key><value>m</value></pair>
  <pair><key>Format.Length.Time</key><value>{0:0.00}{1}</value></pair>
  <pair><key>Format.Length.Time.Unit</key><value>µs</value></pair>
  <pair><key>Format.mA</key><value>mA</value></pair>
  <pair><key>Format.NA</key><value>n/a</value></pair>
  <pair><key>Format.No</key><value>No</value></pair>
  <pair><key>Format.sec</key><value>s</value></pair>
  <pair><key>Format.Time</key><value>{0:HH:mm:ss}</value></pair>
  <pair><key>Format.Yes</key><value>Yes</value></pair>
  <pair><key>General.AbortBy.Cancel</key><value>Stopped by the user</value></pair>
  <pair><key>General.AbortBy.CapOverpressure</key><value>Stopped: capacitor overpressure</value></pair>
  <pair><key>General.AbortBy.EmergencyButton</key><value>Stopped by the emergency button</value></pair>
  <pair><key>General.AbortBy.External</key><value>Stopped by the external safety interlock</value></pair>
  <pair><key>General.AbortBy.Fohm</key><value>Stopped: earth resistance too high</value></pair>
  <pair><key>General.AbortBy.HVOff</key><value>Stopped: high voltage switched off</value></pair>
  <pair><key>General.AbortBy.Key</key><value>Stopped by the key switch</value></pair>
  <pair><key>General.Back</key><value>Back</value></pair>
  <pair><key>General.Cancel</key><value>Cancel</value></pair>
  <pair><key>General.Continue</key><value>Continue</value></pair>
  <pair><key>General.Disabled</key><value>Disabled</value></pair>
  <pair><key>General.Enabled</key><value>Enabled</value></pair>
  <pair><key>General.Exit</key><value>Exit</value></pair>
  <pair><key>General.ExpertAuto</key><value>Expert (automatic)</value></pair>
  <pair><key>General.HVON.NoUserAction</key><value>High voltage is on without user action</value></pair>
  <pair><key>General.LeaveTest</key><value>Leave test</value></pair>
  <pair><key>General.NextStep</key><value>Next step</value></pair>
  <pair><key>General.PressKnobToContinue</key><value>Press the knob to continue</value></pair>
  <pair><key>General.Processing</key><value>Processing...</value></pair>
  <pair><key>General.QuickStep</key><value>Quick step</value></pair>
  <pair><key>General.Range</key><value>Range</value></pair>
  <pair><key>General.ReleaseHV</key><value>Release high voltage</value></pair>
  <pair><key>General.ReleaseHV.ByButton</key><value>Release high voltage by button</value></pair>
  <pair><key>General.Retry</key><value>Retry</value></pair>
  <pair><key>General.Return</key><value>Return</value></pair>
  <pair><key>General.Return.Description</key><value>Back to the previous menu</value></pair>
  <pair><key>General.Sc.Timeout</key><value>Safety circuit timeout</value></pair>
  <pair><key>General.SetToDirect</key><value>Set to direct</value></pair>
  <pair><key>General.Step-by-Step</key><value>Step by step</value></pair>
  <pair><key>General.TestStopped</key><value>Test stopped</value></pair>
  <pair><key>General.Timeout</key><value>Timeout</value></pair>
  <pair><key>General.WaitingForTrigger</key><value>Waiting for trigger...</value></pair>
  <pair><key>Hipot.Caption</key><value>Hipot test</value></pair>
  <pair><key>Hipot.Message.BreakdownAt</key><value>Breakdown at {0:0.0}{1}</value></pair>
  <pair><key>Hipot.Message.CableNotChargeable</key><value>The cable cannot be charged</value></pair>
  <pair><key>Hipot.Message.Discharging</key><value>Discharging...</value></pair>
  <pair><key>Hipot.Message.MeasurmentAborted</key><value>Measurement aborted</value></pair>
  <pair><key>Hipot.Message.NoBreakdown</key><value>No breakdown</value></pair>
  <pair><key>Hipot.Message.NoValueChange</key><value>No change of the measured value</value></pair>
  <pair><key>Hipot.Message.TestPassed</key><value>Test passed</value></pair>
  <pair><key>Hipot.Navigation.Measurement.Start</key><value>Start the hipot test</value></pair>
  <pair><key>Hipot.Navigation.MeasurementFinished.Cancel</key><value>Leave the hipot test</value></pair>
  <pair><key>Hipot.Navigation.MeasurementFinished.Next</key><value>Continue</value></pair>
  <pair><key>Hipot.Navigation.MeasurementFinished.Retry</key><value>Repeat the hipot test</value></pair>
  <pair><key>Hipot.SelectTestime.Min</key><value>{0} min</value></pair>
  <pair><key>Hipot.SelectTestime.Off.Description</key><value>No test time: the charge is held, then the test ends</value></pair>
  <pair><key>Hipot.SelectTesttime.Caption</key><value>Test time</value></pair>
  <pair><key>Hipot.SelectTestTime.Default.Description</key><value>Hold charge ({0} s)</value></pair>
  <pair><key>Hipot.SelectTesttime.Description</key><value>Select the test time</value></pair>
  <pair><key>Hipot.SelectTesttime.Identifier</key><value>Test time</value></pair>
  <pair><key>Hipot.SelectTesttime.Min.Description</key><value>Test time: {0} minutes</value></pair>
  <pair><key>Hipot.SelectVoltage.Caption</key><value>Hipot voltage</value></pair>
  <pair><key>Hipot.SelectVoltage.Description</key><value>Select the test voltage</value></pair>
  <pair><key>Hipot.SelectVoltage.Identifier</key><value>Voltage</value></pair>
  <pair><key>HV Calibration</key><value>HV calibration</value></pair>
  <pair><key>HVPS.Failure.NextSteps.InfoLabelSecond</key><value>Switch the unit off and on again</value></pair>
  <pair><key>HVPS.Failure.Warning.InfoLabel</key><value>High voltage supply failure</value></pair>
  <pair><key>HVPS.Overtemp.NextSteps.InfoSecondLabel</key><value>Let the unit cool down</value></pair>
  <pair><key>HVPS.Overtemp.Warning.InfoLabel</key><value>High voltage supply overheated</value></pair>
  <pair><key>ICE.adjustbyautomatic</key><value>Adjust automatically</value></pair>
  <pair><key>ICE.Caption</key><value>ICE</value></pair>
  <pair><key>ICE.Function.Cursor.Caption.Fine</key><value>Distance (fine) {0}</value></pair>
  <pair><key>ICE.Function.Cursor.Caption.Large</key><value>Distance {0}</value></pair>
  <pair><key>ICE.Function.MoveTrace</key><value>Trace offset {0}</value></pair>
  <pair><key>ICE.Function.MoveTrace.Description</key><value>Move the trace along the time axis</value></pair>
  <pair><key>ICE.Function.MoveTrace.Fine</key><value>Trace offset (fine) {0}</value></pair>
  <pair><key>ICE.SelectVoltage.Caption</key><value>ICE voltage</value></pair>
  <pair><key>ICE.SelectVoltage.Description</key><value>Select the surge voltage</value></pair>
  <pair><key>ICE.SelectVoltage.Identifier</key><value>Voltage</value></pair>
  <pair><key>JogdialReverse.Caption</key><value>Knob direction</value></pair>
  <pair><key>JogdialReverse.Default</key><value>Default</value></pair>
  <pair><key>JogdialReverse.Identifier</key><value>Direction</value></pair>
  <pair><key>JogdialReverse.Reverse</key><value>Reversed</value></pair>
  <pair><key>Language.Caption</key><value>Language</value></pair>
  <pair><key>Locate.AdjustManually</key><value>Adjust manually</value></pair>
  <pair><key>Locate.CableEndAdjustedTo</key><value>Cable end adjusted to {0}</value></pair>
  <pair><key>Locate.CableEndMostLikely</key><value>Cable end most likely at {0}</value></pair>
  <pair><key>Locate.CableEndNotClearlyVisible</key><value>Cable end not clearly visible</value></pair>
  <pair><key>Locate.Calibration.SearchCableEnd</key><value>Searching the cable end...</value></pair>
  <pair><key>Locate.Calibration.SearchGain</key><value>Searching the gain...</value></pair>
  <pair><key>Locate.Charging.Locate.Caption</key><value>Locate: charging</value></pair>
  <pair><key>Locate.Charging.Sectionalizing.Caption</key><value>Sectionalizing: charging</value></pair>
  <pair><key>Locate.Confirm</key><value>Confirm</value></pair>
  <pair><key>Locate.ExtendedOption.ChooseFaultTrace.Description</key><value>Choose the fault trace to show</value></pair>
  <pair><key>Locate.Function.AutoModeDefaultTrace.Caption</key><value>Best fault trace</value></pair>
  <pair><key>Locate.Function.Cursor.Caption.Single.Fine</key><value>Cursor (fine) {0}</value></pair>
  <pair><key>Locate.Function.Cursor.Caption.Single.Large</key><value>Cursor {0}</value></pair>
  <pair><key>Locate.Function.Cursor.Caption.WithMarker.Fine</key><value>Cursor (fine) {0}, distance {1}</value></pair>
  <pair><key>Locate.Function.Cursor.Caption.WithMarker.Large</key><value>Cursor {0}, distance {1}</value></pair>
  <pair><key>Locate.Function.Delaytime.Caption</key><value>Delay time {0}</value></pair>
  <pair><key>Locate.Function.EndMarker.Caption.Coarse</key><value>Cable end {0}</value></pair>
  <pair><key>Locate.Function.EndMarker.Caption.Fine</key><value>Cable end (fine) {0}</value></pair>
  <pair><key>Locate.Function.FaultTraceSelection.Caption</key><value>Fault trace {0} of {1}</value></pair>
  <pair><key>Locate.Function.Gain.Caption</key><value>Gain {0}</value></pair>
  <pair><key>Locate.Function.HoldTrace.Caption.Successfuly</key><value>Trace held</value></pair>
  <pair><key>Locate.Function.LivecapteringDisabled.Caption</key><value>Live capture off</value></pair>
  <pair><key>Locate.Function.LivecapteringEnabled.Caption</key><value>Live capture on</value></pair>
  <pair><key>Locate.Function.Pulsewidth.Caption</key><value>Pulse width {0}</value></pair>
  <pair><key>Locate.Function.RateFactor.Caption</key><value>Cable velocity {0}</value></pair>
  <pair><key>Locate.Function.Startmarker.Caption.Coarse</key><value>Start marker {0}</value></pair>
  <pair><key>Locate.Function.Startmarker.Caption.Fine</key><value>Start marker (fine) {0}</value></pair>
  <pair><key>Locate.Function.StoreTrace.Faild</key><value>The trace could not be stored</value></pair>
  <pair><key>Locate.Function.StoreTrace.First</key><value>Trace stored</value></pair>
  <pair><key>Locate.Function.StoreTrace.Second</key><value>File {0}</value></pair>
  <pair><key>Locate.Function.TraceView.Caption.AlphaNumeric</key><value>Trace values</value></pair>
  <pair><key>Locate.Function.TransformerSensibility.Caption</key><value>Transformer sensitivity {0}</value></pair>
  <pair><key>Locate.Function.ZeroPointReset.Caption</key><value>Start marker reset to {0}</value></pair>
  <pair><key>Locate.Function.Zoom.Caption</key><value>Zoom</value></pair>
  <pair><key>Locate.HipotLocate.GoodCable</key><value>The cable is good</value></pair>
  <pair><key>Locate.HipotLocate.Short</key><value>Short circuit at {0}</value></pair>
  <pair><key>Locate.Ignore</key><value>Ignore</value></pair>
  <pair><key>Locate.Locate.Caption</key><value>Locate</value></pair>
  <pair><key>Locate.Message.BreakdownWhileCharging</key><value>Breakdown while charging</value></pair>
  <pair><key>Locate.Message.ChargingAborted</key><value>Charging aborted</value></pair>
  <pair><key>Locate.Message.Discharging</key><value>Discharging...</value></pair>
  <pair><key>Locate.Message.FaultPosition.AdjustManually</key><value>Set the fault position manually</value></pair>
  <pair><key>Locate.Message.FaultPosition.NoBreakdown</key><value>No breakdown</value></pair>
  <pair><key>Locate.Message.FaultPosition.NoBreakdown.Descripti</key><value>Raise the voltage and try again</value></pair>
  <pair><key>Locate.Message.FaultPosition.NoMatch</key><value>No fault found</value></pair>
  <pair><key>Locate.Message.FaultPosition.NoMatch.Description</key><value>The fault trace matches the reference trace</value></pair>
  <pair><key>Locate.Message.FaultPosition.PFF</key><value>Possible fault position</value></pair>
  <pair><key>Locate.Message.FaultPosition.PFF.Description</key><value>Check the fault position with the cursor</value></pair>
  <pair><key>Locate.Message.FaultPosition.Unknown</key><value>Fault position unknown</value></pair>
  <pair><key>Locate.Message.FaultPosition.Unknown.Description</key><value>Set the cursor to the fault position</value></pair>
  <pair><key>Locate.Message.MeasurementStopped</key><value>Measurement stopped</value></pair>
  <pair><key>Locate.Message.NoTrigger</key><value>No trigger</value></pair>
  <pair><key>Locate.Message.NoValueChange</key><value>No change of the measured value</value></pair>
  <pair><key>Locate.Message.SearchTransformers</key><value>Searching transformers...</value></pair>
  <pair><key>Locate.Message.Shooting</key><value>Surging...</value></pair>
  <pair><key>Locate.Navigation.Measurement.FindTransformers</key><value>Find transformers</value></pair>
  <pair><key>Locate.Navigation.Measurement.Leave</key><value>Leave the measurement</value></pair>
  <pair><key>Locate.Navigation.Measurement.Next</key><value>Next</value></pair>
  <pair><key>Locate.Navigation.Measurement.RedoFaultTrace</key><value>Capture the fault trace again</value></pair>
  <pair><key>Locate.Navigation.Measurement.StartFaultTrace</key><value>Capture the fault trace</value></pair>
  <pair><key>Locate.Navigation.ReopendTrace.Cancel</key><value>Close the trace</value></pair>
  <pair><key>Locate.OpenCableEnd.Description</key><value>Open cable end</value></pair>
  <pair><key>Locate.OpenCableEnd.Second.Description</key><value>The cable end is open</value></pair>
  <pair><key>Locate.Sectionalizing.Caption</key><value>Sectionalizing</value></pair>
  <pair><key>Locate.SelectVoltage.Description</key><value>Select the surge voltage</value></pair>
  <pair><key>Locate.SelectVoltage.Identifier</key><value>Voltage</value></pair>
  <pair><key>Locate.SelectVoltage.Locate.Caption</key><value>Locate voltage</value></pair>
  <pair><key>Locate.SelectVoltage.Sectionalizing.Caption</key><value>Sectionalizing voltage</value></pair>
  <pair><key>Locate.ShortCableEnd.Description</key><value>Short-circuited cable end</value></pair>
  <pair><key>Locate.ShortCableEnd.Second.Description</key><value>The cable end is short-circuited</value></pair>
  <pair><key>Locate.TracePlotter.CaptionFlag.CableEnd.Open</key><value>Open end {0}</value></pair>
  <pair><key>Locate.TracePlotter.CaptionFlag.CableEnd.Short</key><value>Short end {0}</value></pair>
  <pair><key>Locate.TracePlotter.CaptionFlag.CableEnd.Unknown</key><value>End {0}</value></pair>
  <pair><key>Locate.TracePlotter.CaptionFlag.FaultAt</key><value>Fault {0}</value></pair>
  <pair><key>Locate.TracePlotter.CaptionFlag.Transformer</key><value>T{0}</value></pair>
  <pair><key>Locate.UnknownCableEnd.Description</key><value>Unknown cable end</value></pair>
  <pair><key>Locate.UnknownCableEnd.Second.Description</key><value>The type of the cable end is not known</value></pair>
  <pair><key>LocateFunction.Cableend</key><value>Cable end</value></pair>
  <pair><key>LocateFunction.Cableend.Description</key><value>Move the cable end marker</value></pair>
  <pair><key>LocateFunction.Cursor</key><value>Cursor</value></pair>
  <pair><key>LocateFunction.Cursor.Description</key><value>Move the cursor</value></pair>
  <pair><key>LocateFunction.DelayTime</key><value>Delay time</value></pair>
  <pair><key>LocateFunction.DelayTime.Description</key><value>Delay between surge and capture</value></pair>
  <pair><key>LocateFunction.DisableLiveCaptering</key><value>Live capture off</value></pair>
  <pair><key>LocateFunction.DisableLiveCaptering.Description</key><value>Stop capturing traces continuously</value></pair>
  <pair><key>LocateFunction.EnableLiveCaptering</key><value>Live capture on</value></pair>
  <pair><key>LocateFunction.EnableLiveCaptering.Description</key><value>Capture traces continuously</value></pair>
  <pair><key>LocateFunction.FindTransformers</key><value>Find transformers</value></pair>
  <pair><key>LocateFunction.FindTransformers.Description</key><value>Mark the transformers in the trace</value></pair>
  <pair><key>LocateFunction.Gain</key><value>Gain</value></pair>
  <pair><key>LocateFunction.Gain.Description</key><value>Change the gain</value></pair>
  <pair><key>LocateFunction.HoldTrace</key><value>Hold trace</value></pair>
  <pair><key>LocateFunction.HoldTrace.Description</key><value>Keep the current trace as reference</value></pair>
  <pair><key>LocateFunction.Marker</key><value>Marker</value></pair>
  <pair><key>LocateFunction.Marker.Description</key><value>Move the marker</value></pair>
  <pair><key>LocateFunction.MoveTraceY</key><value>Move trace</value></pair>
  <pair><key>LocateFunction.MoveTraceY.Description</key><value>Move the trace up or down</value></pair>
  <pair><key>LocateFunction.PulseWidth</key><value>Pulse width</value></pair>
  <pair><key>LocateFunction.PulseWidth.Description</key><value>Change the TDR pulse width</value></pair>
  <pair><key>LocateFunction.RateFactor.NVP</key><value>NVP</value></pair>
  <pair><key>LocateFunction.RateFactor.NVP.Description</key><value>Change the nominal velocity of propagation</value></pair>
  <pair><key>LocateFunction.RateFactor.V2</key><value>V/2</value></pair>
  <pair><key>LocateFunction.RateFactor.V2.Description</key><value>Change the cable velocity V/2</value></pair>
  <pair><key>LocateFunction.StoreTrace</key><value>Store trace</value></pair>
  <pair><key>LocateFunction.StoreTrace.Description</key><value>Store the trace in the trace memory</value></pair>
  <pair><key>LocateFunction.StoreTrace.Process</key><value>Storing the trace...</value></pair>
  <pair><key>LocateFunction.TraceMemory</key><value>Trace memory</value></pair>
  <pair><key>LocateFunction.TraceMemory.Description</key><value>Open a stored trace</value></pair>
  <pair><key>LocateFunction.TransformerSensibility</key><value>Transformer sensitivity</value></pair>
  <pair><key>LocateFunction.TransformerSensibility.Description</key><value>Change the sensitivity of the transformer search</value></pair>
  <pair><key>LocateFunction.ZeroPoint</key><value>Start marker</value></pair>
  <pair><key>LocateFunction.ZeroPoint.Description</key><value>Move the start marker</value></pair>
  <pair><key>LocateFunction.Zoom</key><value>Zoom</value></pair>
  <pair><key>LocateFunction.Zoom.Description</key><value>Zoom the trace</value></pair>
  <pair><key>LocateOption.CableEndOptions</key><value>Cable end options</value></pair>
  <pair><key>LocateOption.CableFaultOptions</key><value>Fault options</value></pair>
  <pair><key>LocateOption.CalibrateAdcGain</key><value>ADC gain</value></pair>
  <pair><key>LocateOption.CalibrateAdcOffset</key><value>ADC offset</value></pair>
  <pair><key>LocateOption.ChangeRateFactor</key><value>Cable velocity</value></pair>
  <pair><key>LocateOption.ChangeTransformerSensitivity</key><value>Transformer sensitivity</value></pair>
  <pair><key>LocateOption.Delaytime</key><value>Delay time</value></pair>
  <pair><key>LocateOption.Description.CableEndOptions</key><value>Options of the cable end</value></pair>
  <pair><key>LocateOption.Description.CableFaultOptions</key><value>Options of the fault position</value></pair>
  <pair><key>LocateOption.Description.CalibrateAdcGain</key><value>Calibrate the ADC gain</value></pair>
  <pair><key>LocateOption.Description.CalibrateAdcOffset</key><value>Calibrate the ADC offset</value></pair>
  <pair><key>LocateOption.Description.ChangeRateFactor</key><value>Change the cable velocity</value></pair>
  <pair><key>LocateOption.Description.ChangeTransformerSensitivity</key><value>Change the sensitivity of the transformer search</value></pair>
  <pair><key>LocateOption.Description.Delaytime</key><value>Delay between surge and capture</value></pair>
  <pair><key>LocateOption.Description.DisableLivecapturing</key><value>Stop capturing traces continuously</value></pair>
  <pair><key>LocateOption.Description.DisableUseChangedValuesForTransformersearch</key><value>Search transformers with the default values</value></pair>
  <pair><key>LocateOption.Description.EnableGraphicTraceview</key><value>Show the trace as a graph</value></pair>
  <pair><key>LocateOption.Description.EnableLivecapturing</key><value>Capture traces continuously</value></pair>
  <pair><key>LocateOption.Description.EnableTextTraceview</key><value>Show the trace values as text</value></pair>
  <pair><key>LocateOption.Description.EnableUseChangedValuesForTransformersearch</key><value>Search transformers with the changed values</value></pair>
  <pair><key>LocateOption.Description.FaultTraceSelection</key><value>Choose the fault trace to show</value></pair>
  <pair><key>LocateOption.Description.FindOptgainAtpoint</key><value>Find the best gain at the cursor</value></pair>
  <pair><key>LocateOption.Description.FindTransformers</key><value>Mark the transformers in the trace</value></pair>
  <pair><key>LocateOption.Description.Gain</key><value>Change the gain</value></pair>
  <pair><key>LocateOption.Description.HoldTrace</key><value>Keep the current trace as reference</value></pair>
  <pair><key>LocateOption.Description.LoadTraceFromMemory</key><value>Load a trace from the trace memory</value></pair>
  <pair><key>LocateOption.Description.MarkerEndExtendedFunction</key><value>Move the end marker</value></pair>
  <pair><key>LocateOption.Description.MarkerEndSimpleFunction</key><value>Move the end marker</value></pair>
  <pair><key>LocateOption.Description.MoveCableEnd</key><value>Move the cable end marker</value></pair>
  <pair><key>LocateOption.Description.MoveTrace</key><value>Move the trace along the time axis</value></pair>
  <pair><key>LocateOption.Description.MoveTraceY</key><value>Move the trace up or down</value></pair>
  <pair><key>LocateOption.Description.MoveZeroPoint</key><value>Move the start marker</value></pair>
  <pair><key>LocateOption.Description.OpenTraceMemory</key><value>Open a stored trace</value></pair>
  <pair><key>LocateOption.Description.PositionCursorOne</key><value>Move the first cursor</value></pair>
  <pair><key>LocateOption.Description.PositionCursorTwo</key><value>Move the second cursor</value></pair>
  <pair><key>LocateOption.Description.Pulsewidth</key><value>Change the TDR pulse width</value></pair>
  <pair><key>LocateOption.Description.ResetZeroPoint</key><value>Set the start marker back to zero</value></pair>
  <pair><key>LocateOption.Description.ShowRampFunction</key><value>Show the ramp function</value></pair>
  <pair><key>LocateOption.Description.StoreCurrentTrace</key><value>Store the trace in the trace memory</value></pair>
  <pair><key>LocateOption.Description.StoreFulltraceToUsb</key><value>Store the full trace on a USB stick</value></pair>
  <pair><key>LocateOption.Description.StoreFulltraceToUsbCompleteGainPulsewidth</key><value>Store the traces of every gain and pulse width on a USB stick</value></pair>
  <pair><key>LocateOption.Description.TdrFilterSelect</key><value>Select the TDR filter</value></pair>
  <pair><key>LocateOption.Description.Zoom</key><value>Zoom the trace</value></pair>
  <pair><key>LocateOption.DisableLivecapturing</key><value>Live capture off</value></pair>
  <pair><key>LocateOption.DisableUseChangedValuesForTransformersearch</key><value>Use default values</value></pair>
  <pair><key>LocateOption.EnableGraphicTraceview</key><value>Graphic view</value></pair>
  <pair><key>LocateOption.EnableLivecapturing</key><value>Live capture on</value></pair>
  <pair><key>LocateOption.EnableTextTraceview</key><value>Text view</value></pair>
  <pair><key>LocateOption.EnableUseChangedValuesForTransformersearch</key><value>Use changed values</value></pair>
  <pair><key>LocateOption.FaultTraceSelection</key><value>Fault trace</value></pair>
  <pair><key>LocateOption.FindOptgainAtpoint</key><value>Optimal gain</value></pair>
  <pair><key>LocateOption.FindTransformers</key><value>Find transformers</value></pair>
  <pair><key>LocateOption.Gain</key><value>Gain</value></pair>
  <pair><key>LocateOption.HoldTrace</key><value>Hold trace</value></pair>
  <pair><key>LocateOption.LoadTraceFromMemory</key><value>Load trace</value></pair>
  <pair><key>LocateOption.MarkerEndExtendedFunction</key><value>End marker</value></pair>
  <pair><key>LocateOption.MarkerEndSimpleFunction</key><value>Marker</value></pair>
  <pair><key>LocateOption.MoveCableEnd</key><value>Cable end</value></pair>
  <pair><key>LocateOption.MoveTrace</key><value>Move trace</value></pair>
  <pair><key>LocateOption.MoveTraceY</key><value>Move trace</value></pair>
  <pair><key>LocateOption.MoveZeroPoint</key><value>Start marker</value></pair>
  <pair><key>LocateOption.OpenTraceMemory</key><value>Trace memory</value></pair>
  <pair><key>LocateOption.PositionCursorOne</key><value>Cursor 1</value></pair>
  <pair><key>LocateOption.PositionCursorTwo</key><value>Cursor 2</value></pair>
  <pair><key>LocateOption.Pulsewidth</key><value>Pulse width</value></pair>
  <pair><key>LocateOption.ResetZeroPoint</key><value>Reset start marker</value></pair>
  <pair><key>LocateOption.ShowRampFunction</key><value>Ramp</value></pair>
  <pair><key>LocateOption.StoreCurrentTrace</key><value>Store trace</value></pair>
  <pair><key>LocateOption.StoreFulltraceToUsb</key><value>Full trace to USB</value></pair>
  <pair><key>LocateOption.StoreFulltraceToUsbCompleteGainPulsewidth</key><value>All traces to USB</value></pair>
  <pair><key>LocateOption.TdrFilterSelect</key><value>Filter</value></pair>
  <pair><key>LocateOption.Zoom</key><value>Zoom</value></pair>
  <pair><key>LocateOptionSetup.Configure</key><value>Configure</value></pair>
  <pair><key>LocateOptionSetup.Configure.Description</key><value>Choose the menu options of the locate screens</value></pair>
  <pair><key>LocateOptionSetup.Expert.MenuLockedOut.Description</key><value>This menu is locked in expert mode</value></pair>
  <pair><key>LocateOptionSetup.Export</key><value>Export</value></pair>
  <pair><key>LocateOptionSetup.Export.Description</key><value>Export the option settings to a USB stick</value></pair>
  <pair><key>LocateOptionSetup.Import</key><value>Import</value></pair>
  <pair><key>LocateOptionSetup.Import.Description</key><value>Import the option settings from a USB stick</value></pair>
  <pair><key>LocateOptionSetup.Mode.Description</key><value>Configure the menu options for {0}</value></pair>
  <pair><key>LogfileSettings.CopyToUSB</key><value>Copy log to USB</value></pair>
  <pair><key>LogfileSettings.CopyToUSB.Description</key><value>Copy the log files to a USB stick</value></pair>
  <pair><key>LogfileSettings.Loglevel</key><value>Log level</value></pair>
  <pair><key>LogfileSettings.Loglevel.Description</key><value>Detail of the log file</value></pair>
  <pair><key>LoglevelSettings.Caption</key><value>Log level</value></pair>
  <pair><key>LoglevelSettings.Identifier</key><value>Level</value></pair>
  <pair><key>LoglevelSettings.Level.Debug</key><value>Debug</value></pair>
  <pair><key>LoglevelSettings.Level.Error</key><value>Error</value></pair>
  <pair><key>LogoSettings.Caption</key><value>Logo</value></pair>
  <pair><key>LogoSettings.Identifier</key><value>Logo</value></pair>
  <pair><key>LogoSettings.No.Description</key><value>Do not show the customer logo</value></pair>
  <pair><key>LogoSettings.Yes.Description</key><value>Show the customer logo</value></pair>
  <pair><key>MainScreen.Caption</key><value>Main menu</value></pair>
  <pair><key>MainScreen.Navigation.Group.Burning</key><value>Burning</value></pair>
  <pair><key>MainScreen.Navigation.Group.Burning.Description</key><value>Burn down the fault resistance</value></pair>
  <pair><key>MainScreen.Navigation.Group.EasyGo</key><value>Easy go</value></pair>
  <pair><key>MainScreen.Navigation.Group.Expert</key><value>Expert</value></pair>
  <pair><key>MainScreen.Navigation.Group.Pinpointing</key><value>Pinpointing</value></pair>
  <pair><key>MainScreen.Navigation.Group.Pinpointing.Description</key><value>Pinpoint the fault along the cable route</value></pair>
  <pair><key>MainScreen.Navigation.Group.Prelocation</key><value>Prelocation</value></pair>
  <pair><key>MainScreen.Navigation.Group.Prelocation.Description</key><value>Prelocate the fault: distance from the cable start</value></pair>
  <pair><key>MainScreen.Navigation.Group.Root</key><value>Main menu</value></pair>
  <pair><key>MainScreen.Navigation.Group.StepByStep</key><value>Step by step</value></pair>
  <pair><key>MainScreen.Navigation.Group.TDR</key><value>TDR</value></pair>
  <pair><key>MainScreen.Navigation.Group.TDR.Description</key><value>Time domain reflectometry of the cable</value></pair>
  <pair><key>MainScreen.Navigation.Group.Test</key><value>Test</value></pair>
  <pair><key>MainScreen.Navigation.Group.Test.Description</key><value>Cable tests: hipot and sheath test</value></pair>
  <pair><key>MainScreen.Navigation.Measurement.Automatic</key><value>Automatic</value></pair>
  <pair><key>MainScreen.Navigation.Measurement.Automatic.Description</key><value>Guided automatic measurement</value></pair>
  <pair><key>MainScreen.Navigation.Measurement.BurnARM</key><value>Burn ARM</value></pair>
  <pair><key>MainScreen.Navigation.Measurement.BurnARM.Description</key><value>Burn with arc reflection</value></pair>
  <pair><key>MainScreen.Navigation.Measurement.Burning</key><value>Burning</value></pair>
  <pair><key>MainScreen.Navigation.Measurement.Burning.Description</key><value>Burn the fault to a lower resistance</value></pair>
  <pair><key>MainScreen.Navigation.Measurement.Decay</key><value>Decay</value></pair>
  <pair><key>MainScreen.Navigation.Measurement.Decay.Description</key><value>Prelocate the fault by the decay method</value></pair>
  <pair><key>MainScreen.Navigation.Measurement.Hipot</key><value>Hipot</value></pair>
  <pair><key>MainScreen.Navigation.Measurement.Hipot.Description</key><value>Test the cable insulation with high DC voltage</value></pair>
  <pair><key>MainScreen.Navigation.Measurement.ICE</key><value>ICE</value></pair>
  <pair><key>MainScreen.Navigation.Measurement.ICE.Description</key><value>Prelocate the fault by impulse current</value></pair>
  <pair><key>MainScreen.Navigation.Measurement.Locate</key><value>Locate</value></pair>
  <pair><key>MainScreen.Navigation.Measurement.Locate.Description</key><value>Prelocate a high resistance fault with surge pulses</value></pair>
  <pair><key>MainScreen.Navigation.Measurement.Sectionalizing</key><value>Sectionalizing</value></pair>
  <pair><key>MainScreen.Navigation.Measurement.Sectionalizing.Description</key><value>Find the faulted cable section</value></pair>
  <pair><key>MainScreen.Navigation.Measurement.Sheathfault</key><value>Sheath fault</value></pair>
  <pair><key>MainScreen.Navigation.Measurement.Sheathfault.Description</key><value>Pinpoint a fault in the cable sheath</value></pair>
  <pair><key>MainScreen.Navigation.Measurement.Sheathtest</key><value>Sheath test</value></pair>
  <pair><key>MainScreen.Navigation.Measurement.Sheathtest.Description</key><value>Test the cable sheath insulation</value></pair>
  <pair><key>MainScreen.Navigation.Measurement.TDR</key><value>TDR</value></pair>
  <pair><key>MainScreen.Navigation.Measurement.TDR.Description</key><value>Show the TDR trace of the cable</value></pair>
  <pair><key>MainScreen.Navigation.Measurement.Thumping</key><value>Thumping</value></pair>
  <pair><key>MainScreen.Navigation.Measurement.Thumping.Description</key><value>Surge the cable to pinpoint the fault</value></pair>
  <pair><key>MainScreen.Settings</key><value>Settings</value></pair>
  <pair><key>MainScreen.Settings.Description</key><value>Settings of the unit</value></pair>
  <pair><key>MeasurementSettings.DefaultManualRange.Description</key><value>Default range in manual TDR mode</value></pair>
  <pair><key>MeasurementSettings.MeasurementSettingsTDRRange</key><value>TDR range</value></pair>
  <pair><key>MeasurementSettings.Range.Auto.Description</key><value>The range is set automatically</value></pair>
  <pair><key>MeasurementSettings.Range.Description</key><value>Select the display range</value></pair>
  <pair><key>MeasurementSettingsDelayTime.Caption</key><value>Delay time</value></pair>
  <pair><key>MeasurementSettingsDelayTime.Description</key><value>Delay time: {0}</value></pair>
  <pair><key>MeasurementSettingsDelayTime.Identifier</key><value>Delay time</value></pair>
  <pair><key>MeasurementSettingsNVP.Caption</key><value>NVP</value></pair>
  <pair><key>MeasurementSettingsNVP.Description</key><value>Nominal velocity of propagation: {0}</value></pair>
  <pair><key>MeasurementSettingsNVP.Identifier</key><value>NVP</value></pair>
  <pair><key>MeasurementSettingsScreen.FaultDelay</key><value>Fault delay</value></pair>
  <pair><key>MeasurementSettingsScreen.MeasurementSettingsDelaytime</key><value>Delay time</value></pair>
  <pair><key>MeasurementSettingsScreen.MeasurementSettingsDelaytime.Description</key><value>Delay between surge and capture</value></pair>
  <pair><key>MeasurementSettingsScreen.MeasurementSettingsNVP</key><value>NVP</value></pair>
  <pair><key>MeasurementSettingsScreen.MeasurementSettingsNVP.Description</key><value>Default nominal velocity of propagation</value></pair>
  <pair><key>MeasurementSettingsScreen.MeasurementSettingsSetupStartMarker</key><value>Start marker</value></pair>
  <pair><key>MeasurementSettingsScreen.MeasurementSettingsSetupStartMarker.Descript</key><value>Set the start marker to the end of the test lead</value></pair>
  <pair><key>MeasurementSettingsScreen.MeasurementSettingsUnit</key><value>Units</value></pair>
  <pair><key>MeasurementSettingsScreen.MeasurementSettingsUnit.Description</key><value>Length unit and velocity unit</value></pair>
  <pair><key>MeasurementSettingsScreen.MeasurementSettingsV2</key><value>V/2</value></pair>
  <pair><key>MeasurementSettingsScreen.MeasurementSettingsV2.Description</key><value>Default cable velocity V/2</value></pair>
  <pair><key>MeasurementSettingsScreen.ReleaseHV</key><value>Release high voltage</value></pair>
  <pair><key>MeasurementSettingsScreen.ReleaseHV.Description</key><value>How the high voltage is released</value></pair>
  <pair><key>MeasurementSettingsScreen.TDRMode</key><value>TDR mode</value></pair>
  <pair><key>MeasurementSettingsScreen.TDRMode.Description</key><value>Automatic or manual TDR operation</value></pair>
  <pair><key>MeasurementSettingsScreen.VoltageHV</key><value>Measurement voltage</value></pair>
  <pair><key>MeasurementSettingsScreen.VoltageHV.Description</key><value>Set the measurement voltage automatically or by hand</value></pair>
  <pair><key>MeasurementSettingsV2.Caption</key><value>V/2</value></pair>
  <pair><key>MeasurementSettingsV2.Description</key><value>Cable velocity V/2: {0}</value></pair>
  <pair><key>MeasurementSettingsV2.Identifier</key><value>V/2</value></pair>
  <pair><key>MeasurementStart.Automatic.Description</key><value>The measurement starts when the voltage is reached</value></pair>
  <pair><key>MeasurementStart.Caption</key><value>Measurement start</value></pair>
  <pair><key>MeasurementStart.Identifier</key><value>Start</value></pair>
  <pair><key>MeasurementStart.Manual.Description</key><value>The measurement starts on a key press</value></pair>
  <pair><key>MeasurementVoltage.Automatic.Description</key><value>The unit selects the measurement voltage</value></pair>
  <pair><key>MeasurementVoltage.Caption</key><value>Measurement voltage</value></pair>
  <pair><key>MeasurementVoltage.Identifier</key><value>Voltage</value></pair>
  <pair><key>MeasurementVoltage.Manual.Description</key><value>Select the measurement voltage by hand</value></pair>
  <pair><key>MeasuringUnitSettings.Length.Caption</key><value>Length unit</value></pair>
  <pair><key>MeasuringUnitSettings.Length.Feet</key><value>Feet</value></pair>
  <pair><key>MeasuringUnitSettings.Length.Feet.Description</key><value>Distances in feet</value></pair>
  <pair><key>MeasuringUnitSettings.Length.Length</key><value>Length</value></pair>
  <pair><key>MeasuringUnitSettings.Length.Meter</key><value>Meter</value></pair>
  <pair><key>MeasuringUnitSettings.Length.Meter.Description</key><value>Distances in meters</value></pair>
  <pair><key>MeasuringUnitSettings.Length.Time</key><value>Time</value></pair>
  <pair><key>MeasuringUnitSettings.Length.Time.Description</key><value>Distances as travel time in microseconds</value></pair>
  <pair><key>MeasuringUnitSettings.Rate.Caption</key><value>Velocity unit</value></pair>
  <pair><key>MeasuringUnitSettings.Rate.Label</key><value>Velocity</value></pair>
  <pair><key>MeasuringUnitSettings.Rate.NVP</key><value>NVP</value></pair>
  <pair><key>MeasuringUnitSettings.Rate.NVP.Description</key><value>Velocity as a fraction of the speed of light</value></pair>
  <pair><key>MeasuringUnitSettings.Rate.V2</key><value>V/2</value></pair>
  <pair><key>MeasuringUnitSettings.Rate.V2.Description</key><value>Velocity as half the pulse speed</value></pair>
  <pair><key>Pinpointing.Caption</key><value>Thumping</value></pair>
  <pair><key>Pinpointing.Message.BreakdownWhileCharging</key><value>Breakdown while charging</value></pair>
  <pair><key>Pinpointing.Message.Discharging</key><value>Discharging...</value></pair>
  <pair><key>Pinpointing.Message.MeasurmentAborted</key><value>Thumping aborted</value></pair>
  <pair><key>Pinpointing.Message.NoBreakdown.SmallerMaxVoltage</key><value>No breakdown: raise the voltage</value></pair>
  <pair><key>Pinpointing.Message.NoBreakdown.WithMaxVoltage</key><value>No breakdown at the highest voltage</value></pair>
  <pair><key>Pinpointing.Message.NoValueChange</key><value>No change of the measured value</value></pair>
  <pair><key>Pinpointing.SelectSurgeRage.Description</key><value>Time between two surges</value></pair>
  <pair><key>Pinpointing.SelectSurgeRage.Identifier</key><value>Surge rate</value></pair>
  <pair><key>Pinpointing.SelectVoltage.Caption</key><value>Thumping voltage</value></pair>
  <pair><key>Pinpointing.SelectVoltage.Description</key><value>Select the thumping voltage</value></pair>
  <pair><key>Pinpointing.SelectVoltage.Identifier</key><value>Voltage</value></pair>
  <pair><key>RemoveTrace.Caption</key><value>Delete traces</value></pair>
  <pair><key>RemoveTrace.Remove.Error</key><value>The trace could not be deleted</value></pair>
  <pair><key>RemoveTrace.Remove.MoreThanOneTrace</key><value>Delete {0} traces?</value></pair>
  <pair><key>RemoveTrace.Remove.NoTraceForDelete</key><value>No trace to delete</value></pair>
  <pair><key>RemoveTrace.Remove.OneTrace</key><value>Delete {0} trace?</value></pair>
  <pair><key>RemoveTrace.Removed.MoreThanOneTrace</key><value>{0} traces deleted</value></pair>
  <pair><key>RemoveTrace.Removed.OneTrace</key><value>{0} trace deleted</value></pair>
  <pair><key>RemoveTrace.Removing.Aborted</key><value>Deleting aborted</value></pair>
  <pair><key>RemoveTrace.Removing.MoreThanOneTrace</key><value>Deleting trace {0} of {1}...</value></pair>
  <pair><key>RemoveTrace.Removing.OneTrace</key><value>Deleting {0} of {1} trace...</value></pair>
  <pair><key>SafetyCircuit.EnableHv.CapacitorOverpressure</key><value>Capacitor overpressure: let the unit cool down</value></pair>
  <pair><key>SafetyCircuit.EnableHv.Closed</key><value>Press HV on to enable high voltage</value></pair>
  <pair><key>SafetyCircuit.EnableHv.Disabled</key><value>Safety circuit disabled</value></pair>
  <pair><key>SafetyCircuit.EnableHv.EmergencyStop</key><value>Release the emergency stop</value></pair>
  <pair><key>SafetyCircuit.EnableHv.ExternalEmergencyStop</key><value>Release the external emergency stop</value></pair>
  <pair><key>SafetyCircuit.EnableHv.ExternalKeySwitch</key><value>Turn the external key switch on</value></pair>
  <pair><key>SafetyCircuit.EnableHv.GroundCheck</key><value>Check the ground connection</value></pair>
  <pair><key>SafetyCircuit.EnableHv.HvOffButton</key><value>Release the HV off button</value></pair>
  <pair><key>SafetyCircuit.EnableHv.HvOnButton</key><value>Press the HV on button</value></pair>
  <pair><key>SafetyCircuit.EnableHv.KeySwitch</key><value>Turn the key switch on</value></pair>
  <pair><key>SafetyCircuit.HvOpen.CapacitorOverpressure</key><value>High voltage switched off: capacitor overpressure</value></pair>
  <pair><key>SafetyCircuit.HvOpen.Closed</key><value>High voltage switched off by the user</value></pair>
  <pair><key>SafetyCircuit.HvOpen.Disabled</key><value>High voltage switched off: safety circuit disabled</value></pair>
  <pair><key>SafetyCircuit.HvOpen.EmergencyStop</key><value>High voltage switched off: emergency stop</value></pair>
  <pair><key>SafetyCircuit.HvOpen.ExternalEmergencyStop</key><value>High voltage switched off: external emergency stop</value></pair>
  <pair><key>SafetyCircuit.HvOpen.ExternalKeySwitch</key><value>High voltage switched off: external key switch</value></pair>
  <pair><key>SafetyCircuit.HvOpen.GroundCheck</key><value>High voltage switched off: ground check failed</value></pair>
  <pair><key>SafetyCircuit.HvOpen.HvOffButton</key><value>High voltage switched off: HV off button</value></pair>
  <pair><key>SafetyCircuit.HvOpen.HvOnButton</key><value>High voltage switched off: HV on button</value></pair>
  <pair><key>SafetyCircuit.HvOpen.KeySwitch</key><value>High voltage switched off: key switch</value></pair>
  <pair><key>Settings.BacklightSettings</key><value>Backlight</value></pair>
  <pair><key>Settings.BacklightSettings.Description</key><value>Backlight contrast and timeout</value></pair>
  <pair><key>Settings.CableListOptions</key><value>Cable lists</value></pair>
  <pair><key>Settings.CableListOptions.Description</key><value>Select, import, export and delete cable lists</value></pair>
  <pair><key>Settings.ChangePassword</key><value>Change PIN</value></pair>
  <pair><key>Settings.ChangePassword.Description</key><value>Change the PIN of the settings</value></pair>
  <pair><key>Settings.Continuous</key><value>Continuous testing</value></pair>
  <pair><key>Settings.Continuous.Description</key><value>Choose a test time for the hipot test</value></pair>
  <pair><key>Settings.Continuous.Disabled.Description</key><value>The hipot test holds the charge, then ends</value></pair>
  <pair><key>Settings.Continuous.Enabled.Description</key><value>A test time is chosen; the hipot test ends after it</value></pair>
  <pair><key>Settings.DateTime</key><value>Date and time</value></pair>
  <pair><key>Settings.DateTime.Description</key><value>Set the date and time of the unit</value></pair>
  <pair><key>Settings.Language</key><value>Language</value></pair>
  <pair><key>Settings.Language.Description</key><value>Language of the user interface</value></pair>
  <pair><key>Settings.LocateOptions</key><value>Locate options</value></pair>
  <pair><key>Settings.LocateOptions.Description</key><value>Menu options of the locate screens</value></pair>
  <pair><key>Settings.LockSettings</key><value>Lock settings</value></pair>
  <pair><key>Settings.LockSettings.Description</key><value>Leave the settings and lock them with the PIN</value></pair>
  <pair><key>Settings.LogoSettings</key><value>Logo</value></pair>
  <pair><key>Settings.LogoSettings.Description</key><value>Show the customer logo</value></pair>
  <pair><key>Settings.MeasurementSettings</key><value>Measurement settings</value></pair>
  <pair><key>Settings.MeasurementSettings.Description</key><value>Units, cable velocity and measurement defaults</value></pair>
  <pair><key>Settings.SheathVoltageLimit</key><value>Sheath voltage limit</value></pair>
  <pair><key>Settings.SheathVoltageLimit.Description</key><value>Highest voltage of the sheath test</value></pair>
  <pair><key>Settings.ShutdownSettings</key><value>Automatic shutdown</value></pair>
  <pair><key>Settings.ShutdownSettings.Description</key><value>Switch the unit off when it is not used</value></pair>
  <pair><key>Settings.SystemInfo</key><value>System information</value></pair>
  <pair><key>Settings.SystemInfo.Description</key><value>Configuration and versions of the unit</value></pair>
  <pair><key>Settings.TDRUsedOnUnit</key><value>TDR used on unit</value></pair>
  <pair><key>Settings.TDRUsedOnUnit.Caption</key><value>TDR used on unit</value></pair>
  <pair><key>Settings.TDRUsedOnUnit.Description</key><value>Instructions of the TDR used with this unit</value></pair>
  <pair><key>Settings.TraceMemory</key><value>Trace memory</value></pair>
  <pair><key>Settings.TraceMemory.Description</key><value>Open, export and delete stored traces</value></pair>
  <pair><key>Settings.Update</key><value>Update</value></pair>
  <pair><key>Settings.Update.Description</key><value>Update the software from a USB stick</value></pair>
  <pair><key>Settings.UserMode</key><value>User mode</value></pair>
  <pair><key>Settings.UserMode.Description</key><value>Mode the unit starts in</value></pair>
  <pair><key>SettingsAuthenticationFaildScreen.Description</key><value>Press the knob to return</value></pair>
  <pair><key>SettingsAuthenticationFaildScreen.Information</key><value>Wrong PIN</value></pair>
  <pair><key>SettingsAuthenticationFaildScreen.InformationSecon</key><value>Access to the settings denied</value></pair>
  <pair><key>SettingsAuthenticationScreen.Caption</key><value>Enter PIN</value></pair>
  <pair><key>SettingsAuthenticationScreen.Description</key><value>Turn the knob to choose each digit, press it to confirm</value></pair>
  <pair><key>SetupDate.Caption</key><value>Date</value></pair>
  <pair><key>SetupDate.Day.Description</key><value>Day</value></pair>
  <pair><key>SetupDate.Month.Description</key><value>Month</value></pair>
  <pair><key>SetupDate.Year.Description</key><value>Year</value></pair>
  <pair><key>SetupStartMarker.Caption</key><value>Start marker</value></pair>
  <pair><key>SetupStartMarker.MsgFinish.Button.Confirm.Description</key><value>Keep the new start marker</value></pair>
  <pair><key>SetupStartMarker.MsgFinish.First</key><value>Start marker set</value></pair>
  <pair><key>SetupStartMarker.MsgFinish.Second</key><value>The start marker is at the end of the test lead</value></pair>
  <pair><key>SetupStartMarker.MsgOpenTestLead.First</key><value>Leave the test lead open</value></pair>
  <pair><key>SetupStartMarker.MsgOpenTestLead.Second</key><value>Do not connect the lead to the cable</value></pair>
  <pair><key>SetupStartMarker.MsgShortTestLead.First</key><value>Short-circuit the test lead</value></pair>
  <pair><key>SetupTime.Caption</key><value>Time</value></pair>
  <pair><key>SetupTime.Hour.Description</key><value>Hour</value></pair>
  <pair><key>SetupTime.Meridiem.Description</key><value>AM or PM</value></pair>
  <pair><key>SetupTime.Minute.Description</key><value>Minute</value></pair>
  <pair><key>SetupTime.Second.Description</key><value>Second</value></pair>
  <pair><key>Sheathfault.Caption</key><value>Sheath fault</value></pair>
  <pair><key>Sheathfault.Navigation.MeasurementFinished.Cancel</key><value>Leave the sheath fault test</value></pair>
  <pair><key>Sheathfault.Navigation.MeasurementFinished.Retry</key><value>Repeat the sheath fault test</value></pair>
  <pair><key>SheathFaultTest.SetupCable.Caption</key><value>Connect the cable</value></pair>
  <pair><key>SheathFaultTest.SetupCable.Info.HVOutput.InformationLabel</key><value>Connect the HV output to the sheath</value></pair>
  <pair><key>SheathFaultTest.SetupCable.Info.HVOutput.InformationSecondLabel</key><value>Remove the sheath earth at both ends</value></pair>
  <pair><key>SheathFaultTest.SetupCable.Info.HVReturn.InformationLabel</key><value>Connect the HV return to earth</value></pair>
  <pair><key>SheathFaultTest.SetupCable.Info.HVReturn.InformationSecondLabel</key><value>Use a separate earth spike</value></pair>
  <pair><key>SheathPinpointing.Caption</key><value>Sheath fault pinpointing</value></pair>
  <pair><key>SheathPinpointing.Message.BreakdownWhileCharging</key><value>Breakdown while charging</value></pair>
  <pair><key>SheathPinpointing.Message.Discharging</key><value>Discharging...</value></pair>
  <pair><key>SheathPinpointing.Message.MeasurmentAborted</key><value>Pinpointing aborted</value></pair>
  <pair><key>SheathPinpointing.Message.NoBreakdown.SmallerMaxVoltage</key><value>No breakdown: raise the voltage</value></pair>
  <pair><key>SheathPinpointing.Message.NoBreakdown.WithMaxVoltage</key><value>No breakdown at the highest voltage</value></pair>
  <pair><key>SheathPinpointing.Message.NoValueChange</key><value>No change of the measured value</value></pair>
  <pair><key>SheathPinpointing.Message.Shooting</key><value>Pulsing...</value></pair>
  <pair><key>SheathPinpointing.SelectVoltage.Caption</key><value>Sheath fault voltage</value></pair>
  <pair><key>SheathPinpointing.SelectVoltage.Description</key><value>Select the pulse voltage</value></pair>
  <pair><key>SheathPinpointing.SelectVoltage.Identifier</key><value>Voltage</value></pair>
  <pair><key>Sheathtest.Caption</key><value>Sheath test</value></pair>
  <pair><key>Sheathtest.Navigation.Measurement.Start</key><value>Start the sheath test</value></pair>
  <pair><key>Sheathtest.Navigation.MeasurementFinished.Cancel</key><value>Leave the sheath test</value></pair>
  <pair><key>Sheathtest.Navigation.MeasurementFinished.Next</key><value>Continue</value></pair>
  <pair><key>Sheathtest.Navigation.MeasurementFinished.Retry</key><value>Repeat the sheath test</value></pair>
  <pair><key>Sheathtest.SelectTesttime.Caption</key><value>Sheath test time</value></pair>
  <pair><key>Sheathtest.SelectTesttime.Identifier</key><value>Test time</value></pair>
  <pair><key>Sheathtest.SelectVoltage.Caption</key><value>Sheath test voltage</value></pair>
  <pair><key>Sheathtest.SelectVoltage.Description</key><value>Select the test voltage</value></pair>
  <pair><key>Sheathtest.SelectVoltage.Identifier</key><value>Voltage</value></pair>
  <pair><key>SheathVoltageLimit.Identifier</key><value>Voltage limit</value></pair>
  <pair><key>ShutdownScreen.Caption</key><value>Switching off</value></pair>
  <pair><key>ShutdownScreen.Description</key><value>Press the knob to keep working</value></pair>
  <pair><key>ShutdownScreen.Information.BatteryLow</key><value>The battery is empty</value></pair>
  <pair><key>ShutdownScreen.InformationSecond</key><value>Switching off in {0} s</value></pair>
  <pair><key>ShutdownTimeoutSetting.Caption</key><value>Automatic shutdown</value></pair>
  <pair><key>ShutdownTimeoutSetting.Identifier</key><value>Timeout</value></pair>
  <pair><key>ShutdownTimeoutSetting.Infinite</key><value>Never</value></pair>
  <pair><key>ShutdownTimeoutSetting.Infinite.Description</key><value>The unit does not switch off by itself</value></pair>
  <pair><key>ShutdownTimeoutSetting.XMin.Description</key><value>The unit switches off after {0} minutes without use</value></pair>
  <pair><key>ShutdownUnit.Info</key><value>The unit switches off</value></pair>
  <pair><key>SpecialCharacter.Caption</key><value>Special characters</value></pair>
  <pair><key>SpecialCharacter.Description</key><value>Character code {0}</value></pair>
  <pair><key>SpecialCharacter.Micro</key><value>Micro sign</value></pair>
  <pair><key>SpecialCharacter.Micro.Description</key><value>Character used for micro</value></pair>
  <pair><key>SpecialCharacter.Ohm</key><value>Ohm sign</value></pair>
  <pair><key>SpecialCharacter.Ohm.Description</key><value>Character used for ohm</value></pair>
  <pair><key>System.HVPS.Aborted</key><value>High voltage supply stopped</value></pair>
  <pair><key>SystemInformation.Backfeed</key><value>Backfeed</value></pair>
  <pair><key>SystemInformation.Backfeed.Description</key><value>Backfeed detection</value></pair>
  <pair><key>SystemInformation.Capacitor</key><value>Capacitor</value></pair>
  <pair><key>SystemInformation.Capacitor.Description</key><value>Surge capacitor of the unit</value></pair>
  <pair><key>SystemInformation.Caption</key><value>System information</value></pair>
  <pair><key>SystemInformation.CoreModule</key><value>Core module</value></pair>
  <pair><key>SystemInformation.CoreModule.Description</key><value>Core module of the unit</value></pair>
  <pair><key>SystemInformation.DualStage</key><value>Dual stage</value></pair>
  <pair><key>SystemInformation.DualStage.Description</key><value>Dual stage surge generator</value></pair>
  <pair><key>SystemInformation.ExtendedRange</key><value>Extended range</value></pair>
  <pair><key>SystemInformation.ExtendedRange.Description</key><value>Extended TDR range</value></pair>
  <pair><key>SystemInformation.Firmware.Description</key><value>Firmware version</value></pair>
  <pair><key>SystemInformation.Mode.Description</key><value>Measuring method of the unit</value></pair>
  <pair><key>SystemInformation.SerialNumber</key><value>Serial number</value></pair>
  <pair><key>SystemInformation.SerialNumber.Description</key><value>Serial number of the unit</value></pair>
  <pair><key>SystemInformation.ShotCounter</key><value>Shot counter</value></pair>
  <pair><key>SystemInformation.ShotCounter.Description</key><value>Number of surges released</value></pair>
  <pair><key>SystemInformation.Software.Description</key><value>Software version</value></pair>
  <pair><key>SystemInformation.TdrBoard</key><value>TDR board</value></pair>
  <pair><key>SystemInformation.TdrBoard.Description</key><value>Capture board of the unit</value></pair>
  <pair><key>SystemInformation.Unit</key><value>Unit</value></pair>
  <pair><key>SystemInformation.Unit.Description</key><value>Unit type</value></pair>
  <pair><key>SystemInformation.Upgrade</key><value>Upgrade</value></pair>
  <pair><key>SystemInformation.Voltage</key><value>Voltage</value></pair>
  <pair><key>SystemInformation.Voltage.Description</key><value>Highest output voltage</value></pair>
  <pair><key>TDRFinish.Leave</key><value>Leave</value></pair>
  <pair><key>TDRFinish.Leave.Description</key><value>Leave the measurement</value></pair>
  <pair><key>TDRFinish.Locate</key><value>Locate</value></pair>
  <pair><key>TDRFinish.Locate.Description</key><value>Continue with locate</value></pair>
  <pair><key>TDRFinish.Sectionalizing</key><value>Sectionalizing</value></pair>
  <pair><key>TDRFinish.Sectionalizing.Description</key><value>Continue with sectionalizing</value></pair>
  <pair><key>TdrMenu.Disabled</key><value>Disabled</value></pair>
  <pair><key>TdrMenu.Enabled</key><value>Enabled</value></pair>
  <pair><key>TDRModeScreen.Automatic.Description</key><value>The unit sets range and gain automatically</value></pair>
  <pair><key>TDRModeScreen.Caption</key><value>TDR mode</value></pair>
  <pair><key>TDRModeScreen.Manual.Description</key><value>Set range and gain by hand</value></pair>
  <pair><key>TDRModeScreen.Selection.AutomaticOperation</key><value>Automatic</value></pair>
  <pair><key>TDRModeScreen.Selection.ManualOperation</key><value>Manual</value></pair>
  <pair><key>TestCMD.CMD.ReferenceValue.100Percent</key><value>Reference 100%</value></pair>
  <pair><key>TestCMD.CMD.ReferenceValue.1Percent</key><value>Reference 1%</value></pair>
  <pair><key>TestCMD.CMD.ReferenceValue.50Percent</key><value>Reference 50%</value></pair>
  <pair><key>TraceExport.CopyExtendedFiles</key><value>Copying additional files...</value></pair>
  <pair><key>TraceExport.CreateHtml</key><value>Creating the HTML pages...</value></pair>
  <pair><key>TraceExport.ProcessTraces</key><value>Processing trace {0} of {1}</value></pair>
  <pair><key>TraceExport.Step1of2</key><value>Step 1 of 2</value></pair>
  <pair><key>TraceExport.Step2of2</key><value>Step 2 of 2</value></pair>
  <pair><key>TraceListDateScreen.All</key><value>All traces</value></pair>
  <pair><key>TraceListDateScreen.All.Description</key><value>Show the traces of all days</value></pair>
  <pair><key>TraceListDateScreen.Day.Description</key><value>{1} traces stored on {0}</value></pair>
  <pair><key>TraceListFunctionScreen.Caption</key><value>Stored traces</value></pair>
  <pair><key>TraceListFunctionScreen.Delete</key><value>Delete</value></pair>
  <pair><key>TraceListFunctionScreen.Delete.Description</key><value>Delete the traces from the memory</value></pair>
  <pair><key>TraceListFunctionScreen.Export</key><value>Export</value></pair>
  <pair><key>TraceListFunctionScreen.Export.Description</key><value>Copy the traces to a USB stick</value></pair>
  <pair><key>TraceListFunctionScreen.Load</key><value>Load</value></pair>
  <pair><key>TraceListFunctionScreen.Load.Description</key><value>Load the trace into the measurement</value></pair>
  <pair><key>TraceViewScreen.AllOfDay</key><value>All of the day</value></pair>
  <pair><key>TraceViewScreen.AllOfDay.Description</key><value>Choose all traces of this day</value></pair>
  <pair><key>UnitSettingsBurnARMTimeoutScreen.BurnARMTimeCaption</key><value>{0} timeout</value></pair>
  <pair><key>UnitSettingsBurnARMTimeoutScreen.BurnARMTimeDescription</key><value>Longest run time of {0}</value></pair>
  <pair><key>Update.Caption</key><value>Update</value></pair>
  <pair><key>UpdateByUsb.CheckFW</key><value>Checking the firmware...</value></pair>
  <pair><key>UpdateByUsb.FWUpToDate</key><value>The firmware is up to date</value></pair>
  <pair><key>UpdateByUsb.InsertUsbStick</key><value>Insert the USB stick with the update</value></pair>
  <pair><key>UpdateByUsb.NoUpdate</key><value>No update found</value></pair>
  <pair><key>UpdateByUsb.NoUpdate.Second</key><value>Check the USB stick</value></pair>
  <pair><key>UpdateByUsb.RemoveUSB</key><value>Remove the USB stick</value></pair>
  <pair><key>UpdateByUsb.Restart</key><value>Restart</value></pair>
  <pair><key>UpdateByUsb.RestartSystem</key><value>Restart the system</value></pair>
  <pair><key>UpdateByUsb.RunningFWUpdateToFW</key><value>Updating the firmware from {0}.{1} to {2}.{3}...</value></pair>
  <pair><key>UpdateByUsb.SoftwareUpdate</key><value>Software update</value></pair>
  <pair><key>UpdateByUsb.Step.ProcessCableList</key><value>Updating the cable lists...</value></pair>
  <pair><key>UpdateByUsb.Step.ProcessFont</key><value>Updating the fonts...</value></pair>
  <pair><key>UpdateByUsb.Step.ProcessInstructions</key><value>Updating the instructions...</value></pair>
  <pair><key>UpdateByUsb.Step.ProcessLanguage</key><value>Updating the languages...</value></pair>
  <pair><key>UpdateByUsb.Step.ProcessProgram</key><value>Updating the program...</value></pair>
  <pair><key>UpdateByUsb.Step.ProcessResource</key><value>Updating the resources...</value></pair>
  <pair><key>UpdateByUsb.SystemWillRestart</key><value>The system restarts</value></pair>
  <pair><key>UpdateByUsb.UpdateError</key><value>Update error</value></pair>
  <pair><key>UpdateByUsb.UpdateFailed</key><value>The update failed</value></pair>
  <pair><key>UpdateByUsb.UpdateFinish</key><value>Update finished</value></pair>
  <pair><key>USB.ScanForUSB</key><value>Searching for a USB stick...</value></pair>
  <pair><key>UserMode.Expert</key><value>Expert</value></pair>
  <pair><key>UserMode.Expert.Description</key><value>Start in expert mode</value></pair>
  <pair><key>UserMode.Last</key><value>Last used</value></pair>
  <pair><key>UserMode.Last.Description</key><value>Start in the mode used last</value></pair>
  <pair><key>UserMode.QuickStep</key><value>Quick step</value></pair>
  <pair><key>UserMode.QuickStep.Description</key><value>Start in quick step mode</value></pair>
  <pair><key>Warning.Backfeed.Caption</key><value>Backfeed</value></pair>
  <pair><key>Warning.Backfeed.First</key><value>Voltage fed back from the cable</value></pair>
  <pair><key>Warning.Backfeed.Second</key><value>Disconnect the cable and check the connection</value></pair>
  <pair><key>Warning.FOhm.Fail.Caption</key><value>Earth check</value></pair>
  <pair><key>Warning.FOhm.Fail.Description</key><value>Press the knob to continue</value></pair>
  <pair><key>Warning.FOhm.Fail.First</key><value>Earth connection failed</value></pair>
  <pair><key>Warning.FOhm.Fail.Second</key><value>Check the earth lead before working</value></pair>
  <pair><key>Warning.FOhm.Ok.Caption</key><value>Earth check</value></pair>
  <pair><key>Warning.FOhm.Ok.Description</key><value>Press the knob to continue</value></pair>
  <pair><key>Warning.FOhm.Ok.First</key><value>Earth connection OK</value></pair>
  <pair><key>Warning.FOhm.Ok.Second</key><value>---</value></pair>
</translation>
