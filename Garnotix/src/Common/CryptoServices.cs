using System;
using System.Security.Cryptography;
using System.IO;

namespace Garnotix.Common
{
	//! Class containing methods for handling data in a secure way.
	public static class CryptoServices
	{
		//! Encrypts the passed string by using the given key and initialization vector.
		//! \param data The data which shall be encrypted.
		//! \param key The key which is used for encrypting the data.
		//! \param iv The initializetion vector which is used for encrypting the data.
		//! \returns The encrypted data.
		public static Byte[] Encrypt(String data, Byte[] key, Byte[] iv)
		{
			using(MemoryStream result = new MemoryStream())
			{
				using (DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider())
				{
					using (CryptoStream cryptoStream = new CryptoStream(result, cryptoProvider.CreateEncryptor(key, iv), CryptoStreamMode.Write))
					{
						// Disposing the writer flushes it and closes the crypto stream, which
						// writes the final padded block, so the result is read only after these
						// using blocks end.
						using (StreamWriter writer = new StreamWriter(cryptoStream))
						{
							// StreamWriter writes UTF-8 by default, and the StreamReader in
							// Decrypt reads UTF-8 by default, so both sides must keep the same
							// encoding.
							writer.Write(data);
						}
					}
				}

				// MemoryStream.ToArray still works after the stream has been closed by the crypto
				// stream.
				return result.ToArray();
			}
		}

		//! Decrypts the passed string by using the given key and initialization vector.
		//! \param encryptedData The encryted data which shall be decrypted.
		//! \param key The key which is used for encrypting the data.
		//! \param iv The initializetion vector which is used for encrypting the data.
		//! \returns The decrypted data as a string.
		public static String Decrypt(Byte[] encryptedData, Byte[] key, Byte[] iv)
		{
			using(MemoryStream encryptedStream = new MemoryStream(encryptedData))
			{
				using (DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider())
				{
					// The key and iv must be the ones used by Encrypt; data produced any other way
					// can make reading fail with a CryptographicException.
					using (CryptoStream cryptoStream = new CryptoStream(encryptedStream, cryptoProvider.CreateDecryptor(key, iv), CryptoStreamMode.Read))
					{
						using (StreamReader reader = new StreamReader(cryptoStream))
						{
						    return (reader.ReadToEnd());
						}
					}
				}
			}
		}

		//! Generates a new key for encrypting and decrypting secure data.
		//! \returns A new key for encrypting and decrypting secure data.
		public static Byte[] GetNewKey()
		{
			using(DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider())
			{
				cryptoProvider.GenerateKey();
				// The key and the IV come from separate provider instances, so callers must store
				// both and pass them together.
				return(cryptoProvider.Key);
			}
		}

		//! Generates a new initialization vector for encrypting and decrypting secure data.
		//! \returns A new initialization vector for encrypting and decrypting secure data.
		public static Byte[] GetNewIV()
		{
			using(DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider())
			{
				cryptoProvider.GenerateIV();
				return(cryptoProvider.IV);
			}
		}
	}
}
