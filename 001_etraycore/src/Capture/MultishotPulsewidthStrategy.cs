/*
 * Maps a sample count to a pulsewidth code from 1 to 5, with thresholds that double at each step.
 * For example, 5000 samples fails the 8000 test, passes the 4000 test and returns 3.
 */
namespace etray_core.Capture {

    public class MultishotPulsewidthStrategy: IPulsewidthStrategy {

        public byte recommendPulsewidthForRange(int samples) {
            if (samples >= 16000) {
                return 5;
            }
            if (samples >= 8000) {
                return 4;
            }
            if (samples >= 4000) {
                return 3;
            }
            if (samples >= 2000) {
                return 2;
            }

            return 1;
        }
    }

}
