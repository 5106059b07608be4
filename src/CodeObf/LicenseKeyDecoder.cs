using System;
using System.IO;
using System.Security.Cryptography;
using System.Reflection;

namespace CodeObf
{
	/// <summary>
	/// Reads a short header from the stream, then optionally DES-decrypts and Deflate-decompresses
	/// the rest into shared static buffers.
	/// </summary>
	internal class LicenseKeyDecoder
	{
		private static readonly object lockObj = new object();

		// Work buffers for decryption and decompression.
		private static readonly MemoryStream _key1 = null;
		private static readonly MemoryStream _key2 = null;
		/// <summary>
		/// Both work buffers are shared by every call, so Decode serializes access to them through
		/// lockObj.
		/// </summary>
		static LicenseKeyDecoder()
		{
			_key1 = new MemoryStream(0);
			_key2 = new MemoryStream(0);
			lockObj = new object();
		}

		// Gets the license key decrypted and decompressed in memory.
		static internal byte[] Decode(Stream waf)
		{
			lock (lockObj)
			{
				return GetBuffer(0, waf);
			}
		}

		// Falls back to an unlocked read when locking is not permitted by the host.
		static internal byte[] DecodeSafe(sbyte _i, Stream waf)
		{
			try {
				return Decode(waf);
			}
			catch (System.Security.HostProtectionException) {
				return GetBuffer(0, waf);
			}
		}

		/// <summary>
		/// Header is one flag byte stored inverted, then two skipped bytes. Example: a stored 0xF5
		/// inverts to low bits 0x0A, which sets bit 2 (decrypt) and bit 8 (decompress). On an empty
		/// stream ReadByte gives -1, which inverts to 0, so neither step runs.
		/// </summary>
		static internal byte[] GetBuffer(sbyte dummy, Stream waf)
		{
			Stream strin = waf;
			MemoryStream outBuf = null;

			ushort flags = (ushort) waf.ReadByte();
			flags = (ushort) ~flags;
			for (int i=1; i < 3; i++) { // Skip license version number.
				waf.ReadByte();
			}

			// Check if key is encrypted.
			if ((flags & 2) != 0)
			{
				byte[] key, iv;
				DESCryptoServiceProvider desCrypto = new DESCryptoServiceProvider();

				// Get the decryption's initalization vector.
				iv = new byte[8];
				// IV and key are 8 bytes each, the DES block and key size.
				waf.Read(iv, 0, 8);
				desCrypto.IV = iv;

				// Get the decryption key.
				key = new byte[8];
				int numKeyBytes = waf.Read(key, 0, 8);
				// A key of only zero bytes is replaced by the public key token of the assembly.
				bool allZero = true;
				foreach (byte b in key) {
					if (b != 0) {
						allZero = false;
						break;
					}
				}
				if (allZero) {
					key = GetPublicKeyTokenFromAssembly(Assembly.GetExecutingAssembly());
				}
				desCrypto.Key = key;

				// Decrypt the input stream.
				_key1.Position = 0;
				int iBlockSize, oBlockSize;
				ICryptoTransform decryptor = desCrypto.CreateDecryptor();
				{
					iBlockSize = decryptor.InputBlockSize;
					oBlockSize = decryptor.OutputBlockSize;
					byte[] inBuf = new byte[iBlockSize];
					byte[] outBuf2 = new byte[decryptor.OutputBlockSize];
					// The loop always leaves the last full or partial block for
					// TransformFinalBlock, which removes the padding. Example: position 19, length
					// 43: two blocks go through the loop and the final 8 bytes are passed to
					// TransformFinalBlock.
					long restBytes = waf.Position;
					while (restBytes+iBlockSize < waf.Length)
					{
						waf.Read(inBuf, 0, iBlockSize);
						int outputLen = decryptor.TransformBlock(inBuf, 0, iBlockSize, outBuf2, 0);
						_key1.Write(outBuf2, 0, outputLen);
						restBytes += iBlockSize;
					}
					waf.Read(inBuf, 0, (int) (waf.Length-restBytes));
					byte[] outByte = decryptor.TransformFinalBlock(inBuf, 0, (int)(waf.Length-restBytes));
					_key1.Write(outByte, 0, outByte.Length);
				}
				// Decompression reads the decrypted bytes from their start, and this buffer is the
				// result if decompression is not requested or fails.
				strin = _key1;
				strin.Position = 0;
				outBuf = _key1;
			}

			// Check if key is compressed.
			if ((flags & 8) != 0)
			{
				try {
					_key2.Position = 0;
					System.IO.Compression.DeflateStream decompresser;
					// Reads in 1000-byte chunks and stops at the first shorter read. Any exception
					// leaves outBuf as it was before this step.
					decompresser = new System.IO.Compression.DeflateStream(strin, System.IO.Compression.CompressionMode.Decompress);
					int count, decBufSize = 1000;
					byte[] decBuf = new byte[decBufSize];
					do {
						count = decompresser.Read(decBuf, 0, decBufSize);
						if (count > 0)
						_key2.Write(decBuf, 0, count);
					} while (count >= decBufSize);
					outBuf = _key2;
				} catch (System.Exception) {
				}
			}

			if (outBuf != null) {
				return outBuf.ToArray();
			}
			else {
				// Neither encrypted nor compressed.
				byte[] uncompOut = new byte[waf.Length-waf.Position];
				waf.Read(uncompOut, 0, uncompOut.Length);
				return uncompOut;
			}
		}


		// Retrieves the simple name from the assembly's FullName property.
		private static string GetSimpleAssemblyName(Assembly asm)
		{
			string fullName = asm.FullName;
			int firstComma = fullName.IndexOf(',');
			if (firstComma >= 0) {
				fullName = fullName.Substring(0, firstComma);
			}
			return fullName;
		}

		// Retrieves the public key token from the assembly's FullName property.
		private static byte[] GetPublicKeyTokenFromAssembly(Assembly asm) {
			try {
				string fullName = asm.FullName;
				int indexOfKey = fullName.IndexOf("PublicKeyToken=");
				if (indexOfKey < 0) {
					// Try lowercase as well.
					indexOfKey = fullName.IndexOf("publickeytoken=");
				}
				if (indexOfKey < 0) {
					// No public key token found.
					return null;
				}

				// 15 is the length of "PublicKeyToken="; a value starting with n is "null",
				// meaning the assembly has no token.
				indexOfKey += 15;

				if (fullName[indexOfKey] == 'n' || fullName[indexOfKey] == 'N') {
					return null;
				}
				string pkt = fullName.Substring(indexOfKey, 16);
				// Parse the public key token into a long value (8 bytes):
				long pktUL = Int64.Parse(pkt, System.Globalization.NumberStyles.HexNumber);
				// On a little-endian machine GetBytes puts the low byte first, so the reverse
				// restores text order: "0123456789abcdef" becomes 01 23 45 67 89 ab cd ef.
				byte[] pktArray = BitConverter.GetBytes(pktUL);
				Array.Reverse(pktArray);
				return pktArray;
			}
			catch {
				// Could not access key due to run time restrictions.
			}
			return null;
		}
	}
}
