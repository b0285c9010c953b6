/*
 * Supplies a fixed default view position of 5 and ignores the mock rate factor it is given.
 */
namespace etray_core.Capture {

    public class AutomaticDefaultViewPosStrategy: IDefaultViewPosStrategy {

        #region IDefaultViewPosStrategy implementation
        public double calculateDefaultViewPosViewTimeUSec(double mockRateFactor) {
            return 5;
        }
        #endregion
    }
}
