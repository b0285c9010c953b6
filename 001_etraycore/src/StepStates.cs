/*
 * Defines three State subclasses. PrevState and NextState only pass their constructors through to
 * State and add no behavior of their own, so they differ from State only by type. ForwardState
 * leaves itself as soon as it is in: its In callback calls performNext, so check() moves on to the
 * next state within the same call.
 */
using System;

namespace etray_core
{
    public class PrevState : State
    {
        public PrevState(String id)
            : base(id)
        {
        }

        public PrevState(String id, enterState enterState)
            : base(id, enterState)
        {
        }

        public PrevState(String id, inState inState)
            : base(id, inState)
        {
        }

        public PrevState(String id, leaveState leaveState)
            : base(id, leaveState)
        {
        }

        public PrevState(String id, enterState enterState, inState inState, leaveState leaveState)
            : base(id, enterState, inState, leaveState)
        {
        }

        public PrevState(String id, enterState enterState, leaveState leaveState)
            : base(id, enterState, leaveState)
        {
        }
    }

    public class NextState : State
    {
        public NextState(String id)
            : base(id)
        {
        }

        public NextState(String id, enterState enterState)
            : base(id, enterState)
        {
        }

        public NextState(String id, inState inState)
            : base(id, inState)
        {
        }

        public NextState(String id, leaveState leaveState)
            : base(id, leaveState)
        {
        }

        public NextState(String id, enterState enterState, inState inState, leaveState leaveState)
            : base(id, enterState, inState, leaveState)
        {
        }

        public NextState(String id, enterState enterState, leaveState leaveState)
            : base(id, enterState, leaveState)
        {
        }
    }

    public class ForwardState : State
    {
        public static readonly String NEXT = "NEXT";
        public static readonly String BACK = "BACK";
        public static readonly String CANCEL = "CANCEL";
        public static readonly String RETRY = "RETRY";


        /// <summary>
        /// StateEngine ignores the NEXT returned here; what moves on is performNext, which follows
        /// the current state's parameterless getTransition(). nextState is registered through
        /// addNextState below.
        /// </summary>
        public ForwardState(String id, State nextState)
            : base(id, new inState(delegate(InStateArgs isa)
            {
                isa.StateEngine.performNext();
                return Transition.TransitionState.NEXT;
            }))
        {
            addNextState(nextState);
        }
    }
}
