namespace Utilities.CryptographyUtility
{
    public interface ICryptographyUtility
    {
        /// <summary>
        /// Turns the Base64 text of an AES-256-CBC ciphertext back into its UTF-8 text.
        /// </summary>
        string Decrypt(string cipherText);
    }
}
