using System;
using etray_core;
using Xunit;

namespace etray.tests.Core
{
    [Collection(CoreSettings.Name)]
    public class LengthConverterTests
    {
        private static LengthConverter Converter(Settings.MeasuringUnit unit, Settings.RateFactor rate, double cableVelocity)
        {
            Settings s = CoreSettings.Fresh(Const.UnitType.UN_SmartThump_V2, 20, 20, 16);
            s.MeasuringUnitLength = unit;
            s.RateUnit = rate;
            Memory.getInstance().CableVelocityValue = cableVelocity;
            return new LengthConverter();
        }

        [Fact]
        public void TravelTimeShowsAsDistanceInTheUsersUnit()
        {
            // V/2 = 80 m/µs: 1 µs to the reflection and back is 80 m
            Assert.Equal("80.0m", Converter(Settings.MeasuringUnit.Meter, Settings.RateFactor.VF, 80).valueToString(1.0));
            Assert.Equal("262ft", Converter(Settings.MeasuringUnit.Feet, Settings.RateFactor.VF, 80).valueToString(1.0));
            // NVP 0.5: half the speed of light, halved again for out and back
            Assert.Equal("75.0m", Converter(Settings.MeasuringUnit.Meter, Settings.RateFactor.NVP, 0.5).valueToString(1.0));
            // time is shown as it is, whatever the velocity
            Assert.Equal("1.00\u00B5s", Converter(Settings.MeasuringUnit.Time, Settings.RateFactor.VF, 80).valueToString(1.0));
        }

        [Fact]
        public void VelocityShowsInTheUsersUnitAndAHeldKeyStepsFaster()
        {
            Assert.Equal("328ft", Converter(Settings.MeasuringUnit.Feet, Settings.RateFactor.VF, 80).rateFactorValueToString(100));

            // a single press steps finely; presses in quick succession (a held key) take the large step
            LengthConverter nvp = Converter(Settings.MeasuringUnit.Meter, Settings.RateFactor.NVP, 0.5);
            Assert.Equal(Const.NVP_SmallStepWidth, nvp.StepRateFactorValue);
            Assert.Equal(Const.NVP_StepWidth, nvp.StepRateFactorValue);
        }
    }
}
