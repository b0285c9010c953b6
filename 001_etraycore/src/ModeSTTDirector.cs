using System.Collections.Generic;

namespace etray_core
{
    /// <summary>
    /// Builds the Direct/ARM switching table used by the mode motor test.
    /// </summary>
    public class ModeSTTDirector
    {
        protected ModeSwitchTransitionBuilder _builder;

        public ModeSTTDirector(ModeSwitchTransitionBuilder builder)
        {
            _builder = builder;
        }

        public List<ModeSwitchTransition> make()
        {
            // Two-state cycle alternating ARM and Direct, started from None by whichever position
            // the unit reports first. Each row fires on the completion of the switch requested by
            // the row before, and requests the opposite position.
            return _builder.AddTransition(ModeSwitchTrigger.SwitchToDirectComplete, ModeSwitchState.None, ModeSwitchState.ARM, null)
                           .AddTransition(ModeSwitchTrigger.SwitchToARMComplete, ModeSwitchState.None, ModeSwitchState.Direct, null)
                           .AddTransition(ModeSwitchTrigger.SwitchToDirectComplete, ModeSwitchState.ARM, ModeSwitchState.Direct, _builder.ARMHandler)
                           .AddTransition(ModeSwitchTrigger.SwitchToARMComplete, ModeSwitchState.Direct, ModeSwitchState.ARM, _builder.DirectHandler)
                           .AddTransition(ModeSwitchTrigger.StopRequested, ModeSwitchState.None, ModeSwitchState.Stopped, null)
                           .AddTransition(ModeSwitchTrigger.StopRequested, ModeSwitchState.ARM, ModeSwitchState.Stopped, null)
                           .AddTransition(ModeSwitchTrigger.StopRequested, ModeSwitchState.Direct, ModeSwitchState.Stopped, null)
                           .Build();
        }
    }
}
