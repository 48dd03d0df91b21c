/*
 * Contract pairing Encode and Decode with salt-based Encrypt and Decrypt, plus helpers that
 * produce a random index and a new salt string.
 */
namespace PriraVik.Client.Infrastructure.Services
{
    public interface IEncryptionHelper
    {
        string Decode(string s);

        string CreateNewSalt(int startIndex, int length);

        int RandomIndex(int length);

        string Encode(string s);

        string Encrypt(string value, string salt);
        string Decrypt(string value, string salt);
    }
}
