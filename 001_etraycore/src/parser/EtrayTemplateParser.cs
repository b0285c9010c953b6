using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace etray_core.parser {
	public class EtrayTemplateParser {
		private Stack<Int64> positionStack = new Stack<Int64>();

		public enum ParserCmd {
			NOETRAYTAG,
			NOCONTENT,
			SKIPCONTENT,
			SETMARKER,
			LASTMARKER,
			REMOVEMARKER
		}

		/// <summary>
		/// Reads the whole file into memory so that markers can seek back. Text outside tags is
		/// copied to the output, and each tag is handed to the handler. The caller's stream is
		/// closed at the end.
		/// </summary>
		public bool parse(EtrayTemplateParserHandler handler, string templateToParse, StreamWriter outputStream) {
			bool inTag = false;
			string skipToTag=null;
			StringBuilder sb = new StringBuilder();

			//read the decoded text into memory for seeking back to markers
			string template = File.ReadAllText(templateToParse);
			int position = 0;
			int b;



			while ((b = position < template.Length ? template[position++] : -1) != -1) {
				// Text gathered since the last tag is written when a '<' arrives. If an earlier
				// '<' had no matching '>', that '<' is written back as text.
				if (b == '<') {//begin of tag  or xml comment
					if(inTag && skipToTag==null)
						outputStream.Write('<');
					inTag = true;
					if(skipToTag==null)
						outputStream.Write(sb.ToString());
					sb = new StringBuilder();
					GC.Collect();
				}
				else if (inTag) {
					if (b == '>') {//end of tag
						string tagName = extractTagName(sb.ToString());
						// While skipping, every tag is dropped up to and including the first tag
						// whose name equals skipToTag.
						if (skipToTag != null) {//search for closing tag
                            if (skipToTag.Equals(tagName))
								skipToTag = null;
							sb = new StringBuilder();
						}
						else {

							switch (handler.processTag(tagName, extractTagArgs(sb.ToString()), outputStream)) {
								case ParserCmd.NOCONTENT:
									sb = new StringBuilder();
									break;
								case ParserCmd.NOETRAYTAG:
									outputStream.Write('<');
									outputStream.Write(sb.ToString());
									outputStream.Write('>');
									sb = new StringBuilder();
									break;
								case ParserCmd.SETMARKER:
									// Saves the position just after this tag's '>'. A later
									// LASTMARKER replays the template from that point. The mark
									// stays until REMOVEMARKER, and Peek or Pop on an empty stack
									// throws.
									positionStack.Push(position);
									sb = new StringBuilder();
									break;
								case ParserCmd.LASTMARKER:
									position = (int)positionStack.Peek();
									sb = new StringBuilder();
									break;
								case ParserCmd.REMOVEMARKER:
									positionStack.Pop();
									sb = new StringBuilder();
									break;
								case ParserCmd.SKIPCONTENT:
									// The handler chooses which tag name ends the skipped region.
									skipToTag = handler.skipToTag();

									sb = new StringBuilder();
									break;
							}
						}
						inTag = false;
					}
					else
						sb.Append((char)b);

				}
				else {
					//xml comments can only be outside of tags
					inTag = false;
					if (skipToTag == null)
						outputStream.Write((char)b);
					
				}
			}

			outputStream.Flush();
			// Closes the stream passed in by the caller, so it cannot be written to afterwards.
			outputStream.Close();
			return true;
		}


		/// <summary>
		/// The tag name is everything up to the first space.
		/// </summary>
		private string extractTagName(string tag) {
			if (tag == null)
				return null;
			tag = tag.Trim();
			if (tag.IndexOf(' ') == -1)
				return tag;
			else
				return tag.Substring(0,tag.IndexOf(' '));
		}

		/// <summary>
		/// Only space-separated name="value" pairs are kept. A value holding a space or '=' is
		/// dropped. For a repeated name the first value wins, and the method returns null when no
		/// pair is valid.
		/// </summary>
		private Dictionary<string, string> extractTagArgs(string tag) {
			Dictionary<string, string> result = null;
			if (tag == null || tag.IndexOf(' ') == -1)
				return result;
			tag = tag.Trim();
			string[] parts = tag.Split(new char[] { ' ' });
			if (parts == null || parts.Length < 2) //no tags or no tagname
				return null;

			for (int i = 1; i < parts.Length; i++) {
				if (parts[i] == null || parts[i].Length < 5) //must be at least b="1" long 
					continue;

				//check that we have one equals sign
				if (parts[i].IndexOf('=') == -1)
					continue;
				string[] eqParts = parts[i].Split(new char[] { '=' });
				//check that we have exactly one equals sing and so we have to values
				if (eqParts == null || eqParts.Length != 2)
					continue;
				//check that lefthandside has >=1 and righthand has at least quotes at beginning and end
				if (eqParts[0].Length < 1 || eqParts[1].Length < 3 || eqParts[1][0]!='"' || eqParts[1][eqParts[1].Length-1]!='"' )
					continue;
				string tagVariableName = eqParts[0];
				string tagValue = eqParts[1].Substring(1, eqParts[1].Length - 2); //remove ""
				if (result == null)
					result = new Dictionary<string, string>();
				if (!result.ContainsKey(tagVariableName))
					result.Add(tagVariableName, tagValue);
			}

			return result;
		}

	}
}
