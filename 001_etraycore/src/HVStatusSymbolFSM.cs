/*
 * Tracks which high-voltage status symbol is shown and raises Live, Grounded or Hidden only when
 * that symbol changes. Callers pass each new HV state and a visibility flag to trigger. The
 * grounded states and the live states each collapse to one symbol, so repeated states within a
 * group raise nothing. The symbol starts from the value passed to the constructor, and subscribers
 * learn of changes only through the three events.
 */
using System;

namespace etray_core
{
    public class HVStatusSymbolFSM
    {

        /// <summary>
        /// Set before the matching event is raised in every branch of trigger.
        /// </summary>
        protected HVStatusSymbolState _currentState;

        public event EventHandler Live;
        public event EventHandler Grounded;
        public event EventHandler Hidden;

        public HVStatusSymbolFSM(HVStatusSymbolState initState)
        {
            _currentState = initState;
        }


        /// <summary>
        /// Hiding takes priority over hvstate; once Hidden, a later call with isHidden false can
        /// move the symbol straight to Live or Grounded.
        /// </summary>
        public void trigger(Const.HVState hvstate, bool isHidden)
        {
            // When the symbol is already Hidden and still hidden, neither branch runs, so no event
            // repeats and hvstate is ignored.
            if (isHidden && (_currentState != HVStatusSymbolState.Hidden))
            {
                _currentState = HVStatusSymbolState.Hidden;
                OnHidden();
            }
            else if (!isHidden)
            {
                // An HV state outside the listed cases changes nothing.
                switch (hvstate)
                {
                    case Const.HVState.ST_HVOFF:
                    case Const.HVState.ST_HVENABLED:
                    case Const.HVState.ST_HVREADY:
                    case Const.HVState.ST_HVOFF_TDR:
                        // Live, None or Hidden move to Grounded, and repeated grounded states
                        // raise no duplicate event.
                        switch (_currentState)
                        {
                            case HVStatusSymbolState.Live:
                            case HVStatusSymbolState.None:
                            case HVStatusSymbolState.Hidden:
                                _currentState = HVStatusSymbolState.Grounded;
                                OnGrounded();
                                break;
                        }
                        break;

                    case Const.HVState.ST_HVON_DISCHARGED:
                    case Const.HVState.ST_HVON:
                    case Const.HVState.ST_DISCHARGING:
                    case Const.HVState.ST_HVON_DISCHARGING:
                        // None, Grounded or Hidden move to Live; repeated live states raise no
                        // duplicate event.
                        switch (_currentState)
                        {

                            case HVStatusSymbolState.None:
                            case HVStatusSymbolState.Grounded:
                            case HVStatusSymbolState.Hidden:
                                _currentState = HVStatusSymbolState.Live;
                                OnHVLive();
                                break;
                        }
                        break;

                    // Malfunction and danger states keep the current symbol and raise no event.
                    case Const.HVState.ST_MALFUNCTION:
                    case Const.HVState.ST_DANGER:
                        break;
                }
            }

        }

        protected void OnHVLive()
        {
            // Copying the delegate before the null check avoids invoking a handler list that
            // another thread empties in between.
            EventHandler live = this.Live;

            if (live != null)
            {
                live(this, new EventArgs());
            }
        }

        protected void OnGrounded()
        {
            EventHandler grounded = this.Grounded;

            if (grounded != null)
            {
                grounded(this, new EventArgs());
            }
        }

        protected void OnHidden()
        {
            EventHandler hidden = this.Hidden;

            if (hidden != null)
            {
                hidden(this, new EventArgs());
            }
        }

    }
}
