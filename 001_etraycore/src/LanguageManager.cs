/*
 * Finds the UI languages available under the configured language path, plus their flag images and
 * native names, through a lazily created singleton. Each extra locale is a subdirectory named
 * after it that holds "<locale>_flag.png" and "<locale>_native.utf8". Failures come back as null
 * instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace etray_core
{
    public class LanguageManager
    {
        public static readonly string DEFAULT_LOCALE = "en";

        private static LanguageManager m_Instance;
        private static readonly Object m_Lock = new Object();

        /// <summary>
        /// Read once when the singleton is created. Paths are built by plain concatenation, so it
        /// must end with a separator: "lang/" with locale "de" gives "lang/de/de_flag.png".
        /// </summary>
        private string path = SettingsSingleton.getInstance().LanguagePath;

        private LanguageManager()
        {
        }

        public static LanguageManager getInstance()
        {
            if (m_Instance == null)
            {
                lock (m_Lock)
                {
                    if (m_Instance == null)
                    {
                        m_Instance = new LanguageManager();
                    }
                }
            }
            return m_Instance;
        }

        public List<string> GetAvailableLocales()
        {
            try
            {
                List<string> entries = new List<string>();
                // The default locale is always listed even without a directory, and a directory of
                // the same name is not added twice. Sorting means it is not necessarily first.
                entries.Add(DEFAULT_LOCALE);

                DirectoryInfo directory = new DirectoryInfo(path);
                foreach (DirectoryInfo entry in directory.GetDirectories())
                {
                    if (!entry.Name.Equals(DEFAULT_LOCALE))
                    {
                        entries.Add(entry.Name);
                    }
                }

                entries.Sort();
                return entries;
            }
            catch (IOException)
            {
                // A missing directory (DirectoryNotFoundException is an IOException) gives null
                // rather than just the default.
                return null;
            }
        }

        public Image GetLocaleSymbol(string locale)
        {
            try
            {
                // The Bitmap constructor throws ArgumentException for a missing or invalid file,
                // so that case also returns null.
                return new Bitmap(string.Format("{0}{1}/{1}_flag.png", path, locale));
            }
            catch (IOException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        public string GetNativeName(string locale)
        {
            Stream stream = null;
            try
            {
                stream = new FileStream(string.Format("{0}{1}/{1}_native.utf8", path, locale), FileMode.Open, FileAccess.Read);
                // Reads at most 100 bytes. Bytes not filled stay zero and decode to NUL, which
                // ends the name.
                byte[] bytes = new byte[100];
                char[] chars = new char[100];

                stream.Read(bytes, 0, 100);
                var decoder = System.Text.Encoding.UTF8.GetDecoder();
                decoder.GetChars(bytes, 0, bytes.Length, chars, 0);

                var length = 0;
                // Stops at the first NUL, CR or LF, so only the first line of the file is
                // returned.
                foreach (var c in chars)
                {
                    if (c == '\0' || c == '\r' || c == '\n')
                        break;

                    length++;
                }

                return new string(chars, 0, length);
            }
            catch (IOException)
            {
                return null;
            }
            finally
            {
                if (stream != null)
                {
                    try
                    {
                        stream.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
