using System;
using System.Security.Cryptography;
using System.Text;
using ValtaZo.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(ClsCrypto))]
namespace ValtaZo.Droid
{
    /// <summary>
    /// AES under a key made from the password (SHA-256 of it). The text is the random IV followed by
    /// the cipher text, as hex digits only, so it goes unencoded into a form body or a page.
    /// </summary>
    public class ClsCrypto : IClsCrypto
    {
        //用户认证所用的密钥
        private const string UserKey = "ValtaZo.UserConfig";

        public string Encrypt(string strPlainText, string password)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(password ?? ""));
                byte[] plain = Encoding.UTF8.GetBytes(strPlainText ?? "");
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                return BitConverter.ToString(aes.IV).Replace("-", "") + BitConverter.ToString(cipher).Replace("-", "");
            }
        }

        /// <summary>
        /// Returns "" for text that is not this cipher's or was made under another password.
        /// </summary>
        public string Decrypt(string strPlainText, string password)
        {
            try
            {
                string hex = strPlainText.Trim();
                byte[] data = new byte[hex.Length / 2];
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
                }
                using (Aes aes = Aes.Create())
                {
                    aes.Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(password ?? ""));
                    aes.IV = new ArraySegment<byte>(data, 0, 16).ToArray();
                    byte[] plain = aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16);
                    return Encoding.UTF8.GetString(plain);
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        public string EncryptUser(string pstr)
        {
            return Encrypt(pstr, UserKey);
        }

        public string DecryptUser(string pstr)
        {
            return Decrypt(pstr, UserKey);
        }
    }
}
