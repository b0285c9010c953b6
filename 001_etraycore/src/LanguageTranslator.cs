/*
 * Loads key-to-text translation tables from XML files for the default locale and, when it differs,
 * the requested locale, and answers lookups from them. The constructor calls init once per needed
 * locale. init feeds a plain or gzip-compressed file through XmlParser into a
 * TranslationFileParser handler, which collects the pairs into a dictionary. getTranslation tries
 * the requested locale's map, then the default map, then falls back to the key's last
 * dot-separated segment.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.IO.Compression;
using etray_core.parser;

namespace etray_core
{
    public class LanguageTranslator
    {
        /// <summary>
        /// Parser callback that builds one dictionary entry per pair element: startElement resets
        /// the buffers, elementContent fills key or value only while inside a pair, and endElement
        /// stores the result.
        /// </summary>
        private class TranslationFileParser : XmlParserHandler
        {
            enum ParseObject
            {
                Pair,
                Undefined
            };

            private Dictionary<string, string> map = new Dictionary<string, string>();
            private string key;
            private string value;
            /// <summary>
            /// Tracks whether the parser is inside a pair, so key and value elements found
            /// elsewhere in the file are ignored.
            /// </summary>
            private ParseObject parseObject = ParseObject.Undefined;

            public void startElement(string path)
            {
                if (path.Equals(@"pair"))
                {
                    parseObject = ParseObject.Pair;
                    key = "";
                    value = "";
                    return;
                }
            }

            public void endElement(string path)
            {
                if (path.Equals(@"pair"))
                {
                    // Only the first pair with a given key is kept; later duplicates in the same
                    // file are dropped.
                    if (!map.ContainsKey(key))
                    {
                        // Turns the &nbsp; entity into a bare ampersand.
                        value = value.Replace("&nbsp;", "&");
                        map.Add(key, value);
                    }
                    parseObject = ParseObject.Undefined;
                    return;
                }
            }

            public void elementContent(string path, string content)
            {
                if (parseObject == ParseObject.Pair && path.Equals(@"key"))
                {
                    key = content;
                    return;
                }
                if (parseObject == ParseObject.Pair && path.Equals(@"value"))
                {
                    value = content;
                    return ;
                }
            }

            public void attribute(string name, string attributeName, string content)
            {
            }

            public Dictionary<string, string> TranslationMap{
                get { return map; }
              }
            }

        private string path;
        private Dictionary<string, string> defaultMap;
        private Dictionary<string, string> translationMap;
        private string locale;
        
        public LanguageTranslator(string locale)
        {
            this.path = SettingsSingleton.getInstance().LanguagePath;
              
            this.locale = locale;
            // The default map is always loaded so lookups can fall back to it. translationMap
            // stays null when the requested locale is the default one, and getTranslation checks
            // for that.
            defaultMap = init(LanguageManager.DEFAULT_LOCALE);
            
            if (!LanguageManager.DEFAULT_LOCALE.Equals(locale))
            {
                translationMap = init(locale);
            }
        }

        public string getTranslation(string key)
        {
            
            if (key == null)
            {
                return "";
            }
            string value = null;
            if (!LanguageManager.DEFAULT_LOCALE.Equals(locale) && (translationMap != null))
            {
                value = getTranslation(key, translationMap);
                if (value != null)
                {
                    // "---" in a table marks a deliberately empty translation; it ends the search
                    // instead of falling through to the default map.
                    if ("---".Equals(value))
                    {
                        return "";
                    }
                    return value;
                }
            }
            
            value = (defaultMap != null) ? getTranslation(key, defaultMap) : null;
            if (value != null)
            {
                if ("---".Equals(value))
                {
                    return "";
                }
                return value;
            }

            // With no entry in either map, the text after the last dot is returned, so
            // "menu.file.open" gives "open". A key without a dot gives LastIndexOf -1 and
            // Substring(0), which is the whole key. A key ending in a dot such as "menu." is
            // returned unchanged, because the part after the dot would be empty.
            if (key.LastIndexOf('.') == key.Length - 1)
            {
                return key;
            }
            return key.Substring(key.LastIndexOf('.') + 1);
        }

        private string getTranslation(string key, Dictionary<string, string> map)
        {
            if (!map.ContainsKey(key))
            {
                return null;
            }
            return map[key];
        }
                
        private Dictionary<string, string> init(string locale)
        {
            try
            {
                XmlParser parser = new XmlParser();
                TranslationFileParser handler = new TranslationFileParser();
                // The language path is concatenated directly, so it must end in a separator; path
                // "lang\" and locale "de" give lang\de\de_translation.ts.
                string fileName = path + locale + "\\" + locale + "_translation.ts";
                FileInfo fi = new FileInfo(fileName);
                if (fi.Exists)
                {
                    StreamReader sr = new StreamReader(fileName, Encoding.UTF8);
                    parser.parse(sr, handler, false);
                }
                else
                {
                    // Without the plain file, the .gz file of the same name is opened and
                    // decompressed while parsing. If that is missing too, FileStream throws
                    // FileNotFoundException, which is not caught here and reaches the
                    // constructor's caller.
                    FileStream inFile = new FileStream(fileName + ".gz", FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                    StreamReader sr = new StreamReader(new GZipStream(inFile, CompressionMode.Decompress), Encoding.UTF8);
                    parser.parse(sr, handler, false);
                }
                return handler.TranslationMap;
            }
            catch (XmlParseException e)
            {
                // Only parse errors are caught. They are logged and the map for that locale
                // becomes null, after which getTranslation skips it.
                TraceMonitor.LogException(e);
                return null;
            }
        }

	}
}
