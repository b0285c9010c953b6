/*
 * Contract for installing and removing a handler, through setHandler and resetHandler.
 */
using etray_core.StateMachines;

namespace etray_core.StateMachines
{
    public interface IOneShotController
    {
        void setHandler();

        void resetHandler();
    }
}
