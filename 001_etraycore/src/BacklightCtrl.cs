using System;
using Microsoft.Win32;

namespace etray_core
{
    /// <summary>
    /// Drives the display backlight from the settings (BacklightContrast, BacklightTimeout). The
    /// backlight driver takes its values from the ControlPanel\Backlight registry key: on()
    /// applies the selected contrast as brightness, safeRegistry() stores contrast and timeout as
    /// the values the driver starts with.
    /// </summary>
    public class BacklightCtrl
    {
        private const string BACKLIGHT_KEY = @"HKEY_CURRENT_USER\ControlPanel\Backlight";

        private static readonly object m_Lock = new object();
        private static BacklightCtrl m_Instance = null;

        /// <summary>
        /// Contrast index last applied by on(), -1 before the first call.
        /// </summary>
        private int appliedContrast = -1;

        /// <summary>
        /// Brightness and timeout last stored by safeRegistry(), -1 before the first call.
        /// </summary>
        private int storedBrightness = -1;
        private int storedTimeoutSeconds = -1;

        public static BacklightCtrl getInstance()
        {
            if (m_Instance == null)
            {
                lock (m_Lock)
                {
                    if (m_Instance == null)
                    {
                        m_Instance = new BacklightCtrl();
                    }
                }
            }
            return m_Instance;
        }

        /// <summary>
        /// Switches the backlight on at the contrast selected in the settings. The driver is only
        /// written when the contrast changed since the last call, or when force is set.
        /// </summary>
        public void on(bool force)
        {
            int contrast = SettingsSingleton.getInstance().BacklightContrast;
            lock (m_Lock)
            {
                if (!force && contrast == appliedContrast)
                {
                    return;
                }
                if (writeValue("Brightness", brightnessPercent(contrast)))
                {
                    appliedContrast = contrast;
                }
            }
        }

        /// <summary>
        /// Stores the selected contrast and backlight timeout for the driver, so they hold after a
        /// restart. Unchanged values are not written again unless force is set.
        /// </summary>
        public void safeRegistry(bool force)
        {
            Settings settings = SettingsSingleton.getInstance();
            int brightness = brightnessPercent(settings.BacklightContrast);
            int timeoutSeconds = settings.BacklightTimeout * 60;
            lock (m_Lock)
            {
                if (!force && brightness == storedBrightness && timeoutSeconds == storedTimeoutSeconds)
                {
                    return;
                }
                if (writeValue("BattBrightness", brightness) && writeValue("ACBrightness", brightness)
                    && writeValue("BattTimeout", timeoutSeconds) && writeValue("ACTimeout", timeoutSeconds))
                {
                    storedBrightness = brightness;
                    storedTimeoutSeconds = timeoutSeconds;
                }
            }
        }

        /// <summary>
        /// Const.SelectableBacklightContrast runs from the brightest (index 0) to the darkest
        /// entry; with three entries the brightness is 100, 66 and 33 percent.
        /// </summary>
        private static int brightnessPercent(int contrastIndex)
        {
            int steps = Const.SelectableBacklightContrast.Length;
            int index = Math.Max(0, Math.Min(contrastIndex, steps - 1));
            return 100 * (steps - index) / steps;
        }

        private static bool writeValue(string name, int value)
        {
            try
            {
                Registry.SetValue(BACKLIGHT_KEY, name, value, RegistryValueKind.DWord);
                return true;
            }
            catch (Exception e)
            {
                TraceMonitor.LogException(e);
                return false;
            }
        }
    }
}
