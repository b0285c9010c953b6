namespace etray_core
{
    /// <summary>
    /// Works out the default ICE view width in samples for the capture board in use.
    /// </summary>
    public interface IDefaultICEViewPosWidthStrategy
    {
        double calculateDefaultICEViewPosWidth();
    }
}
