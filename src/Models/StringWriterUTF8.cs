/*
 * A StringWriter whose Encoding property reports the encoding passed to its constructor instead of
 * the default, so an XmlWriter writing into it declares that encoding in the XML header.
 */
using System.IO;
using System.Text;

namespace Map.AddIn.WFS.Models
{
    class StringWriterUTF8 : StringWriter
    {
        Encoding encoding;
        public StringWriterUTF8(Encoding encoding) : base()
        {
            this.encoding = encoding;
        }
        public StringWriterUTF8(StringBuilder builder, Encoding encoding) : base(builder) 
        {
            this.encoding = encoding;
        }

        public override Encoding Encoding
        {
            get
            {
                return encoding;
            }
        }
    }
}
