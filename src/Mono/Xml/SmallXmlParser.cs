// Stands in for Mono's Mono.Xml.SmallXmlParser: reads XML (here with System.Xml) and reports it to a content handler.
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Mono.Xml
{
    /// <summary>
    /// Walks an XmlReader forward and turns its element, end-element and text nodes into handler
    /// callbacks in document order.
    /// </summary>
    internal class SmallXmlParser
    {
        public interface IContentHandler
        {
            void OnStartElement(string name, IAttrList attrs);
            void OnEndElement(string name);
            void OnChars(string text);
        }

        public interface IAttrList
        {
            int Length { get; }
            string GetName(int i);
            string GetValue(int i);
        }

        /// <summary>
        /// Names and values sit at the same index in two parallel lists. A new list is built for
        /// each element.
        /// </summary>
        class AttrList : IAttrList
        {
            public List<string> Names = new List<string>();
            public List<string> Values = new List<string>();
            public int Length { get { return Names.Count; } }
            public string GetName(int i) { return Names[i]; }
            public string GetValue(int i) { return Values[i]; }
        }

        /// <summary>
        /// Elements, attributes and text go to the handler; comments, processing instructions, the
        /// XML declaration and whitespace between elements are skipped. Malformed input ends in a
        /// SmallXmlParserException with the position.
        /// </summary>
        public void Parse(TextReader input, IContentHandler handler)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            settings.IgnoreProcessingInstructions = true;
            // Drops whitespace-only text between elements, so indentation never reaches OnChars.
            settings.IgnoreWhitespace = true;
            // A DOCTYPE is skipped rather than processed or refused.
            settings.DtdProcessing = DtdProcessing.Ignore;
            try
            {
                using (XmlReader reader = XmlReader.Create(input, settings))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            string name = reader.Name;
                            // Both the name and IsEmptyElement must be read before
                            // MoveToNextAttribute. After that call the reader sits on an
                            // attribute, and Name returns the attribute's name.
                            bool is_empty = reader.IsEmptyElement;
                            AttrList attrs = new AttrList();
                            while (reader.MoveToNextAttribute())
                            {
                                attrs.Names.Add(reader.Name);
                                attrs.Values.Add(reader.Value);
                            }
                            handler.OnStartElement(name, attrs);
                            // A self-closing element such as <a/> yields no EndElement node, so
                            // its end is reported here. This keeps every start paired with an end,
                            // and SecurityParser relies on that to pop its stack.
                            if (is_empty)
                            {
                                handler.OnEndElement(name);
                            }
                        }
                        else if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            handler.OnEndElement(reader.Name);
                        }
                        else if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA)
                        {
                            // CDATA is passed on like plain text. Value already has entity
                            // references expanded.
                            handler.OnChars(reader.Value);
                        }
                    }
                }
            }
            catch (XmlException ex)
            {
                // Only the message and position are carried over. Any exception other than
                // XmlException, including one thrown by a handler, passes through unchanged.
                throw new SmallXmlParserException(ex.Message, ex.LineNumber, ex.LinePosition);
            }
        }
    }
}
