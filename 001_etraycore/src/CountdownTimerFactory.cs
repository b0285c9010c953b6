namespace etray_core
{
    public class CountdownTimerFactory
    {
        /// <summary>
        /// The burn ARM charging step counts down the configured burn ARM timeout. Screens
        /// without a timeout get null, which callers must handle.
        /// </summary>
        public static CountdownTimer create(ScreenKey screenKey)
        {
            switch (screenKey)
            {
                case ScreenKey.BurnARMChargingScreen:
                case ScreenKey.BurnARMScreen:
                    return new CountdownTimer(SettingsSingleton.getInstance().UnitSettings.BurnARMTimeoutMinutes * 60);
            }
            return null;
        }
    }
}
