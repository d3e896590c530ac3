using System.Security.Cryptography;
using System.Text;

namespace QuavoTo
{
	/// <summary>
	/// Encryption of downloaded assets before they are written: AES in CBC mode with a key made from the master key
	/// and the asset's own key, and a random IV in front of the data.
	/// </summary>
	public static class Crypt
	{
		public enum CRYPT_TYPE
		{
			AES_256,
		}

		public static string MasterKey = "QuavoTo";

		public static byte[] EncryptAES(byte[] data, string masterKey, string key, CRYPT_TYPE type)
		{
			using (Aes aes = Aes.Create())
			{
				aes.KeySize = 256;
				aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(masterKey + key));
				aes.GenerateIV();
				byte[] body = aes.EncryptCbc(data, aes.IV);
				byte[] result = new byte[aes.IV.Length + body.Length];
				aes.IV.CopyTo(result, 0);
				body.CopyTo(result, aes.IV.Length);
				return result;
			}
		}
	}
}
