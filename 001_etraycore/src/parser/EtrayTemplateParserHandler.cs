/*
 * Template parser callback: processTag receives a tag name, its arguments and a StreamWriter,
 * returning a ParserCmd.
 */
using etray_core.parser;
using System.Collections.Generic;
using System.IO;

namespace etray_core.parser
{
    public interface EtrayTemplateParserHandler
    {
        EtrayTemplateParser.ParserCmd processTag( string tagname, Dictionary<string, string> args, StreamWriter os );

        string skipToTag();
    }
}
