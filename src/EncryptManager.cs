using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// AES with a fixed key for values kept in PlayerPrefs, as Base64 text.
/// </summary>
public static class EncryptManager
{
    private static readonly byte[] key = Encoding.UTF8.GetBytes("r7Kp2xQm9Lw4Tz6B");

    private static readonly byte[] iv = Encoding.UTF8.GetBytes("c3Hn8Vd1Ys5Jf0Ga");

    public static string Encrypt(string text)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = key;
            return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), iv));
        }
    }

    /// <summary>
    /// A value this class did not make, the empty one too, gives "".
    /// </summary>
    public static string Decrypt(string text)
    {
        try
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(text), iv));
            }
        }
        catch (FormatException)
        {
            return "";
        }
        catch (CryptographicException)
        {
            return "";
        }
    }
}
