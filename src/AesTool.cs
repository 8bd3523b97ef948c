/*
 * Encrypts and decrypts UTF-8 strings with AES in CBC mode with PKCS7 padding, using a 128-bit key
 * and block, and carries ciphertext as Base64. Both methods build the key and IV the same way, so
 * text round-trips only when AESDecrypt gets the same password and iv that AESEncrypt was given.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class AesTool
{
    public static string AESEncrypt(string text, string password, string iv)
    {
        var rijndaelCipher = new RijndaelManaged
        {
            Mode = CipherMode.CBC,
            Padding = PaddingMode.PKCS7,
            KeySize = 128,
            BlockSize = 128
        };

        var pwdBytes = System.Text.Encoding.UTF8.GetBytes(password);
        // The key is the password's UTF-8 bytes cut or zero-filled to 16: a 3-byte password leaves
        // 13 trailing zero bytes, and a 20-byte one loses its last 4.
        var keyBytes = new byte[16];
        var len = pwdBytes.Length;
        if (len > keyBytes.Length) len = keyBytes.Length;
        Array.Copy(pwdBytes, keyBytes, len);
        rijndaelCipher.Key = keyBytes;
        // The iv must encode to exactly 16 UTF-8 bytes, or setting IV throws.
        var ivBytes = Encoding.UTF8.GetBytes(iv);
        rijndaelCipher.IV = ivBytes;
        var transform = rijndaelCipher.CreateEncryptor();
        var plainText = Encoding.UTF8.GetBytes(text);
        return Convert.ToBase64String(transform.TransformFinalBlock(plainText, 0, plainText.Length));
    }

    public static string AESDecrypt(string text, string password, string iv)
    {
        var rijndaelCipher = new RijndaelManaged();
        rijndaelCipher.Mode = CipherMode.CBC;
        rijndaelCipher.Padding = PaddingMode.PKCS7;
        rijndaelCipher.KeySize = 128;
        rijndaelCipher.BlockSize = 128;
        var encryptedData = Convert.FromBase64String(text);
        var pwdBytes = System.Text.Encoding.UTF8.GetBytes(password);
        var keyBytes = new byte[16];
        var len = pwdBytes.Length;
        if (len > keyBytes.Length) len = keyBytes.Length;
        Array.Copy(pwdBytes, keyBytes, len);
        rijndaelCipher.Key = keyBytes;
        var ivBytes = Encoding.UTF8.GetBytes(iv);
        rijndaelCipher.IV = ivBytes;
        var transform = rijndaelCipher.CreateDecryptor();
        var plainText = transform.TransformFinalBlock(encryptedData, 0, encryptedData.Length);
        return Encoding.UTF8.GetString(plainText);
    }
}
