// Stand-in for DamienG.Security.Cryptography.Crc32: the standard CRC-32, handed on to System.IO.Hashing.Crc32.
namespace DamienG.Security.Cryptography
{
	public static class Crc32
	{
		public static uint Compute(byte[] buffer)
		{
			return System.IO.Hashing.Crc32.HashToUInt32(buffer);
		}
	}
}
