/*
 * Exposes the application settings: operating system and run mode, display size and fonts, file
 * paths, measurement values such as ADC offset, zero point and rate, unit and user options, and a
 * translator. Most properties can be read and written. store() is the only method, and every other
 * member is a property.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;

using System.Security.Cryptography;

using etray_core.Capture;

namespace etray_core
{
    public interface ISettings
    {
        Settings.OperatingSystem OS { get; }

        Settings.PicoComType PicoComModuleType { get; set; }

        Settings.RunMode DefaultRunMode { get; set; }

        Size DisplaySize { get; set; }

        /// <summary>
        /// Read-only, like OS, GraphicScale and the paths below, so callers cannot set it through
        /// this interface.
        /// </summary>
        int TdrRangeSize { get; }

        double MAX_TRACE_TIME_USEC { get; }

        SizeF GraphicScale { get; }

        string LanguagePath { get; }

        string InstructionsPath { get; }

        string CableListPath { get; }

        string SelectedInstructionFile { get; set; }

        string SelectedCableListFile { get; set; }

        string DefaultInstructionFile { get; }

        double ADCOffset { get; set; }

        int FaultDelaySamples { get; set; }

        string SerialNumber { get; set; }

        double ZeroPoint { get; set; }

        double DefaultRate { get; set; }
        byte Delaytime { get; set; }

        double SheathVoltage { get; set; }

        bool ContinuousTest { get; set; }

        bool SimulateBackend { get; set; }

        bool LogCANMessages { get; set; }

        Settings.MeasuringUnit MeasuringUnitLength { get; set; }

        Settings.DefaultMode DefaultUserMode { get; set; }

        Settings.RateFactor RateUnit { get; set; }

        bool LogoEnabled { get; set; }

        bool NavigationEnabled { get; set; }

        Settings.LoggedInUserType LoggedInUser { get; set; }

        Settings.UnitMode CurrentUnitMode { get; set; }

        string CustomerPassword { get; set; }

        /// <summary>
        /// Five fonts of graded sizes, all read-only, so callers can use them but cannot replace
        /// them here.
        /// </summary>
        Font getBigFont { get; }
        Font getDefaultFont { get; }
        Font getInfoFont { get; }
        Font getSmallFont { get; }
        Font getMiniFont { get; }

        LanguageTranslator Translator { get; }

        OptionAccessConfig LocateOptionConfig { get; set; }

        /// <summary>
        /// UnitSettings is read-only, while ChangedUnitSettings below has the same UnitConfig type
        /// and is settable. This gives a separate slot for changed unit values.
        /// </summary>
        Settings.UnitConfig UnitSettings { get; }

        Settings.UnitConfig ChangedUnitSettings { get; set; }

        Settings.SpecialCharacterCode SpecialCharacterCodes { get; }
        
        void store();
    }
}
