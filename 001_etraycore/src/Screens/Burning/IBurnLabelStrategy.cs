namespace etray_core.Screens.Burning
{
    /// <summary>
    /// The caption and text labels a burn test screen shows; each burn screen style builds its
    /// own set.
    /// </summary>
    public interface IBurnLabelStrategy
    {
        TextLabel CaptionLabel { get; }
        TextLabel Information { get; }
        TextLabel InformationSecond { get; }
        TextLabel Current { get; }
        TextLabel Voltage { get; }
        TextLabel Resistor { get; }
    }
}
