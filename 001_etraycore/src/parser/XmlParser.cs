/*
 * Streams an XML document through an XmlReader and reports each element start, attribute, text and
 * end to a handler. A stack of open element names lets text and end events carry their element's
 * name. firstElementOnly stops after the root element's attributes. Any failure is rethrown as
 * XmlParseException, and the reader is closed in every case.
 */
using System.IO;
using System.Xml;
using System;
using System.Collections.Generic;

namespace etray_core.parser {
	public class XmlParser {

		public void parse(TextReader textReader, XmlParserHandler handler, bool firstElementOnly) {
			XmlReader reader = null;
			try {
				XmlReaderSettings rs = new XmlReaderSettings();
				rs.IgnoreWhitespace = true;
				rs.ValidationType =ValidationType.None ;
				
				reader = XmlReader.Create(textReader, rs);
				
				Stack<string> currentElements = new Stack<string>();
				while (reader.Read()) {
					if (reader.NodeType == XmlNodeType.Element) {
						currentElements.Push(reader.Name);
						handler.startElement(currentElements.Peek());
						if (reader.HasAttributes)  {
							while (reader.MoveToNextAttribute()) {
								handler.attribute(currentElements.Peek(), reader.Name, reader.Value);
							}
							// Moving back to the element makes the following Name and
							// IsEmptyElement checks refer to the element and not its last
							// attribute.
							reader.MoveToElement();
						}
						if(firstElementOnly) {
							handler.endElement(reader.Name);
							return;
						}
					}
					if (reader.NodeType == XmlNodeType.Text) {
						handler.elementContent(currentElements.Peek(), reader.Value);
					}
					// A self-closing element produces no EndElement node, so IsEmptyElement is
					// needed to pop it and report its end.
					if (reader.NodeType == XmlNodeType.EndElement || reader.IsEmptyElement) {
						handler.endElement(currentElements.Pop());
					}
					if (reader.NodeType == XmlNodeType.Attribute) {
						handler.attribute(currentElements.Peek(), reader.Name, reader.ReadContentAsString());
					}
				}
			}
			catch (Exception e) {
				Console.Write(e.StackTrace);
				throw new XmlParseException();
			}
			finally {
				if (reader != null)
					try {
						reader.Close();
					}
					catch (Exception ex) {
						//do nothing
					}
			}
		}
	}

	public class XmlParseException : Exception {
	}
}
