/*
 * The server's half of the client's EncryptionInstance: a fresh AES-256 key per session, sealed to
 * the public key the client sent with RSA-OAEP (SHA-256), then the client's encrypted strings opened
 * with it and the server's sealed for it. The string layout is EncryptionInstance's: the UTF-8 length as a 7-bit int, a 12-byte
 * nonce, the 16-byte tag, the ciphertext.
 */
using System.Security.Cryptography;
using System.Text;
using BELRIRA.Core.IO;

namespace BELRIRA.Stubs
{
	internal sealed class ServerEncryption
	{
		private readonly byte[] _Key = RandomNumberGenerator.GetBytes(32);

		internal byte[] SealKeyFor(byte[] clientPublicKey)
		{
			using RSA rsa = RSA.Create();
			rsa.ImportSubjectPublicKeyInfo(clientPublicKey, out _);
			return rsa.Encrypt(_Key, RSAEncryptionPadding.OaepSHA256);
		}

		internal string Open(IReader reader)
		{
			int length = reader.Read7BitInt();
			byte[] nonce = reader.ReadBytes(12), tag = reader.ReadBytes(16), sealedText = reader.ReadBytes(length);
			byte[] text = new byte[length];
			using AesGcm aes = new AesGcm(_Key, tag.Length);
			aes.Decrypt(nonce, sealedText, tag, text);
			return Encoding.UTF8.GetString(text);
		}

		internal void Seal(IWriter writer, string value)
		{
			byte[] text = Encoding.UTF8.GetBytes(value ?? string.Empty);
			byte[] nonce = RandomNumberGenerator.GetBytes(12), tag = new byte[16], sealedText = new byte[text.Length];
			using AesGcm aes = new AesGcm(_Key, tag.Length);
			aes.Encrypt(nonce, text, sealedText, tag);
			writer.Write7BitInt(text.Length);
			writer.Write(nonce);
			writer.Write(tag);
			writer.Write(sealedText);
		}
	}
}
