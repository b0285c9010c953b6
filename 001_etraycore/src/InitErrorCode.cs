/*
 * None comes first, so a default InitErrorCode is None. The other values name timeouts and
 * failures in connecting, bootloader, programming, verify and speed-switch steps.
 */
namespace etray_core
{
    public enum InitErrorCode
    {
        None,
        BackendConnector,
        TimeoutVerify,
        FirmwareBootupFailedAfterUpdate,
        TimeoutDisableBootloader,
        TimeoutSendSettings,
        TimeoutSwitchToFullspeed,
        TimeoutSwitchToNominalSpeed,
        WrongResponseFromBootloader,
        TimeoutConnectToBootloader,
        TimeoutEnableBootloader,
        ProgDataFailed,
        TimeoutProgData,
        VerifyFalied,
    }
}
