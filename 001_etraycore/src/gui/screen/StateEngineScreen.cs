/*
 * Screen whose constructor creates a State with id init in a local variable.
 */
namespace etray_core.gui.screen
{
    public class StateEngineScreen : Screen
    {
        public StateEngineScreen()
        {
            State init = new State("init");
        }
    }
}
