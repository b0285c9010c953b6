/*
 * Reports a rising value to the client every half second, blocking the calling thread. Starting at
 * 0, it reports 0, 1, 2 and so on until the value reaches maxValue. With maxValue 3 it reports 0,
 * 1 and 2 and then returns. A maxValue of 0 or less reports nothing.
 */
using System.Threading;

namespace etray_core
{
    public class HipotChargingSimulator
    {
        private IHipotChargingSimulator hts;
        private double currentlyValue;
        private double maxValue;

        public HipotChargingSimulator(IHipotChargingSimulator client, double maxValue)
        {
            this.hts = client;
            this.maxValue = maxValue;
        }

        public void simulateCharging()
        {
            while (true)
            {
                if (this.currentlyValue >= this.maxValue)
                {
                    return;
                }

                this.hts.updateChargedValue(this.currentlyValue);

                Thread.Sleep(500);
                this.currentlyValue += 1;
            }
        }
    }
}
