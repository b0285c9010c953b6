namespace etray_core.SheathVoltage
{
    // 3kV DC is a special case, M-103 for this unit says:
    // 
    //      Arc should appear when voltage drops from 3kV-4kV down to approximately 2kV and then
    //      remain at 2kV.  The instrument should have a sheath indicator, configured for 2kV as the 
    //      normal sheath voltage, and configured to indicate normal sheath for sheath voltages of 
    //      either 2kV +/-100V or zero +/-50V.  For sheath voltages greater than 100V or 
    //      between 50V and 1900V, configure the sheath indicator to indicate higher than normal 
    //      sheath.  For voltages less than 50V or greater than 2100V, configure the sheath indicator 
    //      to indicate lower than normal sheath. 
    public class EZT3KVDSheathVoltageLimits : SheathVoltageLimits
    {
        public override double getMaxSheathVoltage()
        {
            return 2.0d;
        }
        public override double getMinSheathVoltage()
        {
            return 2.0d;
        }
    }
}
