using UnityEngine;
using System.Linq;
using System.Security.Cryptography;

public static class EncryptionUtils
{
	public const string k_encryptionHeaderString = "Not for YOU!";
	private static readonly byte[] k_aesBase = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
												  0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
	};
	public static readonly byte[] k_encryptionHeader = { 0x4E, 0x6F, 0x74, 0x20, 0x66, 0x6F, 0x72, 0x20, 0x59, 0x4F, 0x55, 0x21 };

	public static byte[] Encrypt(byte[] in_data, string in_key)
	{
		return Encrypt(in_data, 0, in_data.Length, in_key);
	}

	/// <summary>
	/// Output is one IV-length byte, then the IV, then the CBC/PKCS7 ciphertext, which is the
	/// layout Decrypt reads. Since a fresh IV is made on every call, equal inputs encrypt
	/// differently.
	/// </summary>
	public static byte[] Encrypt(byte[] in_data, int in_startIdx, int in_length, string in_key)
	{
		var rijndaelManaged = new RijndaelManaged();
		rijndaelManaged.Key = GenerateAESKey(in_key);
		rijndaelManaged.Mode = CipherMode.CBC;
		rijndaelManaged.Padding = PaddingMode.PKCS7;
		rijndaelManaged.GenerateIV(); // This is in cleartext, which is safe: http://security.stackexchange.com/questions/17044/when-using-aes-what-is-the-value-of-the-iv-and-why-should-it-be-kept-secret
		var transform = rijndaelManaged.CreateEncryptor();

		var encrypted = transform.TransformFinalBlock(in_data, in_startIdx, in_length);
		var concatenated = new byte[1 + rijndaelManaged.IV.Length + encrypted.Length];
		int cIdx = 0;

		// First byte stores the length of the initial vector that we use here so that we can read it back later on
		concatenated[cIdx] = (byte)(rijndaelManaged.IV.Length);
		cIdx++;

		for (int idx = 0; idx < rijndaelManaged.IV.Length; ++idx)
		{
			concatenated[cIdx] = rijndaelManaged.IV[idx];
			cIdx++;
		}

		for (int idx = 0; idx < encrypted.Length; ++idx)
		{
			concatenated[cIdx] = encrypted[idx];
			cIdx++;
		}

		return concatenated;
	}

	public static byte[] Decrypt(byte[] in_data, string in_key)
	{
		return Decrypt(in_data, 0, in_data.Length, in_key);
	}

	public static byte[] Decrypt(byte[] in_data, int in_startIdx, int in_length, string in_key)
	{
		// The first byte is the length of initial vector
		var ivSize = in_data[in_startIdx];

		// Then the next N bytes are the initial vector
		var iv = new byte[ivSize];
		for (int idx = 0; idx < ivSize; ++idx)
		{
			iv[idx] = in_data[in_startIdx + idx + 1];
		}

		// Then, the rest of our bytes are our encrypted data
		var rijndaelManaged = new RijndaelManaged();
		rijndaelManaged.Key = GenerateAESKey(in_key);
		rijndaelManaged.IV = iv;
		rijndaelManaged.Mode = CipherMode.CBC;
		rijndaelManaged.Padding = PaddingMode.PKCS7;
		var transform = rijndaelManaged.CreateDecryptor();

		// in_length includes the length byte and the IV, so both are subtracted before decrypting.
		return transform.TransformFinalBlock(in_data, (in_startIdx + ivSize + 1), in_length - (ivSize + 1));
	}

	public static byte[] GenerateAESKey(string in_string)
	{
		// Create a key of length 32
		// that has each character of in_string repeated over the block
		var key = new byte[32];
		for (int idx = 0; idx < 32; ++idx)
		{
			key[idx] = k_aesBase[idx];
		}

		// Runs at least 32 times so every key byte gets input. Longer strings wrap and add onto
		// earlier bytes, with byte additions wrapping modulo 256. in_key must be non-empty, or the
		// modulo divides by zero.
		for (int idx = 0, l = Mathf.Max(in_string.Length, 32); idx < l; ++idx)
		{
			key[idx & 31] += (byte)in_string[idx % in_string.Length];
		}

		return key;
	}
}
