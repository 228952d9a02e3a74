/*
 * The client's half of the login encryption. The constructor makes an RSA key pair (2048 bits);
 * WriteMyAsymmetricPublicKey sends its public half (SubjectPublicKeyInfo DER, after a 7-bit length).
 * The server answers with a fresh 256-bit AES key encrypted to that public key with RSA-OAEP
 * (SHA-256), again after a 7-bit length; ReadSymmetricKey decrypts it with the private half and says
 * whether that worked. From then on EncryptString and DecryptString carry secrets (account name,
 * password, date of birth, email) as AES-GCM: the UTF-8 length as a 7-bit int, a random 12-byte
 * nonce, the 16-byte tag, then the ciphertext, which is as long as the UTF-8 text.
 */
using System.Security.Cryptography;
using System.Text;
using BELRIRA.Core.IO;

namespace BELRIRA.Core.Utilities
{
	internal sealed class EncryptionInstance
	{
		internal const int NonceSize = 12;
		internal const int TagSize = 16;
		internal const int SymmetricKeySize = 32;

		private readonly RSA _Asymmetric = RSA.Create(2048);
		private byte[] _SymmetricKey;

		internal void WriteMyAsymmetricPublicKey(IWriter stream)
		{
			byte[] publicKey = _Asymmetric.ExportSubjectPublicKeyInfo();
			stream.Write7BitInt(publicKey.Length);
			stream.Write(publicKey);
		}

		internal bool ReadSymmetricKey(IReader reader)
		{
			try
			{
				byte[] key = _Asymmetric.Decrypt(reader.ReadBytes(reader.Read7BitInt()), RSAEncryptionPadding.OaepSHA256);
				if (key.Length != SymmetricKeySize)
				{
					return false;
				}
				_SymmetricKey = key;
				return true;
			}
			catch (CryptographicException)
			{
				return false;
			}
		}

		internal void EncryptString(IWriter stream, string plainText)
		{
			byte[] plain = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
			byte[] nonce = RandomNumberGenerator.GetBytes(NonceSize);
			byte[] tag = new byte[TagSize];
			byte[] cipher = new byte[plain.Length];
			using (AesGcm aes = new AesGcm(_SymmetricKey, TagSize))
			{
				aes.Encrypt(nonce, plain, cipher, tag);
			}
			stream.Write7BitInt(plain.Length);
			stream.Write(nonce);
			stream.Write(tag);
			stream.Write(cipher);
		}

		internal string DecryptString(IReader reader)
		{
			int length = reader.Read7BitInt();
			byte[] nonce = reader.ReadBytes(NonceSize);
			byte[] tag = reader.ReadBytes(TagSize);
			byte[] cipher = reader.ReadBytes(length);
			byte[] plain = new byte[length];
			using (AesGcm aes = new AesGcm(_SymmetricKey, TagSize))
			{
				aes.Decrypt(nonce, cipher, tag, plain);
			}
			return Encoding.UTF8.GetString(plain);
		}
	}
}
