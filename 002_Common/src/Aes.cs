/*
 * Encrypts and decrypts strings with AES, returning Base64 text. Both methods derive the key and
 * IV from the same fixed password and salt, so anything Encrypt_AES produces can be turned back by
 * Decrypt_AES. The two methods share no other state.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Common
{
    public static class Aes
    {

        private static string m_SaltValue = "SALT_PLACEHOLDER";
        private static string m_PwdValue = "PASSWORD_PLACEHOLDER";

        public static string Encrypt_AES(string input)
        {

            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(input);
            byte[] salt = System.Text.Encoding.UTF8.GetBytes(m_SaltValue);

            // Each call builds a fresh AES object, so no cipher state is shared between calls.
            AesManaged aesTool = new AesManaged();//实例化Rijndael（AES 算法）加密对象。  
            Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(m_PwdValue, salt); //实例化加密生成器  
            // For AesManaged the largest legal block size is 128 bits, so the IV below is 16
            // bytes.
            aesTool.BlockSize = aesTool.LegalBlockSizes[0].MaxSize;  //明文存储区块大小设置  
            // The largest legal key size is 256 bits, so the key is 32 bytes.
            aesTool.KeySize = aesTool.LegalKeySizes[0].MaxSize;  //密钥大小设置  
            aesTool.Key = key.GetBytes(aesTool.KeySize / 8); //密钥  
            // The IV is taken from the derived bytes that follow the key, so Key must be read
            // before IV here and in Decrypt_AES, or decryption fails.
            aesTool.IV = key.GetBytes(aesTool.BlockSize / 8); //初始化向量IV  

            //执行加密  
            ICryptoTransform transform = aesTool.CreateEncryptor();

            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
            // Closing the stream writes the final padded block, which must happen before the
            // buffer is read.
            cryptoStream.Close();

            string cipherText = Convert.ToBase64String(memoryStream.ToArray());
            return cipherText;
        }

        public static string Decrypt_AES(string input)
        {

            try
            {
                // Input of 10 characters or fewer is treated as empty and yields "" without
                // decrypting.
                if (input.Length <= 10) {
                    return "";
                }
                byte[] cipherTextBytes = Convert.FromBase64String(input);
                byte[] salt = System.Text.Encoding.UTF8.GetBytes(m_SaltValue);

                AesManaged aesTool = new AesManaged();//实例化Rijndael（AES 算法）加密对象。  
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(m_PwdValue, salt); //实例化加密生成器  
                aesTool.BlockSize = aesTool.LegalBlockSizes[0].MaxSize;  //明文存储区块大小设置  
                aesTool.KeySize = aesTool.LegalKeySizes[0].MaxSize;  //密钥大小设置  
                aesTool.Key = key.GetBytes(aesTool.KeySize / 8); //密钥  
                aesTool.IV = key.GetBytes(aesTool.BlockSize / 8); //初始化向量IV  

                //执行解密
                ICryptoTransform transform = aesTool.CreateDecryptor();
                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
                cryptoStream.Write(cipherTextBytes, 0, cipherTextBytes.Length);
                cryptoStream.Close();
                byte[] result = memoryStream.ToArray();
                string strResult = Encoding.UTF8.GetString(result, 0, result.Length);
                return strResult;
            }
            catch
            {
                // Null input, bad Base64, a wrong key or bad padding all end here and also yield
                // "".
                return "";
            }
        }
    }
}
