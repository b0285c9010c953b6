
/*
 * Decorates an MThumpDualAmperageLabelUpdater, which the constructor creates, by putting ">=" in
 * front of whatever amperage text it returns for a reference voltage in kV. The label therefore
 * reads as a lower bound on capability.
 */
namespace etray_core
{
    public class MThumpAmperageLabelDecorator : AmperageLabelUpdater
    {
        #region Fields

        protected AmperageLabelUpdater _amperageLabelUpdater;

        #endregion

        #region Constructor

        public MThumpAmperageLabelDecorator()
        {
            _amperageLabelUpdater =  new MThumpDualAmperageLabelUpdater();
        }
        #endregion

        #region AmperageLabelUpdater members

        public string amperageCapabilityForVoltage(double referenceVoltageKV)
        {
            return ">=" + _amperageLabelUpdater.amperageCapabilityForVoltage(referenceVoltageKV);
        }

        #endregion
    }
}
