/// <summary>
/// CRC-32 checksum calculation using a precomputed lookup table.
/// </summary>
public static class CRC
{
	private static uint[] s_crc32Table;
	private static uint s_ulPolynomial;

	static CRC()
	{
		s_crc32Table = new uint[256];
		// Standard CRC-32 generator polynomial in MSB-first form; the table build reflects it into
		// the LSB-first order that CalculateCRC32 uses.
		s_ulPolynomial = 0x04C11DB7u;
		InitCRCTable();
	}

	public static uint CalculateCRC32(byte[] in_buffer)
	{
		// The running value is pre- and post-inverted with all ones, so an empty buffer returns
		// 0xFFFFFFFF ^ 0xFFFFFFFF = 0.
		uint crc = 0xFFFFFFFFu;
		for (uint i = 0; i < in_buffer.Length; ++i)
		{
			crc = (crc >> 8) ^ s_crc32Table[(crc & 0xFFu) ^ in_buffer[i]];
		}
		return crc ^ 0xFFFFFFFFu;
	}

	private static void InitCRCTable()
	{
		for (uint entry = 0; entry <= 0xFFu; ++entry)
		{
			s_crc32Table[entry] = Reflect(entry, 8) << 24;
			for (uint bit = 0; bit < 8; ++bit)
			{
				uint xorValue = (s_crc32Table[entry] & 0x80000000u) != 0 ? s_ulPolynomial : 0u;
				s_crc32Table[entry] = (s_crc32Table[entry] << 1) ^ xorValue;
			}
			s_crc32Table[entry] = Reflect(s_crc32Table[entry], 32);
		}
	}

	/// <summary>
	/// Reverses the lowest ch bits of re; for example, Reflect(1, 8) sets bit 7 and returns 0x80.
	/// </summary>
	private static uint Reflect(uint re, byte ch)
	{
		uint value = 0;
		for (int i = 1; i < ch + 1; ++i)
		{
			if ((re & 1u) != 0)
			{
				value |= 1u << (ch - i);
			}
			re >>= 1;
		}
		return value;
	}
}
