/*
 * Base for duty-cycle controllers. It gives the state-machine callbacks empty bodies for
 * subclasses to override and offers two events. Subclasses raise them through sendOnTimeExpired
 * and sendOffTimeExpired, which skip the call when nobody has subscribed.
 */
using System;
namespace etray_core.Testing.DutyCycle
{
    using global::DutyCycle;

    public abstract class AbstractDutyCycleController : IDutyCycleFSMController,IDutyCycleTimeout
    {
        public event EventHandler OnTimeExpired;
        public event EventHandler OffTimeExpired;
        protected virtual void sendOnTimeExpired()
        {
            if (OnTimeExpired != null)
                OnTimeExpired(this, new EventArgs());
        }

        protected virtual void sendOffTimeExpired()
        {
            if (OffTimeExpired != null)
                OffTimeExpired(this, new EventArgs());
        }
        #region IDutyCycleFSMController Members

        /// <summary>
        /// All four handlers do nothing here, and NullDutyCycleController keeps them that way.
        /// </summary>
        public virtual void handle_cancelled()
        {
        }

        public virtual void handle_off()
        {
        }

        public virtual void handle_on()
        {
        }

        public virtual void handle_waitForThumpComplete()
        {
        }

        #endregion
    }
}
