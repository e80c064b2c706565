// Stands in for Mono's Mono.Xml.SecurityParser: turns XML text into a System.Security.SecurityElement tree.
using System.Collections.Generic;
using System.IO;
using System.Security;

namespace Mono.Xml
{
    /// <summary>
    /// Parses XML and handles its own callbacks. LoadXml hands the parser itself as the handler, so
    /// Parse calls back into OnStartElement, OnChars and OnEndElement, and those calls build the
    /// tree in m_root.
    /// </summary>
    internal class SecurityParser : SmallXmlParser, SmallXmlParser.IContentHandler
    {
        SecurityElement m_root;
        /// <summary>
        /// Open elements, with the innermost on top. The top is the parent of the next element and
        /// receives the next text.
        /// </summary>
        Stack<SecurityElement> m_stack = new Stack<SecurityElement>();

        public void LoadXml(string xml)
        {
            // Clearing both fields first keeps a second load from attaching elements to the
            // previous tree.
            m_root = null;
            m_stack.Clear();
            Parse(new StringReader(xml), this);
        }

        /// <summary>
        /// The root element of the last text loaded.
        /// </summary>
        public SecurityElement ToXml()
        {
            // Null if no element has been read yet.
            return m_root;
        }

        // SecurityElement refuses raw '<', '>' and '"'; only such values are stored escaped.
        static string Valid(string text, bool is_attr)
        {
            // For example, the text a<b is not valid, so it is stored as a&lt;b, while plain text
            // is stored unchanged.
            bool valid = is_attr ? SecurityElement.IsValidAttributeValue(text) : SecurityElement.IsValidText(text);
            return valid ? text : SecurityElement.Escape(text);
        }

        public void OnStartElement(string name, IAttrList attrs)
        {
            SecurityElement elem = new SecurityElement(name);
            for (int i = 0; i < attrs.Length; i++)
            {
                elem.AddAttribute(attrs.GetName(i), Valid(attrs.GetValue(i), true));
            }

            // The first element to open becomes the root. Each later element is added as a child
            // of whatever is open.
            if (m_root == null)
            {
                m_root = elem;
            }
            else
            {
                m_stack.Peek().AddChild(elem);
            }
            m_stack.Push(elem);
        }

        public void OnEndElement(string name)
        {
            m_stack.Pop();
        }

        public void OnChars(string text)
        {
            // Each text node replaces the element's Text. For <a>x<b/>y</a>, a.Text ends as "y".
            m_stack.Peek().Text = Valid(text, false);
        }
    }
}
