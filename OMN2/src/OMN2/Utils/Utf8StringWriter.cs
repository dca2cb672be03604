/*
 * Reports UTF-8 so that XML written through it declares utf-8 instead of utf-16.
 */
using System.IO;
using System.Text;

namespace OMN2.Utils
{
    public sealed class Utf8StringWriter : StringWriter
	{
		public override Encoding Encoding
		{
			get { return Encoding.UTF8; }
		}
	}
}
