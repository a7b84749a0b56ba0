// Stand-in for Unity.IO.Compression.CompressionMode: same values as System.IO.Compression.CompressionMode.
namespace Unity.IO.Compression
{
	public enum CompressionMode
	{
		Decompress = 0,
		Compress = 1
	}
}
