using CanSimLib;
using Xunit;

namespace etray.tests.CanSimLib
{
    /// <summary>CanSim's own simulation thread runs the tray firmware until it is aborted.</summary>
    [Collection("SimulatedTray")]
    public class CanSimThreadTests
    {
        [Fact]
        public void TheSimulationThreadAnswersARequestWithoutPumping()
        {
            CanSim tray = new CanSim();
            tray.startSimThread();
            try
            {
                // The second request goes in after the first reply: one firmware pass answers only one.
                for (int request = 0; request < 2; request++)
                {
                    tray.tryToPutMessageIn(48, 0);              // state request
                    Assert.True(Poll.ForThreads(() => tray.getNextMessageOutId() == SimulatedTray.SI_STATE));
                }
            }
            finally
            {
                tray.abortSimThread();
            }
        }
    }
}
