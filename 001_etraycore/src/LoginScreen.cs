namespace etray_core
{
    /// <summary>
    /// Login levels, as values of Settings.LoggedInUserType, that the measuring screens compare
    /// the logged-in user with.
    /// </summary>
    public static class LoginScreen
    {
        public static class LoginType
        {
            /// <summary>
            /// The first staff level above the customer: from here on the locate screens show the
            /// calibration steps, intermediate traces and analyser debug data.
            /// </summary>
            public const Settings.LoggedInUserType LOCATE_OPERATOR = Settings.LoggedInUserType.TORTEDOR_SALE;
        }
    }
}
