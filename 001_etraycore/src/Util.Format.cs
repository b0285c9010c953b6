using System;
using System.Text;

namespace etray_core
{
    public static partial class Util
    {
        /// <summary>
        /// Display texts of unit types, cable velocities, delay times and firmware versions.
        /// </summary>
        public static class Format
        {
            /// <summary>
            /// Display name of a unit type, taken from the enum name: UN_EZThump_V2 gives
            /// "EZThump V2"; UN_NONE gives "-".
            /// </summary>
            public static string formatUnitTypeName(Const.UnitType unitType)
            {
                if (unitType == Const.UnitType.UN_NONE)
                {
                    return "-";
                }
                string name = unitType.ToString();
                if (name.StartsWith("UN_"))
                {
                    name = name.Substring(3);
                }
                return name.Replace('_', ' ');
            }

            /// <summary>
            /// Variant of a unit: its voltage, the thumping voltage where it differs and the
            /// surge energy, e.g. "30 kV / 25 kV, 1600 J".
            /// </summary>
            public static string formatUnitSubTypeName(Const.UnitType unitType, int voltageKV, int thumpVoltageKV, int capacitorJoules)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("{0} kV", voltageKV);
                if (thumpVoltageKV > 0 && thumpVoltageKV != voltageKV)
                {
                    sb.AppendFormat(" / {0} kV", thumpVoltageKV);
                }
                if (capacitorJoules > 0 && PossibleHardwareConfigurations.isCapacitorNeeded(unitType))
                {
                    sb.AppendFormat(", {0} J", capacitorJoules);
                }
                return sb.ToString();
            }

            /// <summary>
            /// Cable velocity V/2 (stored in m/µs) in the length unit of the user: "80.0 m/µs" or
            /// "262.5 ft/µs". The time unit shows metres.
            /// </summary>
            public static string formatCableVelocityInLengthPerMicroSeconds(double metersPerMicrosecond, Settings.MeasuringUnit measuringUnit)
            {
                double value = metersPerMicrosecond;
                string length = "m";
                if (measuringUnit == Settings.MeasuringUnit.Feet)
                {
                    value *= Const.FeetPerMeter;
                    length = "ft";
                }
                return string.Format("{0:0.0} {1}/{2}s", value, length, micro());
            }

            /// <summary>
            /// Cable velocity as NVP (share of the speed of light), which has no length unit:
            /// "0.531".
            /// </summary>
            public static string formatCableVelocityInNVP(double nvp, Settings.MeasuringUnit measuringUnit)
            {
                return nvp.ToString("0.000");
            }

            /// <summary>
            /// Delay time of an index into Const.Delaytime_Values; an index out of range is
            /// clamped to the table.
            /// </summary>
            public static string formatDelayTime(byte delayTimeIndex)
            {
                int index = Math.Min(delayTimeIndex, Const.Delaytime_Values.Length - 1);
                return Const.Delaytime_Values[index].ToString();
            }

            /// <summary>
            /// Version and release of a firmware file name such as "firmware_v3.12.hex" (gives
            /// "3" and "12"); both are null when the name does not follow that pattern.
            /// </summary>
            public static bool getFWInfoFromFilename(string fileName, out string major, out string minor)
            {
                major = null;
                minor = null;
                if (fileName == null
                    || !fileName.StartsWith(Const.STR_HEXFILE_BASENAME, StringComparison.OrdinalIgnoreCase)
                    || !fileName.EndsWith(Const.STR_HEXFILE_FILENAME_EXT, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                string versionPart = fileName.Substring(Const.STR_HEXFILE_BASENAME.Length,
                    fileName.Length - Const.STR_HEXFILE_BASENAME.Length - Const.STR_HEXFILE_FILENAME_EXT.Length);
                string[] parts = versionPart.Split('.');
                if (parts.Length != 2)
                {
                    return false;
                }
                major = parts[0];
                minor = parts[1];
                return true;
            }

            /// <summary>
            /// The micro sign in the code the display font uses for it.
            /// </summary>
            private static char micro()
            {
                return Convert.ToChar(SettingsSingleton.getInstance().SpecialCharacterCodes.Micro);
            }
        }
    }
}
