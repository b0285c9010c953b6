/*
 * XML parser callbacks for element start, end, content and each attribute, keyed by element name.
 */
using System;

namespace etray_core.parser
{
    public interface XmlParserHandler
    {
        void startElement(String name);

        void endElement(String name);

        void elementContent(String name, String content);

        void attribute(String name, String attributeName, String content);
    }
}
