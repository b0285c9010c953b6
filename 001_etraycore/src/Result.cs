using static etray_core.Const;
using etray_analyze;

namespace etray_core
{
    /**
	 * Base class of all result classes.
	 */
    public abstract class Result
    {
		/**
		 * The error number.
		 * Set this member for all exceptions that should be
		 * displayed to the user.<p>
		 */

		public volatile int ErrorNr;

        /// <summary>
        /// Abstract with a protected constructor, so a result only exists as one of the concrete
        /// result types.
        /// </summary>
        protected Result ()
        {
        }
    }
}
