/*
 * Encrypts payload dictionaries and decrypts responses as JSON text under TripleDES in CBC mode
 * with the key held in CRYPTO_KEY, carried as Base64 strings. EncryptRequest and DecryptResponse
 * mirror each other, so both must keep the same key, mode and default padding.
 */
using Newtonsoft.Json;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Jallatro.Utils
{
    public class SecurityUtil
    {
        private const string CRYPTO_KEY = "CRYPTO_KEY_PLACEHOLDER__";

        public static Dictionary<string, object> EncryptRequest(Dictionary<string, object> payload)
        {
            // Get random IV
            byte[] iv = new byte[8];
            // A fresh random 8-byte IV, one TripleDES block, on each call means equal payloads
            // encrypt differently. The IV is returned beside the ciphertext so the receiver can
            // decrypt.
            RandomNumberGenerator rnd = RandomNumberGenerator.Create();
            rnd.GetBytes(iv);
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = Encoding.UTF8.GetBytes(CRYPTO_KEY);
            tdes.IV = iv;
            tdes.Mode = CipherMode.CBC;
            ICryptoTransform ct = tdes.CreateEncryptor();
            string data = JsonConvert.SerializeObject(payload);
            byte[] dataBytes = Encoding.UTF8.GetBytes(data);
            byte[] payloadBytes = ct.TransformFinalBlock(dataBytes, 0, dataBytes.Length);
            // The ciphertext and the IV go under two fixed keys, each as Base64.
            Dictionary<string, object> newPayload = new Dictionary<string, object>()
            {
                {"0000", Convert.ToBase64String(payloadBytes, 0, payloadBytes.Length)},
                {"0001", Convert.ToBase64String(iv, 0, iv.Length)}
            };

            tdes.Clear();
            return newPayload;
        }

        public static Dictionary<string, object> DecryptResponse(string encryptedPayload, string iv)
        {
            // Convert
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = Encoding.UTF8.GetBytes(CRYPTO_KEY);
            // iv must be Base64 of 8 bytes, and bad Base64 throws FormatException. A wrong key or
            // IV usually fails at padding removal with a CryptographicException.
            tdes.IV = Convert.FromBase64String(iv);
            tdes.Mode = CipherMode.CBC;
            ICryptoTransform ct = tdes.CreateDecryptor();
            byte[] encryptedPayloadBytes = Convert.FromBase64String(encryptedPayload);
            byte[] payloadBytes = ct.TransformFinalBlock(encryptedPayloadBytes, 0, encryptedPayloadBytes.Length);
            string data = Encoding.UTF8.GetString(payloadBytes);

            // Convert and return
            Dictionary<string, object> result = JsonConvert.DeserializeObject<Dictionary<string, object>>(data);
            tdes.Clear();
            return result;
        }
    }
}
