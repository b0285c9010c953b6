/*
 * Holds instructions keyed by mode, each mode holding actions keyed by action key, and each action
 * holding lists of instruction screens and state definitions. Every dictionary and list is created
 * on first read of its property, so reading a property never returns null. addInstructions merges
 * another set into this one. A mode new to this set is taken over as the same object. For a mode
 * both sets have, only the actions with new keys are added.
 */
using System.Collections.Generic;

namespace etray_core
{
    public class Instructon
    {
        public string UnitName { get; set; }

        private Dictionary<string, Mode> mode;
        public Dictionary<string, Mode> Mode
        {
            get
            {
                if (mode == null)
                {
                    mode = new Dictionary<string, Mode>();
                }
                return mode;
            }
        }

        public void addInstructions(Instructon instruction)
        {
            // A null or empty instruction set leaves this one unchanged.
            if (instruction == null || instruction.Mode == null || instruction.Mode.Count < 1)
            {
                return;
            }

            foreach (string key in instruction.Mode.Keys)
            {
                if (this.Mode.ContainsKey(key))
                {
                    // On a duplicate action key the action already held here wins; the incoming
                    // one is dropped, not merged.
                    foreach (Action action in instruction.Mode[key].Actions.Values)
                    {
                        if (!this.Mode[key].Actions.ContainsKey(action.Key))
                        {
                            this.Mode[key].Actions.Add(action.Key, action);
                        }
                    }
                }
                else
                {
                    // Stores a reference to the other set's Mode object, so later merges into this
                    // set also change the Mode seen through the other set.
                    this.Mode.Add(key, instruction.Mode[key]);
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown key, where the indexer would throw KeyNotFoundException; a
        /// null key still throws ArgumentNullException from ContainsKey.
        /// </summary>
        public Mode getModeByKey(string key)
        {
            // Goes through the Mode property, which creates an empty dictionary when needed.
            if (Mode.ContainsKey(key))
            {
                return Mode[key];
            }

            return null;
        }

        /// <summary>
        /// After this, the next access to Mode creates a new empty dictionary.
        /// </summary>
        public void dispose() {
            // Clearing also empties the dictionary for anyone still holding a reference obtained
            // earlier from Mode.
            mode.Clear();
            mode = null;
        }
    }

    public class Mode
    {
        public string Key { get; set; }

        private Dictionary<string, Action> actions;
        public Dictionary<string, Action> Actions
        {
            get
            {
                if (actions == null)
                {
                    actions = new Dictionary<string, Action>();
                }
                return actions;
            }
        }

        /// <summary>
        /// Like getModeByKey: null for an unknown action key, so callers must check the result.
        /// </summary>
        public Action getActionByKey(string key)
        {
            // Goes through the Actions property, which creates an empty dictionary when needed.
            if (Actions.ContainsKey(key))
            {
                return Actions[key];
            }

            return null;
        }

        private List<InstructionScreen> instructionScreen;
        public List<InstructionScreen> InstructionScreens
        {
            get
            {
                if (instructionScreen == null)
                {
                    instructionScreen = new List<InstructionScreen>();
                }
                return instructionScreen;
            }
        }

        /// <summary>
        /// True as soon as any action has at least one step-by-step screen. No actions, or only
        /// actions with empty step-by-step lists, give false. The quick-step lists are not looked
        /// at.
        /// </summary>
        public bool containsStepByStepInstructions
        {
            get
            {
                if (Actions.Count < 1)
                {
                    return false;
                }

                // The Actions read above has already created the field, so actions is not null
                // here.
                foreach (Action action in actions.Values)
                {
                    if (action.StepByStepList.Count > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }

    public class Action
    {
        public string Key { get; set; }
        public InstructionScreen InstructionScreen { get; set; }

        private List<InstructionScreen> sbsl;
        public List<InstructionScreen> StepByStepList
        {
            get
            {
                if (sbsl == null)
                {
                    sbsl = new List<InstructionScreen>();
                }
                return sbsl;
            }
        }


        private List<InstructionScreen> qsl;
        public List<InstructionScreen> QuickStepList
        {
            get
            {
                if (qsl == null)
                {
                    qsl = new List<InstructionScreen>();
                }
                return qsl;
            }
        }

        private List<StateDefinition> qssdl;
        public List<StateDefinition> QuickStepStateDefinitionList
        {
            get
            {
                if (qssdl == null)
                {
                    qssdl = new List<StateDefinition>();
                }
                return qssdl;
            }
        }

        private List<StateDefinition> sbssdl;
        public List<StateDefinition> StepByStepStateDefinitionList
        {
            get
            {
                if (sbssdl == null)
                {
                    sbssdl = new List<StateDefinition>();
                }
                return sbssdl;
            }
        }
    }

    /// <summary>
    /// Shared flags of a state; TextScreenState adds a message and MethodState adds a name and a
    /// live trace flag, so a definition list can mix both kinds.
    /// </summary>
    public class StateDefinition
    {
        public string Id { get; set; }
        public bool CanCancel { get; set; }
        public bool CanGoBack { get; set; }
        public bool Translate { get; set; }
        public string GoBackId { get; set; }
    }

    public class TextScreenState : StateDefinition
    {
        public string Message { get; set; }
    }

    public class MethodState : StateDefinition
    {
        public string Name { get; set; }
        public bool Livetrace { get; set; }
    }

    public class InstructionScreen
    {
        public enum Type
        {
            MakeSure,
            tdrtrace,
            ToDo,
            Step,
            Info
        }

        /// <summary>
        /// The enum is nested in InstructionScreen, hence the qualified type name next to the
        /// property named ScreenType.
        /// </summary>
        public InstructionScreen.Type ScreenType { get; set; }
        public string OnlyIf { get; set; }
        public bool CanCancel { get; set; }
        public bool CanGoBack { get; set; }
        public bool Translate { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Carries the method to run and whether it is traced live, in addition to the ordinary screen
    /// fields.
    /// </summary>
    public class TdrTraceInstructionScreen : InstructionScreen
    {
        public Method Method { get; set; }
        public bool Livetrace { get; set; }
    }

    public class Method
    {
        public string Name { get; set; }
    }
}
