using System;
using System.Collections.Generic; 
using System.Linq;
using System.Text;

namespace etray_core
{
    /// <summary>
    /// A node of the screen state machine. It holds optional enter, in and leave callbacks and a
    /// map of outgoing transitions, keyed by destination State object.
    /// </summary>
    public class State
    {
        String id;
        public State()
        {
        }
        public State(String id)
        {
            this.id = id;
        }
        public State(String id, enterState enterState)
        {
            this.id = id;
            Enter = enterState;
        }
        public State(String id, inState inState)
        {
            this.id = id;
            In = inState;
        }
        public State(String id, leaveState leaveState)
        {
            this.id = id;
            Leave = leaveState;
        }
        public State(String id, enterState enterState, inState inState, leaveState leaveState)
        {
            this.id = id;
            Enter = enterState;
            In = inState;
            Leave = leaveState;
        }
        public State(String id, enterState enterState, inState inState)
        {
            this.id = id;
            Enter = enterState;
            In = inState;
        }
        public State(String id, enterState enterState, leaveState leaveState)
        {
            this.id = id;
            Enter = enterState;
            Leave = leaveState;
        }

        /// <summary>
        /// Each callback returns a TransitionState, so a state hook can steer how its transition
        /// proceeds.
        /// </summary>
        public delegate Transition.TransitionState leaveState(LeaveStateArgs lsa);
        public delegate Transition.TransitionState enterState(EnterStateArgs esa);
        public delegate Transition.TransitionState inState(InStateArgs isa);
        public delegate void okPressed(EventArgs ea);
        public delegate void downPressed(EventArgs ea);
        public delegate void upPressed(EventArgs ea);

        public leaveState Leave { get; set; }
        public enterState Enter { get; set; }
        public inState In { get; set; }
        public String Id { get { return id; } set { id = value; } }
        ///<summary>Alias of the state for management reasons during development.</summary>
        public String Alias { get; set; }

        /// <summary>
        /// Keys use the default reference equality of State, so two distinct State objects with the
        /// same Id count as different destinations.
        /// </summary>
        public Dictionary<State, Transition> transitionMap = new Dictionary<State, Transition>();

        public bool isNextStateAlreadyDefinied(State state)
        {
            return transitionMap.ContainsKey(state);
        }

        /// <summary>
        /// A second transition to the same destination object throws instead of replacing the
        /// first.
        /// </summary>
        public void addNextState(State state, Transition.startTransition transitionStart, Transition.executeTransition transitionExecute = null, Transition.endTransition transitionEnd = null)
        {
            if (transitionMap.ContainsKey(state))
            {
                throw new Exception("Transition from State " + id + " to State " + state.Id + " already definied!");
            }

            transitionMap.Add(state, new Transition(this, state, transitionStart, transitionExecute, transitionEnd));
        }
        public void addNextState(State state)
        {
            // A null destination is silently ignored here, while the four-argument overload would
            // fail on the null key.
            if(state == null)
                return;

            addNextState(state, null, null, null);
        }
        public bool existTransition(State destinationState)
        {
            return transitionMap.ContainsKey(destinationState);
        }
        /// <summary>
        /// Returns true if a transition to a state with the given name is defined 
        /// in this state. False if no transition is definied.
        /// </summary>
        public bool existTransition(String stateName)
        {
            // Relies on getTransition(String) throwing when nothing matches, so any exception it
            // raises is read as "no transition".
            try
            {
                getTransition(stateName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Returns the transition between this state (source) and the destination state.
        /// </summary>
        /// <param name="destinationState">Destination state for the transition</param>
        public Transition getTransition(State destinationState)
        {
            if (!transitionMap.ContainsKey(destinationState))
            {
                throw new Exception("No transition from state " + id + " to state " + destinationState.Id + " definied!");
            }

            return transitionMap[destinationState];
        }
        /// <summary>
        /// Returns the transition between this state (source) and the destination state identified by the id
        /// or the alias of the destination state.
        /// </summary>
        /// <param name="stateName">Id or alias of the destination state for the transition</param>
        public Transition getTransition(String stateName)
        {
            foreach (State s in transitionMap.Keys)
            {
                // The Id is compared first. Alias only counts when it is set, and the first match
                // in dictionary enumeration order wins.
                if (s.Id.Equals(stateName) || (s.Alias != null && s.Alias.Equals(stateName)))
                {
                    Transition t = transitionMap[s];
                    return t;
                }
            }

            throw new Exception("No transition from state " + id + " to state " + stateName + " definied!");
        }
        /// <summary>
        /// Returns the only one transition,. if some or none transitions are defined the method will throw an Exception!
        /// </summary>
        public Transition getTransition()
        {
            // Succeeds only when exactly one transition exists. With zero or several it throws,
            // and the message lists the candidate destination ids.
            if (transitionMap.Count == 0)
            {
                throw new Exception("No transition to outgoing state " + id + " definied!");
            }
            else if (transitionMap.Count > 1)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("More than one transition for outgoing state " + id + " definied! Specify one transition of following possible next states: ");
                bool first = true;
                foreach (State dest in transitionMap.Keys)
                {
                    if (!first)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(dest.Id);
                    first = false;
                }
                sb.Append("!");
                throw new Exception(sb.ToString());
            }

            // The single key is taken by copying the key collection into an array.
            return transitionMap[transitionMap.Keys.ToArray<State>()[0]];
        }
        /// <summary>
        /// Disposes and removes all transitions associated with that state.
        /// </summary>
        public bool removeTransition()
        {
            // Every transition is disposed before the map is cleared, so the Transition objects
            // must not be reused afterwards.
            foreach (Transition t in transitionMap.Values)
            {
                t.dispose();
            }
            transitionMap.Clear();
            return true;
        }
        /// <summary>
        /// Removes the transition to the destination state (identified by id). The source and destination state must have 
        /// previously defined a possible transition. If the returning value is 'false' the transition could not be removed,
        /// maybe the transition was not defined.
        /// </summary>
        /// <returns>True is the transition was removed, false otherwise.</returns>
        public bool removeTransition(State destinationState)
        {
            // This overload and the name-based one remove without calling dispose on the
            // transition, unlike removeTransition().
            if (!transitionMap.ContainsKey(destinationState))
                return false;

            return transitionMap.Remove(destinationState);
        }
        /// <summary>
        /// Removes the transition to the destination state (identified by the name). The source and destination state must have 
        /// previously defined a possible transition. If the returning value is 'false' the transition could not be removed,
        /// maybe the transition was not defined.
        /// </summary>
        /// <returns>True is the transition was removed, false otherwise.</returns>
        public bool removeTransition(String stateName)
        {
            foreach (State s in transitionMap.Keys)
            {
                if (s.Id.Equals(stateName) || (s.Alias != null && s.Alias.Equals(stateName)))
                {
                    // Returning from inside the loop ends the enumeration before the dictionary is
                    // modified further, which avoids a collection-changed error.
                    return transitionMap.Remove(s);
                }
            }

            return false;
        }

        /// <summary>
        /// Creates a new state with the same transitions.
        /// </summary>
        public virtual State clone()
        {
            // Callbacks and destination states are shared by reference, and new Transition objects
            // are built with this clone as the source.
            State c = new State();
            c.Id = Id;
            c.In = In;
            c.Enter = Enter;
            c.Leave = Leave;
            c.Alias = Alias;

            foreach (State dest in transitionMap.Keys)
            {
                c.addNextState(dest, transitionMap[dest].Start, transitionMap[dest].Execute, transitionMap[dest].End);
            }

            return c;
        }
        ///<summary>Clones this state with all transitions into the given one.</summary>
        public virtual void clone(State dest)
        {
            State c = new State(id);
            dest.Id = Id;
            dest.In = In;
            dest.Enter = Enter;
            dest.Leave = Leave;
            dest.Alias = Alias;

            // Transitions are added onto dest's existing map, so dest must not already hold a
            // transition to any of these destinations or addNextState throws.
            foreach (State state in transitionMap.Keys)
            {
                dest.addNextState(state, transitionMap[state].Start, transitionMap[state].Execute, transitionMap[state].End);
            }
        }
    }
}
