/*
 * Encrypts a string with an RSA public key given as Base64 or PEM text. encryptData cleans the key
 * text, ReadPublicKey walks its DER structure with ReadHeader and ReadInteger over one
 * BinaryReader, and the modulus and exponent are imported into RSACryptoServiceProvider. The reads
 * must follow the structure's order, because each one consumes bytes from the shared stream.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Common
{
    public static class RSAFromPkcs8
    {
        /// <summary>
        /// RSA PKCS#1 v1.5 加密, 返回 Base64
        /// </summary>
        /// <param name="data">明文</param>
        /// <param name="publicKey">X.509 SubjectPublicKeyInfo 公钥 (Base64, 可带 PEM 头尾与换行)</param>
        /// <param name="input_charset">编码, 为空时 UTF-8</param>
        public static string encryptData(string data, string publicKey, string input_charset)
        {
            Encoding encoding = string.IsNullOrEmpty(input_charset) ? Encoding.UTF8 : Encoding.GetEncoding(input_charset);
            // Removes the PEM lines, literal backslash-n pairs such as those in JSON-escaped text,
            // and real line breaks, leaving plain Base64.
            string base64 = publicKey.Replace("-----BEGIN PUBLIC KEY-----", "").Replace("-----END PUBLIC KEY-----", "")
                .Replace("\\n", "").Replace("\r", "").Replace("\n", "").Trim();
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(ReadPublicKey(Convert.FromBase64String(base64)));
                // false selects PKCS#1 v1.5 padding, which allows at most the key size minus 11
                // bytes of encoded data, so a 1024-bit key takes up to 117 bytes.
                return Convert.ToBase64String(rsa.Encrypt(encoding.GetBytes(data), false));
            }
        }

        /// <summary>SEQUENCE { SEQUENCE { 算法 }, BIT STRING { SEQUENCE { INTEGER n, INTEGER e } } }</summary>
        static RSAParameters ReadPublicKey(byte[] der)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(der)))
            {
                ReadHeader(reader, 0x30);
                int algorithm = ReadHeader(reader, 0x30);
                reader.ReadBytes(algorithm);
                ReadHeader(reader, 0x03);
                reader.ReadByte(); // 未用位数
                ReadHeader(reader, 0x30);
                return new RSAParameters() { Modulus = ReadInteger(reader), Exponent = ReadInteger(reader) };
            }
        }

        static byte[] ReadInteger(BinaryReader reader)
        {
            byte[] value = reader.ReadBytes(ReadHeader(reader, 0x02));
            int skip = 0;
            while (skip < value.Length - 1 && value[skip] == 0) skip++;
            byte[] result = new byte[value.Length - skip];
            Array.Copy(value, skip, result, 0, result.Length);
            return result;
        }

        static int ReadHeader(BinaryReader reader, byte tag)
        {
            if (reader.ReadByte() != tag) throw new CryptographicException("公钥格式错误");
            int length = reader.ReadByte();
            // In the long form, the low seven bits count the length bytes that follow, read
            // big-endian: 82 01 0A gives a count of 2 and a length of 266.
            if (length > 0x80)
            {
                int count = length & 0x7f;
                length = 0;
                for (int i = 0; i < count; i++) length = (length << 8) | reader.ReadByte();
            }
            return length;
        }
    }
}
