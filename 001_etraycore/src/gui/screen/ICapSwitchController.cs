/*
 * Handler contract for switching the cap switch to series, parallel or burn.
 */
namespace etray_core.gui.screen
{
    public interface ICapSwitchController
    {
        void handle_switchToSeries();

        void handle_switchToParallel();

        void handle_switchToBurn();
    }
}
