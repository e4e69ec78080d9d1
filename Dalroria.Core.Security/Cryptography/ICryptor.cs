/*
 * Encrypts text to bytes and decrypts those bytes back to text.
 */
namespace Dalroria.Core.Security.Cryptography
{
    public interface ICryptor
    {
        byte[] Encrypt(string text);

        string Decrypt(byte[] data);
    }
}
