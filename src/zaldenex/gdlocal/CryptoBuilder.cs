/*
 * RSA "public-key decryption" of a licence: the issuer encrypts with its private key (PKCS#1 v1.5
 * padding), so the text is recovered here with the public key alone, block by block
 * (m = c^e mod n). The cipher text is Base64; the public key is PEM or .NET XML key text.
 */
using System;
using System.IO;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace zaldenex.gdlocal
{
    public static class CryptoBuilder
    {
        public static string DecryptByPublicKey(string cipher, string publicKey)
        {
            RSAParameters key;
            using (RSA rsa = RSA.Create())
            {
                if (publicKey.TrimStart().StartsWith("<"))
                    rsa.FromXmlString(publicKey);
                else
                    rsa.ImportFromPem(publicKey);
                key = rsa.ExportParameters(false);
            }

            int blockSize = key.Modulus.Length;
            BigInteger n = new BigInteger(key.Modulus, true, true);
            BigInteger e = new BigInteger(key.Exponent, true, true);

            byte[] data = Convert.FromBase64String(cipher.Trim());
            if (data.Length == 0 || data.Length % blockSize != 0)
                throw new CryptographicException("密文长度错误");

            using (MemoryStream output = new MemoryStream())
            {
                for (int offset = 0; offset < data.Length; offset += blockSize)
                {
                    byte[] block = new byte[blockSize];
                    Array.Copy(data, offset, block, 0, blockSize);
                    BigInteger c = new BigInteger(block, true, true);
                    if (c >= n)
                        throw new CryptographicException("密文错误");

                    byte[] m = BigInteger.ModPow(c, e, n).ToByteArray(true, true);
                    // Left-pad to the block size: the leading 0x00 of the padding is lost in the
                    // number.
                    byte[] em = new byte[blockSize];
                    Array.Copy(m, 0, em, blockSize - m.Length, m.Length);
                    byte[] plain = RemovePadding(em);
                    output.Write(plain, 0, plain.Length);
                }
                return Encoding.UTF8.GetString(output.ToArray());
            }
        }

        /// <summary>
        /// PKCS#1 v1.5: 0x00, block type (1 for private-key encryption), at least 8 padding bytes,
        /// 0x00, then the data.
        /// </summary>
        private static byte[] RemovePadding(byte[] em)
        {
            if (em.Length < 11 || em[0] != 0x00 || (em[1] != 0x01 && em[1] != 0x02))
                throw new CryptographicException("填充错误");

            int sep = -1;
            for (int i = 2; i < em.Length; i++)
            {
                if (em[i] == 0x00)
                {
                    sep = i;
                    break;
                }
                if (em[1] == 0x01 && em[i] != 0xFF)
                    throw new CryptographicException("填充错误");
            }
            if (sep < 10)
                throw new CryptographicException("填充错误");

            byte[] plain = new byte[em.Length - sep - 1];
            Array.Copy(em, sep + 1, plain, 0, plain.Length);
            return plain;
        }
    }
}
