// Stand-in for Unity.IO.Compression.DeflateStream: handed on to System.IO.Compression.DeflateStream.
using System.IO;

namespace Unity.IO.Compression
{
	public class DeflateStream : System.IO.Compression.DeflateStream
	{
		public DeflateStream(Stream stream, CompressionMode mode)
			: base(stream, (System.IO.Compression.CompressionMode)mode)
		{
		}
	}
}
