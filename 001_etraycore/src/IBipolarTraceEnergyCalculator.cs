using System.Collections.Generic;

namespace etray_core
{
    /// <summary>
    /// Reduces a bipolar (zero-centred) trace to one energy figure.
    /// </summary>
    public interface IBipolarTraceEnergyCalculator
    {
        uint calculateEnergy(List<int> bipolarTraceData);
    }
}
