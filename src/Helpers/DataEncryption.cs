/*
 * Encrypts and decrypts strings using a DES instance and a fixed key held by the class. Crypt
 * draws a fresh random IV on every call and returns Base64 of the IV followed by the ciphertext.
 * Decrypt splits that buffer back at the IV length, so it only reverses output produced by Crypt.
 * Text is encoded as UTF-16 in both directions. Dispose releases the shared algorithm object.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace AspectAlarmNotifier.Helpers
{
  public class DataEncryption : IDisposable
  {
    public string Crypt(string text)
    {
      var iv = RandomizeIV();

      using (var transform = _algorithm.CreateEncryptor(_key, iv))
      {
        // Encoding.Unicode is UTF-16, so "ab" becomes 4 bytes, which padding fills out to one
        // 8-byte block.
        var plainBytes = Encoding.Unicode.GetBytes(text);
        var cipherBytes = transform.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
        return Convert.ToBase64String(iv.Concat(cipherBytes).ToArray());
      }
    }

    public string Decrypt(string text)
    {
      var buf = Convert.FromBase64String(text);
      // The first 8 bytes are the IV that Crypt prepended, and the remainder is the ciphertext.
      var iv = buf.Take(_IVLength).ToArray();
      var cipherBytes = buf.Skip(_IVLength).ToArray();

      using (var transform = _algorithm.CreateDecryptor(_key, iv))
      {
        var plainBytes = transform.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
        return Encoding.Unicode.GetString(plainBytes);
      }
    }

    private byte[] RandomizeIV()
    {
      using (var gen = new RNGCryptoServiceProvider())
      {
        var buf = new byte[_IVLength];
        gen.GetBytes(buf);
        return buf;
      }
    }

    public void Dispose()
    {
      _algorithm.Dispose();
    }

    private SymmetricAlgorithm _algorithm = DES.Create();

    /// <summary>
    /// Matches the DES 64-bit block size, which is the IV size the algorithm requires.
    /// </summary>
    private readonly int _IVLength = 8;
    private static readonly byte[] _key = { 0x39, 0x31, 0x85, 0x1F, 0xAB, 0x7B, 0xF4, 0x0D };
  }
}
