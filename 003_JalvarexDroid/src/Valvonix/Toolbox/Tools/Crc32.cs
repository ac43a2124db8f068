namespace Valvonix.Toolbox.Tools
{
	/// <summary>
	/// CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320), the checksum Nordic's Secure DFU reports.
	/// </summary>
	public class Crc32
	{
		public uint ComputeChecksum(byte[] data, int offset, int length)
		{
			// offset and length must lie within data, or the span constructor throws.
			return System.IO.Hashing.Crc32.HashToUInt32(new System.ReadOnlySpan<byte>(data, offset, length));
		}
	}
}
