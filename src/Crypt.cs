using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Encrypts the save text (main file, backup and the "uid5" PlayerPrefs value) with AES under a
/// fixed key and IV, as Base64. Decrypt throws on text that is not Base64 or not whole AES blocks,
/// and GameData then falls back to the backup file.
/// </summary>
public static class Crypt
{
    static readonly byte[] key = Encoding.UTF8.GetBytes("save-data-aes-key-of-32-bytes!!!");

    static readonly byte[] iv = Encoding.UTF8.GetBytes("save-data-iv-16b");

    public static string Encrypt(string plainText)
    {
        using (Aes aes = Aes.Create())
        using (ICryptoTransform encryptor = aes.CreateEncryptor(key, iv))
        {
            byte[] plain = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
        }
    }

    public static string Decrypt(string encryptedText)
    {
        using (Aes aes = Aes.Create())
        using (ICryptoTransform decryptor = aes.CreateDecryptor(key, iv))
        {
            byte[] cipher = Convert.FromBase64String(encryptedText);
            return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
        }
    }
}
