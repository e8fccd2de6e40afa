/*
 * Internal contract for string encryption and decryption with a key.
 */
namespace ZalneLix.UMS_Pro.Tools
{
    internal interface IAES
    {
        string Decrypt(string ciphertext, string key);
        string Encrypt(string plainText, string key);
    }
}
