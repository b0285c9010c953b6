/*
 * Builds a read-only scrolling table that lists the unit's configuration, board and software
 * versions, serial number and, on most units, a shot counter, with a Return entry at the end. The
 * constructor reads the shared settings once. It appends rows in a fixed order, and each optional
 * row is added only when a PossibleHardwareConfigurations check approves it for the current unit
 * type, voltage or settings. Each row's value is a non-editable TableRowSettings holding a label
 * and a value, turned into a string, and the overridden factory renders the rows as a
 * ScrollingTable. The OK label is enabled only while Return is selected, and OK presses reach the
 * base handler only on that row.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using static etray_core.Util;

namespace etray_core
{
    namespace gui
    {
        namespace screen
        {

            using Font = System.Drawing.Font;

            /// <summary>
            /// Produces a screen showing informations about the TDR or the application. 
            /// </summary>
            public class SystemInformationScreen : DefaultScrollingMenuScreen
            {
                /// <summary>
                /// Keys that identify each row of this screen. The order the rows appear on screen
                /// follows the Add calls in the constructor, not the order of these members, and
                /// each member keys at most one row.
                /// </summary>
                public enum Field
                {
                    Unit,
                    Voltage,
                    DualStage,
                    HipotBurnDualRange,
                    OvertempDetection,
                    Capacitor,
                    Backfeed,
                    Upgrade,
                    Hipot,
                    Sectionalizing,
                    ICE,
                    Locate,
                    Brennen,
                    Sheathfault,
                    Sheathtest,
                    Thumping,

                    SoftwareVersionGUI,
                    SoftwareVersionHVBoard,
                    SerialNumber,
                    HardwareVersionGUI,
                    TDR,
                    CaptureBoardVersion,
                    ControlBoardRevision,
                    ExtendedRange,
                    ShotCounter,
                    BurnARM,
                    Return
                }

                /// <summary>
                /// All rows are built here from the settings and hardware state at construction
                /// time, and every value is captured as a formatted string when its row is added.
                /// </summary>
                public SystemInformationScreen(Size size, EtrayScreen etrayScreen)
                    : base(ScreenKey.SystemInformationScreen, size, etrayScreen)
                {
                    // The single settings object used below for the translator, the unit settings
                    // and the serial number.
                    Settings s = getSettings();

                    // The Unit row is added unconditionally and first, which guarantees that
                    // menuItems[0] exists when the selection is set at the end of the constructor.
                    menuItems.Add(
                        new MenuItem()
                        {
                            key = Field.Unit,
                            value = new TableRowSettings
                            {
                                Value = new string[] { s.Translator.getTranslation("SystemInformation.Unit"), Format.formatUnitTypeName( s.UnitSettings.UnitType ) },
                                IsEditable = false
                            }.ToString(),
                            text = getMessage("SystemInformation.Unit.Description")
                        }
                    );

                    // The voltage value is the number followed by the Format.kV message, so a
                    // voltage of 32 is shown as "32" with that suffix appended and no separator
                    // added here.
                    if (PossibleHardwareConfigurations.isVoltageNeeded(s.UnitSettings.UnitType))
                    {
                        menuItems.Add(
                            new MenuItem()
                            {
                                key = Field.Voltage,
                                value = new TableRowSettings
                                {
                                    Value = new string[] { s.Translator.getTranslation("SystemInformation.Voltage"), s.UnitSettings.Voltage.ToString() + getMessage("Format.kV") },
                                    IsEditable = false
                                }.ToString(),
                                text = getMessage("SystemInformation.Voltage.Description")
                            }
                        );
                    }

                    // The DualStage row and the HipotBurnDualRange row below use the identical
                    // check on unit type and voltage, so either both rows appear or neither does.
                    if (PossibleHardwareConfigurations.isDualStageNeeded(s.UnitSettings.UnitType, s.UnitSettings.Voltage))
                    {
                        
                        menuItems.Add(
                          new MenuItem()
                          {
                              key = Field.DualStage,
                              value = new TableRowSettings
                              {
                                  Value = new string[] { s.Translator.getTranslation("SystemInformation.DualStage"), s.Translator.getTranslation(s.UnitSettings.DualStage ? "Format.Yes" : "Format.No") },
                                  IsEditable = false
                              }.ToString(),
                              text = s.Translator.getTranslation("SystemInformation.DualStage.Description")
                          }
                      );

                    }

                    // Only the value of this row goes through the translator. Its label and
                    // description are fixed strings.
                    if (PossibleHardwareConfigurations.isDualStageNeeded(s.UnitSettings.UnitType, s.UnitSettings.Voltage))
                    {

                        menuItems.Add(
                          new MenuItem()
                          {
                              key = Field.HipotBurnDualRange,
                              value = new TableRowSettings
                              {
                                  Value = new string[] { "HipotBurnDualRange", s.Translator.getTranslation( s.UnitSettings.HipotBurningDualRange ? "Format.Yes" : "Format.No")},
                                  IsEditable = false
                              }.ToString(),
                              text = "Dual range Hipot/Burn enabled / disabled"
                          }
                      );

                    }

                    // Unlike the other checks, this one receives the whole UnitSettings rather
                    // than only the unit type. Its value is the literal text "Yes" or "No" instead
                    // of the translated Format.Yes/Format.No entries.
                    if (PossibleHardwareConfigurations.isOvertempDetectionAvailable(s.UnitSettings))
                    {
                        menuItems.Add(
                        new MenuItem()
                        {
                            key = Field.OvertempDetection,
                            value = new TableRowSettings
                            {
                                Value = new string[] {"Overtemp. Detection", s.UnitSettings.OvertempDetection ? "Yes" : "No" },
                                IsEditable = false
                            }.ToString(),
                            text = "HVPS Overtemp. Detection Enabled/Disabled"
                        }
                    );
                    }

                    // The capacitor value is the number followed by the Format.Capacity message,
                    // built the same way as the voltage row.
                    if (PossibleHardwareConfigurations.isCapacitorNeeded(s.UnitSettings.UnitType))
                    {
                        menuItems.Add(
                         new MenuItem()
                         {
                             key = Field.Capacitor,
                             value = new TableRowSettings
                             {
                                 Value = new string[] { s.Translator.getTranslation("SystemInformation.Capacitor"), s.UnitSettings.Capacitor.ToString() + getMessage("Format.Capacity") },
                                 IsEditable = false
                             }.ToString(),
                             text = s.Translator.getTranslation("SystemInformation.Capacitor.Description")
                         }
                     );
                    }

                    // The Upgrade row is the only conditional row whose description text is empty.
                    if (PossibleHardwareConfigurations.isUpgradeNeeded(s.UnitSettings.UnitType))
                    {
                        menuItems.Add(
                        new MenuItem()
                        {
                            key = Field.Upgrade,
                            value = new TableRowSettings
                            {
                                Value = new string[] { s.Translator.getTranslation("SystemInformation.Upgrade"), s.Translator.getTranslation(s.UnitSettings.Upgrade ? "Format.Yes" : "Format.No") },
                                IsEditable = false
                            }.ToString(),
                            text = ""
                        }
                    );
                    }
                
                    // The Backfeed row is shown only for unit types that need backfeed. Its yes/no
                    // value is translated.
                    if (PossibleHardwareConfigurations.isBackfeedNeeded(s.UnitSettings.UnitType))
                    {
                        menuItems.Add(
                       new MenuItem()
                       {
                           key = Field.Backfeed,
                           value = new TableRowSettings
                           {
                               Value = new string[] { s.Translator.getTranslation("SystemInformation.Backfeed"), s.Translator.getTranslation(s.UnitSettings.Backfeed ? "Format.Yes" : "Format.No") },
                               IsEditable = false
                           }.ToString(),
                           text = s.Translator.getTranslation("SystemInformation.Backfeed.Description")
                       }
                   );
                    
                    }
   
                    
                   // The TDR board row is always present and shows CaptureBoardType through its
                   // ToString.
                   menuItems.Add(
                        new MenuItem()
                        {
                            key = Field.CaptureBoardVersion,
                            value = new TableRowSettings
                            {
                                Value = new string[] { s.Translator.getTranslation("SystemInformation.TdrBoard"), s.UnitSettings.CaptureBoardType.ToString() },
                                IsEditable = false
                            }.ToString(),
                            text = s.Translator.getTranslation("SystemInformation.TdrBoard.Description")
                        }
                    );


                    // When the hardware controller has no BoardInfo, the value falls back to
                    // Format.NA. The firmware row below uses the same null check on its own local
                    // copy.
                    menuItems.Add(
                    new MenuItem()
                    {
                        key = Field.ControlBoardRevision,
                        value = new TableRowSettings
                        {
                            Value = new string[] { "Ctrl Board Rev", HardwareControllerSingleton.getInstance().BoardInfo != null ? HardwareControllerSingleton.getInstance().BoardInfo.BoardRevision : getMessage("Format.NA") },
                            IsEditable = false
                        }.ToString(),
                        text = "Ctrl Board Rev"
                    }
                );

                    // The extended range row is added for every unit type, with a translated
                    // yes/no value.
                    menuItems.Add(
                    new MenuItem()
                    {
                        key = Field.ExtendedRange,
                        value = new TableRowSettings
                        {
                            Value = new string[] { s.Translator.getTranslation("SystemInformation.ExtendedRange"), s.Translator.getTranslation(s.UnitSettings.ExtendedRange ? "Format.Yes" : "Format.No") },
                            IsEditable = false
                        }.ToString(),
                        text = s.Translator.getTranslation("SystemInformation.ExtendedRange.Description")
                    }
                );

                    // From here through the TDR row, each mode row follows one pattern. A
                    // capability check on the unit type decides whether it appears, the value is
                    // Format.Yes or Format.No translated, and all of them share the
                    // SystemInformation.Mode.Description text.
                    if (PossibleHardwareConfigurations.isHipotNeeded(s.UnitSettings.UnitType))
                    {
                        menuItems.Add(
                        new MenuItem()
                        {
                            key = Field.Hipot,
                            value = new TableRowSettings
                            {
                                Value = new string[] { s.Translator.getTranslation("Hipot.Caption"), s.Translator.getTranslation(s.UnitSettings.Hipot ? "Format.Yes" : "Format.No") },
                                IsEditable = false
                            }.ToString(),
                            text = s.Translator.getTranslation("SystemInformation.Mode.Description")
                        }
                    );
                    }

                    if (PossibleHardwareConfigurations.isLocateNeeded(s.UnitSettings.UnitType))
                    {
                        menuItems.Add(
                        new MenuItem()
                        {
                            key = Field.Locate,
                            value = new TableRowSettings
                            {
                                Value = new string[] { s.Translator.getTranslation("Locate.Locate.Caption"), s.Translator.getTranslation(s.UnitSettings.Locate ? "Format.Yes" : "Format.No") },
                                IsEditable = false
                            }.ToString(),
                            text = s.Translator.getTranslation("SystemInformation.Mode.Description")
                        }
                    );
                    }

                    if (PossibleHardwareConfigurations.isBurnARMNeeded(s.UnitSettings.UnitType))
                    {
                        menuItems.Add(
                        new MenuItem()
                        {
                            key = Field.BurnARM,
                            value = new TableRowSettings
                            {
                                Value = new string[] { s.Translator.getTranslation("BurnARM.Caption"), s.Translator.getTranslation(s.UnitSettings.BurnARM ? "Format.Yes" : "Format.No") },
                                IsEditable = false
                            }.ToString(),
                            text = s.Translator.getTranslation("SystemInformation.Mode.Description")
                        }
                    );
                    }

                    // Sectionalizing is a number rather than a flag, so its value is chosen by the
                    // switch below instead of a yes/no expression.
                    if (PossibleHardwareConfigurations.isSectionalizingNeeded(s.UnitSettings.UnitType))
                    {
                        String membervalue = "";
                        // A value of 0 shows translated No, 1 shows translated Yes and 2 shows the
                        // fixed label. Any other value matches no case and leaves membervalue
                        // empty, so the row appears with a blank value.
                        switch (s.UnitSettings.Sectionalizing)
                        {
                            case 0: membervalue = s.Translator.getTranslation("Format.No"); break;
                            case 1: membervalue = s.Translator.getTranslation("Format.Yes"); break;
                            case 2: membervalue = "IxbeVel"; break;
                        }
                        menuItems.Add(
                        new MenuItem()
                        {
                            key = Field.Sectionalizing,
                            value = new TableRowSettings
                            {
                                Value = new string[] { s.Translator.getTranslation("Locate.Sectionalizing.Caption"), membervalue },
                                IsEditable = false
                            }.ToString(),
                            text = s.Translator.getTranslation("SystemInformation.Mode.Description")
                        }
                    );
                    }

                    if (PossibleHardwareConfigurations.isICENeeded(s.UnitSettings.UnitType))
                    {
                        menuItems.Add(
                        new MenuItem()
                        {
                            key = Field.ICE,
                            value = new TableRowSettings
                            {
                                Value = new string[] { s.Translator.getTranslation("ICE.Caption"), s.Translator.getTranslation(s.UnitSettings.ICE ? "Format.Yes" : "Format.No") },
                                IsEditable = false
                            }.ToString(),
                            text = s.Translator.getTranslation("SystemInformation.Mode.Description")
                        }
                    );
                    }

                    if (PossibleHardwareConfigurations.isSheathfaultNeeded(s.UnitSettings.UnitType))
                    {
                        menuItems.Add(
                        new MenuItem()
                        {
                            key = Field.Sheathfault,
                            value = new TableRowSettings
                            {
                                Value = new string[] { s.Translator.getTranslation("Sheathfault.Caption"), s.Translator.getTranslation(s.UnitSettings.Sheathfault ? "Format.Yes" : "Format.No") },
                                IsEditable = false
                            }.ToString(),
                            text = s.Translator.getTranslation("SystemInformation.Mode.Description")
                        }
                    );
                    }

                    if (PossibleHardwareConfigurations.isSheathtestNeeded(s.UnitSettings.UnitType))
                    {
                        // This is the only mode row whose translated caption is converted to upper
                        // case before display.
                        menuItems.Add(
                        new MenuItem()
                        {
                            key = Field.Sheathtest,
                            value = new TableRowSettings
                            {
                                Value = new string[] { s.Translator.getTranslation("Sheathtest.Caption").ToUpper(), s.Translator.getTranslation(s.UnitSettings.Sheathtest ? "Format.Yes" : "Format.No") },
                                IsEditable = false
                            }.ToString(),
                            text = s.Translator.getTranslation("SystemInformation.Mode.Description")
                        }
                    );
                    }

                    if (PossibleHardwareConfigurations.isThumpingNeeded(s.UnitSettings.UnitType))
                    {
                        menuItems.Add(
                        new MenuItem()
                        {
                            key = Field.Thumping,
                            value = new TableRowSettings
                            {
                                Value = new string[] { s.Translator.getTranslation("Pinpointing.Caption"), s.Translator.getTranslation(s.UnitSettings.Thumping ? "Format.Yes" : "Format.No") },
                                IsEditable = false
                            }.ToString(),
                            text = s.Translator.getTranslation("SystemInformation.Mode.Description")
                        }
                    );
                    }

                    // The feature is checked as burning, but the row is keyed Field.Brennen. That
                    // key is also what valueChanged and okReleaseEvent compare against when the
                    // row is selected.
                    if (PossibleHardwareConfigurations.isBurningNeeded(s.UnitSettings.UnitType))
                    {
                        menuItems.Add(
                        new MenuItem()
                        {
                            key = Field.Brennen,
                            value = new TableRowSettings
                            {
                                Value = new string[] { s.Translator.getTranslation("Burning.Caption"), s.Translator.getTranslation(s.UnitSettings.Burning ? "Format.Yes" : "Format.No") },
                                IsEditable = false
                            }.ToString(),
                            text = s.Translator.getTranslation("SystemInformation.Mode.Description")
                        }
                    );
                    }

                    // The TDR capability row uses the main screen's TDR navigation caption as its
                    // label.
                    if (PossibleHardwareConfigurations.isTDRNeeded(s.UnitSettings.UnitType))
                    {
                        menuItems.Add(
                        new MenuItem()
                        {
                            key = Field.TDR,
                            value = new TableRowSettings
                            {
                                Value = new string[] { s.Translator.getTranslation("MainScreen.Navigation.Measurement.TDR"), s.Translator.getTranslation(s.UnitSettings.TDR ? "Format.Yes" : "Format.No") },
                                IsEditable = false
                            }.ToString(),
                            text = s.Translator.getTranslation("SystemInformation.Mode.Description")
                        }
                    );
                    }

                    // The GUI software row reports the Const.SW_VERSION value unchanged under the
                    // fixed label "Software".
                    menuItems.Add(
                    new MenuItem()
                    {
                        key = Field.SoftwareVersionGUI,
                        value = new TableRowSettings
                        {
                            Value = new string[] { "Software", Const.SW_VERSION },
                            IsEditable = false
                        }.ToString(),
                        text = getMessage("SystemInformation.Software.Description")
                    }
                );

                    // BoardInfo is read once into a local so the null check and the two fields
                    // used below all come from the same object.
                    IOBoard.BoardInfo hvBoardInfo = HardwareControllerSingleton.getInstance().BoardInfo;

                    // Firmware is shown as SwVersion and SwRelease joined by a dot. For example, 3
                    // and 12 give "3.12", and a missing BoardInfo gives Format.NA.
                    menuItems.Add(
                        new MenuItem()
                        {
                            key = Field.SoftwareVersionHVBoard,
                            value = new TableRowSettings
                            {
                                Value = new string[] { "Firmware", hvBoardInfo != null ? string.Format("{0}.{1}", hvBoardInfo.SwVersion, hvBoardInfo.SwRelease) : getMessage("Format.NA") },
                                IsEditable = false
                            }.ToString(),
                            text = getMessage("SystemInformation.Firmware.Description")
                        }
                    );

                    // The GUI hardware version packs two 16-bit parts into one uint, and the row
                    // below formats them as "high.low".
                    uint guiHwVersion = new GuiHwInformation().GetGuiHwVersion();

                    // The high half is shifted down and masked, and the low half is masked. For
                    // example, 0x00020005 gives (0x00020005 >> 16) & 0xffff = 2 and 0x00020005 &
                    // 0xffff = 5, shown as "2.5". A version of exactly 0 is treated as unavailable
                    // and shown as Format.NA.
                    menuItems.Add(
                        new MenuItem()
                        {
                            key = Field.HardwareVersionGUI,
                            value = new TableRowSettings
                            {
                                Value = new string[] { s.Translator.getTranslation("SystemInformation.CoreModule"),
                                    guiHwVersion != 0 ? string.Format("{0}.{1}", (guiHwVersion >> 16) & 0xffff, guiHwVersion & 0xffff) : getMessage("Format.NA") },
                                IsEditable = false
                            }.ToString(),
                            text = getMessage("SystemInformation.CoreModule.Description")
                        }
                    );

                    // The serial number is taken from the settings as stored, without formatting
                    // or translation.
                    menuItems.Add(
                   new MenuItem()
                   {
                       key = Field.SerialNumber,
                       value = new TableRowSettings
                       {
                           Value = new string[] { getMessage("SystemInformation.SerialNumber"), s.SerialNumber },
                           IsEditable = false
                       }.ToString(),
                       text = getMessage("SystemInformation.SerialNumber.Description")
                   }
               );

                    // The shot counter row is left out for units that UnitDecoder identifies as
                    // TDR3050/3090 or TDR3060. Every other unit gets it.
                    if (! (Util.UnitDecoder.isTDR3050_3090() || Util.UnitDecoder.isTDR3060() ) )
                    {
                        // The counter is the current value the tracker holds under
                        // "can.cmd.releaseshoot", read once as an Int64 and shown as a decimal
                        // string.
                        Int64 shotCounter = ETrayTrackerSingleton.getInstance().currentvalue("can.cmd.releaseshoot");

                        menuItems.Add(
                        new MenuItem()
                        {
                            key = Field.ShotCounter,
                            value = new TableRowSettings
                            {
                                Value = new string[] {
                                getMessage("SystemInformation.ShotCounter"),
                                shotCounter.ToString()
                                },
                                IsEditable = false
                            }.ToString(),
                            text = getMessage("SystemInformation.ShotCounter.Description")
                        }
                    );
                    }

                    // Return is always the last row. Its value is a plain message rather than a
                    // TableRowSettings string, and it is the only row on which OK is passed on to
                    // the base handler.
                    menuItems.Add(
                        new MenuItem()
                        {
                            key = Field.Return,
                            value = getMessage("General.Return"),
                            text = getMessage("General.Return.Description")
                        }
                    );

                    // Preselects the first row, which is always the Unit row.
                    selectedMenuItems = menuItems[0];
                }

                /// <summary>
                /// OK acts only as a way back. Pressing it on any information row does nothing.
                /// </summary>
                public override void okReleaseEvent(Object sender, EventArgs e)
                {
                    // The cast to Field holds because every row added in the constructor uses a
                    // Field key.
                    if (((Field)selectedMenuItems.key) != Field.Return) return;
                    base.okReleaseEvent(sender, e);
                }

                /// <summary>
                /// The base initialization runs first. The navigation label, the list position and
                /// the caption are then applied on top of it.
                /// </summary>
                public override void initializeScreen()
                {
                    base.initializeScreen();

                    // The navigation label is switched on here, and valueChanged then keeps its OK
                    // label in step with the current row.
                    etrayScreen.turnNavigationLabelOn();

                    // Centers the list horizontally by subtracting half its width from half the
                    // display width. For example, an 800 wide display and a 600 wide list give 400
                    // - 300 = 100. The top edge is 110 passed through Util.scaledHeight.
                    sil.Location = new Point(Screen.getSettings().DisplaySize.Width / 2 - sil.Size.Width / 2, Util.scaledHeight(110));
                    // The caption text comes from the message table rather than a fixed string.
                    CaptionLabel.Text = getMessage("SystemInformation.Caption");

                    // Umbruch der Eintrage aktualisieren
                    sil.Current = sil.Current;
            
               }

                /// <summary>
                /// Replaces the default list control so the label/value rows are drawn as table
                /// columns.
                /// </summary>
                protected override ScrollingItemList intanziateScrollingItemList(List<KeyValuePair<Object, String>> list)
                {
                    // The key/text pairs are copied into an array and passed with the default font
                    // from the settings.
                    return new ScrollingTable(list.ToArray(), Screen.getSettings().getDefaultFont);
                }

                /// <summary>
                /// The number of rows visible at once depends on whether navigation is enabled.
                /// </summary>
                protected override int drawableLines()
                {
                    // Without navigation, three rows fit. With navigation enabled, the value drops
                    // to two.
                    if (!Screen.getSettings().NavigationEnabled)
                        return 3;

                    return 2;
                }

                /// <summary>
                /// Adds nothing to the base restore from the persisted state and simply passes it
                /// on.
                /// </summary>
                public override void initializeScreen(ScreenStatePersistenz ssp)
                {
                    base.initializeScreen(ssp);
                }

                /// <summary>
                /// Runs the base selection handling first, then updates the OK label for the newly
                /// current row.
                /// </summary>
                protected override void valueChanged(Object sender, EventArgs e)
                {
                    base.valueChanged(sender, e);

                    // OK is enabled only when the current row's key is Return, which matches the
                    // check in okReleaseEvent, so the label never offers an action that would be
                    // ignored.
                    getNavigationLabel().EnableOkLabel = (Field)sil.Current.Key == Field.Return;
                }
            }
        }
    }
}
