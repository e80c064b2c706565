using System;
namespace Mono.Xml
{
    //XML解析异常(带行列位置)
    internal class SmallXmlParserException : SystemException
    {
        private int line;
        private int column;

        /// <summary>
        /// The message gets the position appended, so "Bad tag" at line 3, column 7 reads "Bad tag.
        /// At (3,7)".
        /// </summary>
        public SmallXmlParserException(string msg, int line, int column)
            : base(string.Format("{0}. At ({1},{2})", msg, line, column))
        {
            this.line = line;
            this.column = column;
        }

        public int Line
        {
            get
            {
                return line;
            }
        }

        public int Column
        {
            get
            {
                return column;
            }
        }
    }
}
