/*
 * Base screen holding its own StateEngine, which the field initializer creates before the base
 * Screen constructor runs.
 */
namespace etray_core.MeasuringMethods
{
    public abstract class StateSupportScreen : Screen
    {
        protected StateEngine stateEngine = new StateEngine();

        public StateSupportScreen(ScreenKey screenKey, System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(screenKey, size, etrayScreen)
        {
        }

        /// <summary>
        /// The default caption text is empty; subclasses override this to supply one.
        /// </summary>
        protected virtual string getCaptionLabelMessage()
        {
            return "";
        }
    }
}
