/*
 * AES-CBC helpers with the output laid out as IV followed by cipher text. EncryptAES prefixes the
 * random IV of its new Aes instance, and DecryptAES splits the first block of bytes back off as
 * the IV.
 */
using System;
using System.Security.Cryptography;

namespace Telvatra.Cryptography
{
    /// <summary>
    /// AES (CBC, PKCS7) with a fresh random IV written in front of the cipher text.
    /// </summary>
    public static class EncryptUtils
    {
        public static byte[] EncryptAES(byte[] data, byte[] key)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                var iv = aes.IV;
                var encrypted = aes.EncryptCbc(data, iv);
                var result = new byte[iv.Length + encrypted.Length];
                iv.CopyTo(result, 0);
                encrypted.CopyTo(result, iv.Length);
                return result;
            }
        }

        public static byte[] DecryptAES(byte[] data, byte[] key)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                // BlockSize is 128 bits, so the first 16 bytes are the IV. Data shorter than 16
                // bytes makes the span constructor throw.
                int ivLength = aes.BlockSize / 8;
                return aes.DecryptCbc(new ReadOnlySpan<byte>(data, ivLength, data.Length - ivLength), new ReadOnlySpan<byte>(data, 0, ivLength));
            }
        }
    }
}
