/*
 * Lets the user pick which available instruction file the unit uses. The constructor numbers the
 * files 0, 1, 2 and so on, in dictionary order. focus preselects the entry whose value matches the
 * stored SelectedInstructionFile. finishScreen switches only if the choice changed and
 * Instructions.reread accepts the new value.
 */
using System.Collections.Generic;
using System;

namespace etray_core.gui.screen {
    internal class TDRUsedOnUnit : DefaultRotatingSelectableValueScreen {
        /// <summary>
        /// The list index equals the selector key, so rl.Current.Key indexes it directly. Element 0
        /// is the file name, and element 1 is the value that is compared and passed to reread.
        /// </summary>
        private List<string[]> valueList = new List<string[]>();
        private short oldValue;

        public TDRUsedOnUnit (System.Drawing.Size size, EtrayScreen etrayScreen) : base(ScreenKey.TDRUsedOnUnit, size, etrayScreen) {
            captionText = Screen.getMessage("Settings.TDRUsedOnUnit.Caption");
            values = new List<KeyValuePair<int, string>>();
            Dictionary<string,string> instructionsfiles = Util.getAvailableInstructionFiles();
            int count = 0;
            foreach(string filename in instructionsfiles.Keys) {
                values.Add(new KeyValuePair<int, string>(count, filename));
                valueList.Add(new string[] {filename, instructionsfiles[filename]});
                count++;
            }
        }

        public override void focus() {
            rl.DataSource.valueChanged += delegate(object sender, EventArgs ea) {
                descriptionLabel.Text = Screen.getMessage("Settings.TDRUsedOnUnit.Description");
            };
            // If no entry matches, oldValue keeps its earlier value (0 on first focus), so that
            // entry is preselected.
            for(int i = 0; i < valueList.Count; i++) {
                if(SettingsSingleton.getInstance().SelectedInstructionFile != null && SettingsSingleton.getInstance().SelectedInstructionFile.Equals(valueList[i][1])){
                    oldValue = (short)i;
                }
            }
            rl.DataSource.setCurrentKey(oldValue);
            rl.focusOn();
        }

        public override void finishScreen() {
            if(oldValue != (short)rl.Current.Key) {
                string id = valueList[rl.Current.Key][1];
                // The setting is updated and stored only when reread returns true; on false, the
                // previous file stays selected.
                if(Instructions.getInstance().reread(id)) {
                    SettingsSingleton.getInstance().SelectedInstructionFile = valueList[rl.Current.Key][1];
                    SettingsSingleton.getInstance().store();
                }
            }
            ScreenEventArgs e = new ScreenEventArgs();
            leaveScreenEvent(e);
        }

    }
}
