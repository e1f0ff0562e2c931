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
      // A fresh random IV per call, so the same text encrypts to different output each time.
      var iv = RandomizeIV();

      using (var transform = _algorithm.CreateEncryptor(_key, iv))
      {
        // Text is encoded as UTF-16, and Decrypt must decode with the same encoding.
        var buf0 = Encoding.Unicode.GetBytes(text);
        var buf1 = transform.TransformFinalBlock(buf0, 0, buf0.Length);
        // The output is the Base64 of the 8-byte IV followed by the ciphertext, and Decrypt splits
        // the input at that offset.
        return Convert.ToBase64String(iv.Concat(buf1).ToArray());
      }
    }

    public string Decrypt(string text)
    {
      var buf = Convert.FromBase64String(text);
      var iv = buf.Take(_IVLength).ToArray();
      var buf1 = buf.Skip(_IVLength).ToArray();

      using (var transform = _algorithm.CreateDecryptor(_key, iv))
      {
        var buf2 = transform.TransformFinalBlock(buf1, 0, buf1.Length);
        return Encoding.Unicode.GetString(buf2);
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

    private readonly int _IVLength = 8;
    private static readonly byte[] _key = { 0x39, 0x31, 0x85, 0x1F, 0xAB, 0x7B, 0xF4, 0x0D };
  }
}
