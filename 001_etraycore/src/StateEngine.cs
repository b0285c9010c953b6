/*
 * Runs a finite state machine that advances in steps: setStartState picks the first state, a
 * performTo method requests a move, and repeated check() calls carry it out. A move runs the old
 * state's Leave callback, then the Transition's Start, Execute and End callbacks, then the new
 * state's Enter and In callbacks; a null callback counts as done. A callback that does not return
 * NEXT makes check() return, and the next check() calls it again with the Run count of its args
 * raised, so slow work can span many calls. The args also carry the start tick and the engine, so
 * callbacks can request moves themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;


// defines a finite state machine that could check the state by call the check() function
namespace etray_core
{
    /// <summary>
    /// A directed edge between two states with three optional callbacks, which StateEngine.check()
    /// runs in the order Start, Execute, End; each one is called again on later check() calls until
    /// it returns NEXT.
    /// </summary>
    public class Transition
    {
        /// <summary>
        /// Result of a Start, Execute, End, Enter or Leave callback: the engine compares only
        /// against NEXT, so NONE and AGAIN both make check() return and call the same callback
        /// again on the next check().
        /// </summary>
        public enum TransitionState
        {
            NONE, AGAIN, NEXT
        }


        private State fromState;
        private State toState;

        public delegate TransitionState startTransition(TransitionArgs ta);
        public delegate TransitionState executeTransition(TransitionArgs ta);
        public delegate TransitionState endTransition(TransitionArgs ta);

        /// <summary>
        /// The engine moves to this state when the End phase finishes, and it also becomes ToState
        /// and GoTo in the args.
        /// </summary>
        public State DestinationState
        {
            get
            {
                return toState;
            }
        }

        public startTransition Start { get; set; }
        public executeTransition Execute { get; set; }
        public endTransition End { get; set; }

        public Transition(State fromState, State toState)
        {
            this.fromState = fromState;
            this.toState = toState;
        }

        /// <summary>
        /// Any of the three callbacks may be null; the engine then treats that phase as already
        /// finished and goes on within the same check() call.
        /// </summary>
        public Transition(State fromState, State toState, startTransition start, executeTransition execute, endTransition end) : this (fromState, toState)
        {
            Start = start;
            Execute = execute; 
            End = end;
        }

        /// <summary>
        /// Drops every reference so the states and the delegates, with whatever their closures
        /// capture, can be collected; running this transition afterwards would hand the engine a
        /// null destination.
        /// </summary>
        public void dispose() {
            fromState = null;
            toState = null;
            Start = null;
            Execute = null;
            End = null;
        }
    }

    /// <summary>
    /// Common data for every callback: Since holds DateTime.Now.Ticks from when the phase started
    /// (one tick is 100 ns, so 10,000,000 ticks is 1 s), Run counts the repeat calls of the same
    /// callback, and StateEngine lets the callback request a new move.
    /// </summary>
    public class ChangeArgs
    {
        public Int64 Since { get; set; }
        public Int32 Run { get; set; }
        /// <summary>
        /// True on the first call of a callback in a phase, because the engine starts each phase
        /// with Run 0 and raises it for every repeat.
        /// </summary>
        public Boolean isFirstRun { get { return Run == 0; } }
        public StateEngine StateEngine { get; set; }
        
    }

    /// <summary>
    /// One object serves a transition's Start, Execute and End; Run and Since are reset each time a
    /// phase returns NEXT, so every phase starts counting from 0.
    /// </summary>
    public class TransitionArgs : ChangeArgs
    {
        public State FromState { get; set; }
        public State ToState { get; set; }

    }

    /// <summary>
    /// ComeFrom is the state the engine left on the way here, or null for a start state.
    /// </summary>
    public class EnterStateArgs : ChangeArgs
    {
        public State ComeFrom { get; set; }
        public State EnteringState { get; set; }
  
    }

    /// <summary>
    /// Built on the first In call after entering a state and kept until the state is left, so Run
    /// counts every check() spent in the state.
    /// </summary>
    public class InStateArgs : ChangeArgs
    {
        public State PrevState { get; set; }
        public State State { get; set; }
    }

    /// <summary>
    /// GoTo is the destination of the pending transition, known before the transition itself
    /// starts.
    /// </summary>
    public class LeaveStateArgs : ChangeArgs
    {
        public State LeavingState { get; set; }
        public State GoTo { get; set; }
    }


    public class StateEngine
    {
        /// <summary>
        /// The window and its list are static, so every engine instance writes into the same
        /// window.
        /// </summary>
        private static Form dlg = null;
        private static ListBox lb = null;

        public delegate void log(String message);
        public log Log { get; set; }

        /// <summary>
        /// Log is optional; while it is null, messages are dropped without error.
        /// </summary>
        private void writeToLog(string str)
        {
            if (Log != null)
            {
                Log(str);
            }
        }

        /// <summary>
        /// Shows the requested transition and the states two steps beyond it; only on non-WinCE
        /// devices and only for the TORTEDOR_SERVICE user.
        /// </summary>
        public void printStateMachine(State performTo, String justShowTransitions)
        {
            if (Util.isWinCEDevice())
                return;

            if (SettingsSingleton.getInstance().LoggedInUser != Settings.LoggedInUserType.TORTEDOR_SERVICE)
                return;


            // The form is built once per window lifetime; later calls only add lines to the
            // existing list.
            if (dlg == null)
            {
                dlg = new Form();

                dlg.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
                dlg.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
                dlg.AutoScroll = true;
                dlg.ClientSize = new System.Drawing.Size(300, 800);
                dlg.Location = new System.Drawing.Point(0, 0);
                // 
                // lb
                // 
                lb = new System.Windows.Forms.ListBox();
                lb.Location = new System.Drawing.Point(0, 0);
                lb.Name = "lb";
                lb.Size = dlg.ClientSize;
                lb.Dock = System.Windows.Forms.DockStyle.Fill;

                // Clearing dlg on close makes the next call build a fresh form and list instead of
                // showing a disposed one.
                dlg.Closed += (obj, args) =>
                {
                    dlg = null;
                };


                dlg.Controls.Add(lb);
                dlg.ResumeLayout(false);
            }
            // The window only shows the transitions: the keys stay with the form that had them.
            Form active = Form.ActiveForm;
            dlg.Show();
            if (active != null) active.Focus();

            // Without explicit text, lists the target and two levels of its transitionMap: each
            // successor and, indented further, that successor's own successors; a target A whose
            // successor B leads to C and D gives a header line, "---> B", then "---> C" and "--->
            // D".
            if (justShowTransitions == null)
            {

                lb.Items.Add(string.Format("====================================================="));
                lb.Items.Add(string.Format("Perform to {0} {1}", performTo.Id, (performTo.Alias != null ? "(" + performTo.Alias + ")" : "")));

                foreach (State next in performTo.transitionMap.Keys)
                {
                    if (next.Id == "actionStep")
                    {
                        lb.Items.Add(string.Format("  ---> {0}", next.Id));
                    }
                    else
                    {
                        lb.Items.Add(string.Format("  ---> {0}", next.Id));
                    }

                    foreach (State end in next.transitionMap.Keys)
                    {
                        lb.Items.Add(string.Format("           ---> {0}", end.Id));
                    }
                }
            }
            else
            {
                lb.Items.Add(justShowTransitions);
            }

            // Selecting the last item scrolls the list to the newest line.
            lb.SelectedIndex = lb.Items.Count - 1;
        }

        private List<State> possibleStates = new List<State>();

        /// <summary>
        /// Registers a state and throws on a clash: a state already in the list by List.Contains,
        /// or a new alias equal to an existing state's Id or Alias; with "idle" registered as an
        /// Id, adding a state whose Alias is "idle" throws. Only the new state's alias is compared
        /// against the list, not its Id.
        /// </summary>
        public void addPossibleState(State state)
        {
            if (possibleStates.Contains(state))
            {
                throw new Exception("State not unique!");
            }

            // check if an alias has an other state
            if (state.Alias != null)
            {
                foreach (State s in possibleStates)
                {
                    if (s.Id.Equals(state.Alias))
                    {
                        throw new Exception("State not unique! State " + state.Id + " used the same id as alias than " + s.Id);
                    }

                    if ((s.Alias != null) && (s.Alias.Equals(state.Alias)))
                    {
                        throw new Exception("State not unique! State " + state.Id + " used the same alias as alias than " + s.Id);
                    }
                }
            }

            possibleStates.Add(state);
        }

        /// <summary>
        /// Phases of a move: check() walks STATE_LEAVE, TRANSITION_START, TRANSITION_EXECUTE,
        /// TRANSITION_END and STATE_ENTER, then settles in STATE_IN. UNDEFINIED is the field's
        /// default value before setStartState or performTo, and check() throws on it.
        /// </summary>
        private enum InnerState
        {
            UNDEFINIED, TRANSITION_START, TRANSITION_EXECUTE, TRANSITION_END, STATE_ENTER, STATE_IN, STATE_LEAVE
        }

        private InnerState state;
        private State currentState;
        /// <summary>
        /// The state left by the latest move; it becomes ComeFrom and PrevState of the next state's
        /// args.
        /// </summary>
        private State lastState;

        /// <summary>
        /// The requested transition and its args, set by performTo and read by the leave and
        /// transition phases.
        /// </summary>
        private Transition currentTransition = null;
        private TransitionArgs currentTransitionArgs = null;
        /// <summary>
        /// These stay null between phases; null tells check() that the callback is about to run for
        /// the first time, so a fresh args object with Run 0 is built.
        /// </summary>
        private EnterStateArgs enterStateArgs = null;
        private InStateArgs inStateArgs = null; 
        private LeaveStateArgs leaveStateArgs = null; 
      

        /// <summary>
        /// Set once check() has caught an exception; the loop condition then stays false, so every
        /// later check() returns at once.
        /// </summary>
        private Boolean errorOccured = false;
        /// <summary>
        /// Each state is appended when its leave phase finishes, so the list holds the left states
        /// in order.
        /// </summary>
        private List<State> stateHistory = new List<State>();
               
        /// <summary>
        /// Requests a move along the transition that currentState.getTransition returns for the
        /// destination, so setStartState must have run first. Only the transition and its args are
        /// prepared here and the phase becomes STATE_LEAVE; the callbacks run on later check()
        /// calls, or at once when this is called from an In callback inside check().
        /// </summary>
        public void performTo(State destinationState)
        {
            printStateMachine(destinationState, null);

            currentTransition = currentState.getTransition(destinationState);
            currentTransitionArgs = new TransitionArgs();
            currentTransitionArgs.StateEngine = this;
            currentTransitionArgs.FromState = currentState;
            currentTransitionArgs.ToState = currentTransition.DestinationState;
            currentTransitionArgs.Since = DateTime.Now.Ticks;
            currentTransitionArgs.Run = 0;

            state = InnerState.STATE_LEAVE;
        }


        /// <summary>
        /// Like performTo(State) but with a caller-supplied transition; when one is given, the move
        /// goes to its DestinationState and destinationState is only printed. With null, an empty
        /// Transition without callbacks is built, so the three transition phases pass straight
        /// through in one check() call.
        /// </summary>
        public void performTo(State destinationState, Transition transition)
        {
            printStateMachine(destinationState, null);

            currentTransition = (transition != null) ? transition : new Transition(currentState, destinationState); // none is a inner empty transition ...
            currentTransitionArgs = new TransitionArgs();
            currentTransitionArgs.StateEngine = this;
            currentTransitionArgs.FromState = currentState;
            currentTransitionArgs.ToState = currentTransition.DestinationState;
            currentTransitionArgs.Since = DateTime.Now.Ticks;
            currentTransitionArgs.Run = 0;

            state = InnerState.STATE_LEAVE;
        }


        /// <summary>
        /// The old state's Leave and the new state's Enter and In still run; only the transition
        /// callbacks are absent.
        /// </summary>
        public void performToByEmptyTransition(State destinationState)
        {
            performTo(destinationState, null);
        }

        /// <summary>
        /// Finds the transition by its string key on the current state, then resolves it again
        /// through performTo(State) by its destination.
        /// </summary>
        public void performTo(String destinationState)
        {
            performTo(currentState.getTransition(destinationState).DestinationState);
        }
        /// <summary>
        /// Follows the transition that the current state's parameterless getTransition returns;
        /// ForwardState relies on this from its In callback.
        /// </summary>
        public void performNext()
        {
            performTo(currentState.getTransition().DestinationState);
        }

        public State getNextState()
        {
            if (currentTransition == null)
                return null;

            return null;
        }


        /// <summary>
        /// Puts the start state straight into STATE_IN, so its Enter callback never runs and the
        /// first check() calls its In callback with PrevState null.
        /// </summary>
        public void setStartState(State startState)
        {
            this.currentState = startState;
            this.state = InnerState.STATE_IN;
        }

        /// <summary>
        /// Runs as many phases as possible in one call: each case either sets the next phase and
        /// breaks to loop again, or returns to wait for the next call. A call ends in STATE_IN when
        /// there is no In callback or when the In callback requests no move. Exceptions are wrapped
        /// with the current state and phase, and they stop the engine for good.
        /// </summary>
        public void check() 
        {
            try
            {
                while (!errorOccured)
                {
                    switch (this.State)
                    {
                        case InnerState.STATE_ENTER:
                            {
                                if (currentState.Enter == null)
                                {
                                    this.State = InnerState.STATE_IN;
                                    enterStateArgs = null;
                                }
                                else
                                {
                                    // The args survive between calls, so a waiting Enter callback
                                    // keeps ComeFrom and the Since of its first call; a first call
                                    // sees Run 0, and after an AGAIN the next call sees Run 1.
                                    if (enterStateArgs == null)
                                    {
                                        enterStateArgs = new EnterStateArgs();
                                        enterStateArgs.Run = 0;
                                        enterStateArgs.Since = DateTime.Now.Ticks;
                                        enterStateArgs.ComeFrom = lastState;
                                        enterStateArgs.EnteringState = currentState;
                                        enterStateArgs.StateEngine = this;
                                    }
                                    else
                                    {
                                        enterStateArgs.Run += 1;
                                    }

                                    if (currentState.Enter(enterStateArgs) == Transition.TransitionState.NEXT) // next is going in the next state ...
                                    {
                                        this.State = InnerState.STATE_IN;
                                        enterStateArgs = null;
                                    }
                                    else
                                    {
                                        return; // return by intention!!
                                    }
                                }
                                break;
                            }
                        case InnerState.STATE_IN:
                            {
                                // Without an In callback the state rests here until a performTo
                                // from outside sets STATE_LEAVE.
                                if (currentState.In == null)
                                {
                                    return; // return by intention!!
                                }
                                else 
                                {
                                    if (inStateArgs == null)
                                    {
                                        inStateArgs = new InStateArgs();
                                        inStateArgs.PrevState = lastState;
                                        inStateArgs.Run = 0;
                                        inStateArgs.Since = DateTime.Now.Ticks;
                                        inStateArgs.State = currentState;
                                        inStateArgs.StateEngine = this;
                                    }
                                    else
                                    {
                                        inStateArgs.Run += 1;
                                    }

                                    // The return value of In is ignored; the only way out is a
                                    // performTo call inside the callback, which sets the
                                    // STATE_LEAVE phase tested below.
                                    currentState.In(inStateArgs); // are not able to leave state machine - not yet!

                                    if (this.State == InnerState.STATE_LEAVE)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        // No move requested: wait for the next check();
                                        // inStateArgs is kept, so Run keeps counting.
                                        return; // return by intention!!
                                    }
                                }
                            }
                        case InnerState.STATE_LEAVE:
                            {
                                // lastState and inStateArgs are reset on every pass, repeats
                                // included, so the next state's In call starts with Run 0.
                                lastState = currentState;
                                inStateArgs = null;
                                
                                if (currentState.Leave == null)
                                {
                                    // Without a Leave callback the transition's Start phase
                                    // follows in the same call with a fresh Run and Since.
                                    currentTransitionArgs.Run = 0;
                                    currentTransitionArgs.Since = DateTime.Now.Ticks;
                                    this.State = InnerState.TRANSITION_START;

                                    stateHistory.Add(currentState);
                                }
                                else
                                {
                                    if (leaveStateArgs == null)
                                    {
                                        leaveStateArgs = new LeaveStateArgs();
                                        leaveStateArgs.GoTo = currentTransition.DestinationState;
                                        leaveStateArgs.Run = 0;
                                        leaveStateArgs.Since = DateTime.Now.Ticks;
                                        leaveStateArgs.LeavingState = currentState;
                                        leaveStateArgs.StateEngine = this;
                                    }
                                    else
                                    {
                                        leaveStateArgs.Run += 1;
                                    }

                                    // Only NEXT finishes leaving; the state is then recorded in
                                    // stateHistory just before the transition's Start phase.
                                    if (currentState.Leave(leaveStateArgs) == Transition.TransitionState.NEXT) // next is transition start ...
                                    {
                                        currentTransitionArgs.Run = 0;
                                        currentTransitionArgs.Since = DateTime.Now.Ticks;
                                        this.State = InnerState.TRANSITION_START;
                                        leaveStateArgs = null;  

                                        stateHistory.Add(currentState);
                                    }
                                    else
                                    {
                                        return; // return by intention!!
                                    }
                                }

                                break;
                            }
                        // Each transition phase that returns NEXT resets Run and Since for the
                        // following phase; any other result raises Run and waits for the next
                        // check().
                        case InnerState.TRANSITION_START:
                            {
                                if (currentTransition.Start == null)
                                {
                                    this.State = InnerState.TRANSITION_EXECUTE;
                                    break;
                                }
                                else if (currentTransition.Start(currentTransitionArgs) == Transition.TransitionState.NEXT)
                                {
                                    currentTransitionArgs.Run = 0;
                                    currentTransitionArgs.Since = DateTime.Now.Ticks;
                                    this.State = InnerState.TRANSITION_EXECUTE;
                                    break;
                                }
                                else
                                {
                                    currentTransitionArgs.Run += 1;
                                    return; // return by intention!!
                                }
                            }
                        case InnerState.TRANSITION_EXECUTE:
                            {
                                if (currentTransition.Execute == null) // optional
                                {
                                    this.State = InnerState.TRANSITION_END;
                                    break;
                                }
                                else if (currentTransition.Execute(currentTransitionArgs) == Transition.TransitionState.NEXT)
                                {
                                    currentTransitionArgs.Run = 0;
                                    currentTransitionArgs.Since = DateTime.Now.Ticks;
                                    this.State = InnerState.TRANSITION_END;
                                    break;
                                }
                                else
                                {
                                    currentTransitionArgs.Run += 1;
                                    return; // return by intention!!
                                }
                            }
                        case InnerState.TRANSITION_END:
                            {
                                // currentState switches to the destination only when End finishes,
                                // so until then CurrentState still reports the old state.
                                if (currentTransition.End == null)
                                {
                                    this.State = InnerState.STATE_ENTER;
                                    currentState = currentTransition.DestinationState;
                                }
                                else if (currentTransition.End(currentTransitionArgs) == Transition.TransitionState.NEXT)
                                {
                                    this.State = InnerState.STATE_ENTER;
                                    currentState = currentTransition.DestinationState;
                                }
                                else
                                {
                                    currentTransitionArgs.Run += 1;
                                    return; // return by intention!!
                                }

                                break;
                            }
                        // Reached with UNDEFINIED, that is when check() runs before setStartState
                        // or performTo.
                        default:
                            {
                                throw new Exception("StateEngine in undefinied state");
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                // errorOccured is never cleared in this class, so the engine stays stopped after
                // the first error.
                errorOccured = true;

                if (currentState != null)
                {
                    // The message names the state id and the inner phase, such as "State: idle,
                    // State: STATE_ENTER", with the original exception as the inner one.
                    throw new Exception("State: " + currentState.Id + ", State: " + this.State, ex);
                }
                else
                {
                    throw ex;
                }
            }
        }

        private InnerState State { 
            get
            {
                return state;
            }
            set 
            {
                state = value ;
            }

        }
        public Boolean OnlyTransitionsAllowed { get; set; }
        /// <summary>
        /// CurrentState changes at the end of TRANSITION_END; StateHistory returns the list itself,
        /// so callers see later additions.
        /// </summary>
        public State CurrentState { get { return currentState; } }
        public List<State> StateHistory { get { return stateHistory; } }
    }
}
