using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Encrypts the save text (main file, backup and the "uid5" PlayerPrefs value) with AES under a
/// fixed app key. The result is Base64 of IV + cipher text + HMAC tag. Decrypt checks the tag
/// first, so text that Encrypt did not make throws instead of decoding to garbage; GameData then
/// falls back to the backup file.
/// </summary>
public static class Crypt
{
    const string APP_KEY_TEXT = "AnimalBlocks.SaveData.v1";

    const int IV_LENGTH = 16;

    const int TAG_LENGTH = 32;

    static readonly byte[] aesKey = DeriveKey("aes");

    static readonly byte[] macKey = DeriveKey("mac");

    /// <summary>
    /// Two separate keys are made from the one app key, one for AES and one for the HMAC tag.
    /// </summary>
    static byte[] DeriveKey(string purpose)
    {
        return SHA256.HashData(Encoding.UTF8.GetBytes(APP_KEY_TEXT + "/" + purpose));
    }

    public static string Encrypt(string plainText)
    {
        if (plainText == null)
        {
            throw new ArgumentNullException("plainText");
        }

        using (Aes aes = Aes.Create())
        {
            aes.Key = aesKey;
            // A fresh IV per call, so the same text never gives the same output twice.
            byte[] iv = RandomNumberGenerator.GetBytes(IV_LENGTH);
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), iv, PaddingMode.PKCS7);

            byte[] body = new byte[IV_LENGTH + cipher.Length];
            Buffer.BlockCopy(iv, 0, body, 0, IV_LENGTH);
            Buffer.BlockCopy(cipher, 0, body, IV_LENGTH, cipher.Length);

            byte[] tag = HMACSHA256.HashData(macKey, body);

            byte[] all = new byte[body.Length + TAG_LENGTH];
            Buffer.BlockCopy(body, 0, all, 0, body.Length);
            Buffer.BlockCopy(tag, 0, all, body.Length, TAG_LENGTH);
            return Convert.ToBase64String(all);
        }
    }

    /// <summary>
    /// Throws FormatException for text that is not Base64 and CryptographicException for text
    /// that is too short, was changed, or was made under another key.
    /// </summary>
    public static string Decrypt(string encryptedText)
    {
        if (encryptedText == null)
        {
            throw new ArgumentNullException("encryptedText");
        }

        byte[] all = Convert.FromBase64String(encryptedText.Trim());

        // The shortest valid text is one IV, one padded AES block and the tag.
        if (all.Length < IV_LENGTH + 16 + TAG_LENGTH)
        {
            throw new CryptographicException("Encrypted text is too short.");
        }

        int bodyLength = all.Length - TAG_LENGTH;
        byte[] body = new byte[bodyLength];
        byte[] tag = new byte[TAG_LENGTH];
        Buffer.BlockCopy(all, 0, body, 0, bodyLength);
        Buffer.BlockCopy(all, bodyLength, tag, 0, TAG_LENGTH);

        byte[] expectedTag = HMACSHA256.HashData(macKey, body);
        if (!CryptographicOperations.FixedTimeEquals(tag, expectedTag))
        {
            throw new CryptographicException("Encrypted text failed its integrity check.");
        }

        byte[] iv = new byte[IV_LENGTH];
        byte[] cipher = new byte[bodyLength - IV_LENGTH];
        Buffer.BlockCopy(body, 0, iv, 0, IV_LENGTH);
        Buffer.BlockCopy(body, IV_LENGTH, cipher, 0, cipher.Length);

        using (Aes aes = Aes.Create())
        {
            aes.Key = aesKey;
            byte[] plain = aes.DecryptCbc(cipher, iv, PaddingMode.PKCS7);
            return Encoding.UTF8.GetString(plain);
        }
    }
}
