/*
 * Two-value action selector where Encrypt starts at 1, so Decrypt is 2.
 */
namespace PriraVik.Encryption
{
    enum EncryptionActionType
    {
        Encrypt = 1,
        Decrypt
    }
}
