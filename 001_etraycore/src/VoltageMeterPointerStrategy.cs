/*
 * Supplies read-only geometry for drawing a voltage meter pointer: four divisors, a radius and a
 * half angle in degrees.
 */
namespace etray_core
{
    public interface VoltageMeterPointerStrategy
    {
        float divisorOne { get; }

        float divisorTwo { get; }

        float divisorThree { get; }

        float divisorFour { get; }

        float radius { get; }

        float halfAngleDegrees { get; }
    }
}
