namespace etray_core
{
    /// <summary>
    /// User levels, as values of Settings.LoggedInUserType, used by the ICE screens.
    /// </summary>
    public static class UserType
    {
        /// <summary>
        /// The inspection level: service users and above see internal values such as the gain
        /// index.
        /// </summary>
        public const Settings.LoggedInUserType Pfoertner = Settings.LoggedInUserType.TORTEDOR_SERVICE;
    }
}
