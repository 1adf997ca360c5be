using System.Security.Cryptography;
using System.Text;

namespace Utilities.CryptographyUtility
{
    /// <summary>
    /// Decrypts the text of Application.cfg: AES-256-CBC with PKCS7 padding, Base64 encoded, under
    /// the key and IV below.
    /// </summary>
    public class CryptographyUtility : ICryptographyUtility
    {
        private static readonly byte[] Key = Convert.FromHexString("b95189ae67130cda6ad9863fd71c99105ffc553cd14e4bb26d14e8c75bb7f8e6");
        private static readonly byte[] IV = Convert.FromHexString("1203ae94dafb6b8f3ba753f1c3a7091b");

        public string Decrypt(string cipherText)
        {
            using var aes = Aes.Create();
            aes.Key = Key;
            var plain = aes.DecryptCbc(Convert.FromBase64String(cipherText.Trim()), IV, PaddingMode.PKCS7);
            return Encoding.UTF8.GetString(plain);
        }
    }
}
