namespace etray_core
{
    /// <summary>
    /// Steps of the HardwareController start-up and firmware update state machine. UNDEFINED is
    /// the first member, so a new controller starts there and waits for the CAN bridge.
    /// </summary>
    public enum HardwareState
    {
        UNDEFINED = 0,
        ConnectToFirmware,
        SettingsSent,
        SwitchCANBusToFullspeed,
        SwitchCANBusToNominalSpeed,
        ResetPerformed,
        SetupConnectToFirmware,
        INIT_OK,
        INIT_ERROR,
        FIRMWARE_UPDATE_REQUIRED,
        EnableBootloader,
        StartBootloader,
        ConnectToBootloader,
        DisableBootloader,
        Program,
        Verify,
        Verify_SwitchToUpper64K,
        Verify_ConfirmSwitchToUpper64K
    }
}
