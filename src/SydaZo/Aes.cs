/*
 * Encrypts and decrypts byte arrays with AES under a caller-supplied key, using the library's
 * default mode and padding. EncryptData puts the freshly generated IV in front of the ciphertext,
 * and DecryptData reads the IV back from that prefix, so the two must be used as a pair.
 */
using System;
using System.Security.Cryptography;

namespace SydaZo
{
    public class Aes
    {
        internal static byte[] CryptoVector = { 44,22,69,31,200,0,232, 19, 44,22,69,31,200,0,232, 19 };
        
        public static byte[] EncryptData(byte[] key, byte[] DataToEncrypt)
        {
            byte[] retVal;

            AesManaged myAes = new AesManaged();
            myAes.Key = key;

            try
            {
                retVal = myAes.CreateEncryptor().TransformFinalBlock(DataToEncrypt, 0, DataToEncrypt.Length);
                // Output layout is IV then ciphertext. With the 16-byte AES IV and default PKCS7
                // padding, 32 input bytes give 48 ciphertext bytes and a 64-byte result.
                byte[] TBuffer = new byte[retVal.Length + myAes.IV.Length];
                Array.Copy(myAes.IV, TBuffer, myAes.IV.Length);
                Array.Copy(retVal, 0, TBuffer, myAes.IV.Length, retVal.Length);
                retVal = TBuffer;
            }
            finally
            {
                myAes.Clear();
            }

            return retVal;
        }

        public static byte[] DecryptData(byte[] key, byte[] DataToDecrypt)
        {
            byte[] retVal;

            AesManaged myAes = new AesManaged();
            myAes.Key = key;
            // The IV length comes from a fresh instance (16 bytes). That many leading input bytes
            // become the IV, and only the rest is decrypted.
            byte[] TIV = new byte[myAes.IV.Length];
            Array.Copy(DataToDecrypt, TIV, TIV.Length);
            myAes.IV = TIV;

            try
            {
                retVal = myAes.CreateDecryptor().TransformFinalBlock(DataToDecrypt, TIV.Length, DataToDecrypt.Length - TIV.Length);
            }
            finally
            {
                myAes.Clear();
            }

            return retVal;
        }

    }
}
