/*
 * Builds binary messages in memory; strings are written as ASCII bytes plus a zero terminator
 * instead of BinaryWriter's length prefix.
 */
using System.IO;
using System.Text;

namespace PRIBEVIO.E6
{
	internal class MessageEncoder : BinaryWriter
	{
		public MessageEncoder(int capacity) : base(new MemoryStream(capacity)) { }

		public override void Write(string message)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(message);
			Write(bytes);
			Write((byte)0);
		}

		public byte[] GetBuffer()
		{
			return ((MemoryStream)BaseStream).GetBuffer();
		}
	}
}
