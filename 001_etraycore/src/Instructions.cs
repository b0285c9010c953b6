/*
 * Keeps one shared Instructon per process, built from the selected instruction file with the
 * default instruction file merged into it. getInstance uses double-checked locking on a volatile
 * field, so only the first caller parses. reread reparses under the same lock and reports whether
 * the selected file was read.
 */
using System;

namespace etray_core
{
    public class Instructions
    {
        private static readonly object m_Lock = new object();
        private static volatile Instructions m_Instance;
        private Instructon instruction;

        public static Instructions getInstance()
        {
            if (m_Instance == null)
            {
                lock (m_Lock)
                {
                    if (m_Instance == null)
                    {
                        Instructions instance = new Instructions();
                        instance.readInstructions(SettingsSingleton.getInstance().SelectedInstructionFile);
                        // The instance is fully loaded before it is published, so other threads
                        // never see it half-read.
                        m_Instance = instance;
                    }
                }
            }
            return m_Instance;
        }

        public bool reread(string selectedInstructionFile)
        {
            bool result = true;
            lock (m_Lock)
            {
                result = readInstructions(selectedInstructionFile);
            }
            return result;
        }

        private bool readInstructions(string selectedInstructionFile)
        {
            InstructionFileReader instructionFileReader = new InstructionFileReader();
            bool parsingSuccesfull = true;
            try
            {
                // Any exception gives an empty Instructon and a false result. The default file is
                // merged in either way.
                instruction = instructionFileReader.parse(selectedInstructionFile, false);
            }
            catch (Exception)
            {
                this.instruction = new Instructon();
                parsingSuccesfull = false;
            }

            try
            {
                Instructon instructionRule = instructionFileReader.parse(SettingsSingleton.getInstance().DefaultInstructionFile, false);
                // If parse returned null, this call throws NullReferenceException and the empty
                // catch swallows it. instruction then stays null until the getter replaces it.
                // Merge failures never change the returned result.
                instruction.addInstructions(instructionRule);
            }
            catch (Exception)
            {
                
            }

            return parsingSuccesfull;
        }

        /* Property */

        public Instructon Instruction
        {
            get
            {
                if (instruction == null)
                {
                    this.instruction = new Instructon();
                }
                return instruction;
            }

        }

        /* Constructor */

        public Instructions()
        {
        }
    }
}
