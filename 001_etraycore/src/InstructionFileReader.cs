/*
 * Builds an Instructon object tree from an XML instruction file by acting as the callback handler
 * for XmlParser. InstructionFileReader opens the named file under the configured instructions path
 * as UTF-8 and passes it, with a fresh InstructionFileParser, to XmlParser. The handler keeps a
 * stack of half-built objects. It pushes one on each recognised start tag and fills the top object
 * from attribute and content callbacks. On the end tag it pops that object and attaches it to the
 * object now on top. Attribute and content callbacks only touch the top of the stack, so they must
 * arrive between their element's start and end callbacks.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using etray_core.parser;

namespace etray_core
{
    public class InstructionFileReader
    {
        public InstructionFileReader()
        {
        }

        /// <summary>
        /// firstElementOnly is passed to XmlParser unchanged. Parse errors and failed casts in the
        /// handler are not caught here, so they reach the caller.
        /// </summary>
        public Instructon parse(string instructionFile, bool firstElementOnly)
        {
            var xmlParser = new XmlParser();
            var instructionFileParser = new InstructionFileParser();

            xmlParser.parse(
                new StreamReader(
                    Path.Combine(SettingsSingleton.getInstance().InstructionsPath, instructionFile),
                    Encoding.UTF8),
                instructionFileParser,
                firstElementOnly
            );

            // Instruction is only assigned when an instructions end tag is handled, so this
            // returns null if none was processed.
            return instructionFileParser.Instruction;
        }
    }

    class InstructionFileParser : XmlParserHandler
    {
        public Instructon Instruction { get; set; }
        /// <summary>
        /// Stack of objects under construction; the top is the innermost open element the handler
        /// recognised. Unknown tags push nothing, so their children attach to the nearest
        /// recognised ancestor.
        /// </summary>
        private Stack<object> os = new Stack<object>();

        public void startElement(string name)
        {
            switch (name.ToLower())
            {
                case "instructions":
                    os.Push(new Instructon());
                    break;
                case "mode":
                    os.Push(new Mode());
                    break;
                case "screen":
                    os.Push(new InstructionScreen());
                    break;
                case "action":
                    os.Push(new Action());
                    break;
                // Both tags share one list type; the matching end tag decides whether the list
                // goes to the Action's StepByStepList or QuickStepList.
                case "stepbystep":
                case "quickstep":
                    os.Push(new List<InstructionScreen>());
                    break;
                case "stepbystep-statechain":
                case "quickstep-statechain":
                    os.Push(new List<StateDefinition>());
                    break;
                case "method":
                    os.Push(new Method());
                    break;
                // Pushes nothing on purpose, so its text content is applied to the enclosing
                // MethodState or TdrTraceInstructionScreen still on top of the stack.
                case "livetrace":
                    break;
                case "textscreenstate":
                    os.Push(new TextScreenState());
                    break;
                case "methodstate":
                    os.Push(new MethodState());
                    break;
            }
        }

        public void endElement(string name)
        {
            switch (name.ToLower())
            {
                case "instructions":
                    Instruction = (Instructon)os.Pop();
                    break;
                case "mode":
                    var m = (Mode)os.Pop();
                    var parentInstructons = (Instructon)os.Peek();
                    // Keys are unique: when two modes share a type, the first one is kept and
                    // later ones are dropped.
                    if (!parentInstructons.Mode.ContainsKey(m.Key))
                    {
                        parentInstructons.Mode.Add(m.Key, m);
                    }
                    break;
                case "screen":
                    var sc = (InstructionScreen)os.Pop();
                    // A screen inside an Action whose key ends in "stepbystep" (e.g.
                    // "x-stepbystep") is appended to its StepByStepList; any other Action has its
                    // single InstructionScreen replaced, so the last such screen wins. A parent of
                    // any other type drops the screen.
                    if (os.Peek() is Action)
                    {
                        var p = (Action)os.Peek();
                        if (p.Key.EndsWith("stepbystep"))
                        {
                            p.StepByStepList.Add(sc);
                        }
                        else
                        {
                            p.InstructionScreen = sc;
                        }
                    }
                    else if (os.Peek() is Mode)
                    {
                        ((Mode)os.Peek()).InstructionScreens.Add(sc);
                    }
                    else if (os.Peek() is List<InstructionScreen>)
                    {
                        ((List<InstructionScreen>)os.Peek()).Add(sc);
                    }
                    break;
                case "action":
                    var a = (Action)os.Pop();
                    // The cast requires an action to sit directly inside a mode; otherwise
                    // InvalidCastException leaves parse. Duplicate action keys keep the first.
                    var aParent = (Mode)os.Peek();
                    if (!aParent.Actions.ContainsKey(a.Key))
                    {
                        aParent.Actions.Add(a.Key, a);
                    }
                    break;
                case "stepbystep":
                    // Assumes the list element sits directly inside an action; its screens are
                    // appended after any already collected.
                    var sbsl = (List<InstructionScreen>)os.Pop();
                    ((Action)os.Peek()).StepByStepList.AddRange(sbsl);
                    break;
                case "quickstep":
                    var qsl = (List<InstructionScreen>)os.Pop();
                    ((Action)os.Peek()).QuickStepList.AddRange(qsl);
                    break;
                case "quickstep-statechain":
                    var qssdl = (List<StateDefinition>)os.Pop();
                    ((Action)os.Peek()).QuickStepStateDefinitionList.AddRange(qssdl);
                    break;
                case "stepbystep-statechain":
                    var sbssdl = (List<StateDefinition>)os.Pop();
                    ((Action)os.Peek()).StepByStepStateDefinitionList.AddRange(sbssdl);
                    break;
                case "method":
                    // The parent is only a TdrTraceInstructionScreen if its screen had type
                    // tdrtrace, because that is when the attribute handler swaps the object;
                    // otherwise this cast throws.
                    var method = (Method)os.Pop();
                    ((TdrTraceInstructionScreen)os.Peek()).Method = method;
                    break;
                case "textscreenstate":
                    var t = (TextScreenState)os.Pop();
                    ((List<StateDefinition>)os.Peek()).Add(t);
                    break;
                case "methodstate":
                    var ms = (MethodState)os.Pop();
                    ((List<StateDefinition>)os.Peek()).Add(ms);
                    break;
            }
        }

        public void elementContent(string name, string content)
        {
            switch (name.ToLower())
            {
                case "screen":
                    // Text content becomes the message of the screen on top, which may already be
                    // the tdrtrace replacement.
                    var currentScreen = (InstructionScreen)os.Peek();
                    currentScreen.Message = content;
                    break;
                case "livetrace":
                    // Only "true" in any letter case gives true; any other text gives false. The
                    // value is ignored when the parent is neither type.
                    if (os.Peek() is MethodState)
                    {
                        ((MethodState)os.Peek()).Livetrace = "true".Equals(content.ToLower());
                    }
                    else if (os.Peek() is TdrTraceInstructionScreen)
                    {
                        ((TdrTraceInstructionScreen)os.Peek()).Livetrace = "true".Equals(content.ToLower());
                    }
                    break;
                case "textscreenstate":
                    ((TextScreenState)os.Peek()).Message = content;
                    break;
            }
        }

        public void attribute(string name, string attributeName, string content)
        {
            // The two state elements share the StateDefinition base and are handled before the
            // per-element switch. Here id and name are matched case-sensitively, the name is only
            // read when the element is spelled exactly "methodstate", and flags need an exact
            // "yes". Screen flags lowercase the value first, so "YES" counts there.
            if (name.ToLower().Equals("textscreenstate") || name.ToLower().Equals("methodstate"))
            {
                if (attributeName.Equals("id"))
                {
                    ((StateDefinition)os.Peek()).Id = content;
                }
                else if (attributeName.ToLower().Equals("cancancel"))
                {
                    ((StateDefinition)os.Peek()).CanCancel = "yes".Equals(content);
                }
                else if (attributeName.ToLower().Equals("cangoback"))
                {
                    ((StateDefinition)os.Peek()).CanGoBack = "yes".Equals(content);
                }
                else if (attributeName.ToLower().Equals("translate"))
                {
                    ((StateDefinition)os.Peek()).Translate = "yes".Equals(content);
                }
                else if (attributeName.ToLower().Equals("gobackid"))
                {
                    ((StateDefinition)os.Peek()).GoBackId = content;
                }
                else if (name.Equals("methodstate") && attributeName.Equals("name"))
                {
                    ((MethodState)os.Peek()).Name = content;
                }
            }
            else
            {
                switch (name.ToLower())
                {
                    case "instructions":
                        var instr = (Instructon)os.Peek();
                        switch (attributeName.ToLower())
                        {
                            case "unitname":
                                instr.UnitName = content;
                                break;
                        }
                        break;
                    case "mode":
                        var mode = (Mode)os.Peek();
                        switch (attributeName.ToLower())
                        {
                            case "type":
                                mode.Key = content;
                                break;
                        }
                        break;
                    case "action":
                        var action = (Action)os.Peek();
                        switch (attributeName.ToLower())
                        {
                            case "type":
                                action.Key = content;
                                break;
                        }
                        break;
                    case "screen":
                        var instructionScreen = (InstructionScreen)os.Peek();
                        switch (attributeName.ToLower())
                        {
                            case "cancancel":
                                instructionScreen.CanCancel = "yes".Equals(content.ToLower());
                                break;
                            case "cangoback":
                                instructionScreen.CanGoBack = "yes".Equals(content.ToLower());
                                break;
                            case "translate":
                                instructionScreen.Translate = "yes".Equals(content.ToLower());
                                break;
                            case "onlyif":
                                instructionScreen.OnlyIf = content;
                                break;
                            case "type":
                                // Case-insensitive parse; an unknown value throws
                                // ArgumentException, which aborts the whole parse.
                                instructionScreen.ScreenType = (InstructionScreen.Type)System.Enum.Parse(
                                    typeof(InstructionScreen.Type),
                                    content,
                                    true
                                );

                                // A tdrtrace screen must be a TdrTraceInstructionScreen so that
                                // method and livetrace can attach to it. Only the four flags set
                                // by earlier attributes are copied; attributes after type apply
                                // directly to the replacement.
                                if (instructionScreen.ScreenType == InstructionScreen.Type.tdrtrace)
                                {
                                    var tracedisplayscreen = new TdrTraceInstructionScreen();
                                    tracedisplayscreen.ScreenType = InstructionScreen.Type.tdrtrace;
                                    tracedisplayscreen.CanCancel = instructionScreen.CanCancel;
                                    tracedisplayscreen.CanGoBack = instructionScreen.CanGoBack;
                                    tracedisplayscreen.Translate = instructionScreen.Translate;
                                    tracedisplayscreen.OnlyIf = instructionScreen.OnlyIf;

                                    // The top is replaced before the end tag, so the replacement,
                                    // not the plain screen, is later popped and attached to the
                                    // parent.
                                    os.Pop();
                                    os.Push(tracedisplayscreen);
                                }
                                break;
                        }
                        break;
                    case "method":
                        var method = (Method)os.Peek();
                        switch (attributeName.ToLower())
                        {
                            case "name":
                                method.Name = content;
                                break;
                        }
                        break;
                }
            }
        }
    }
}
