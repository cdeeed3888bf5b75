using System;
using System.Security.Cryptography;
using System.Text;

// DES-CBC with the key's first 8 bytes and a fixed IV, Base64 out: the billing page decrypts the vid with the same key and IV.
public class Encryption64
{
    private static readonly byte[] IV = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };

    public string Encrypt(string text, string key)
    {
        using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
        using (ICryptoTransform encryptor = des.CreateEncryptor(Encoding.UTF8.GetBytes(key.Substring(0, 8)), IV))
        {
            byte[] input = Encoding.UTF8.GetBytes(text);
            // Padding rounds up to 8-byte blocks: 5 bytes of text give 8 bytes, or 12 Base64
            // characters.
            return Convert.ToBase64String(encryptor.TransformFinalBlock(input, 0, input.Length));
        }
    }
}
