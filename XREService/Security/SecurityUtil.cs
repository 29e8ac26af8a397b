using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace XRESErvice.Security
{
    /// <summary>
    /// The device's RSA key pair: clients encrypt credentials with its public key and the service
    /// decrypts them. The pair is made on first use and kept in the service's settings folder, so
    /// it survives restarts.
    /// </summary>
    public static class SecurityUtil
    {
        private static readonly Lazy<RSA> _deviceKey = new Lazy<RSA>(LoadOrCreateDeviceKey);

        /// <summary>The public key in .NET's XML key format (RSAKeyValue with Modulus and Exponent).</summary>
        public static string GetPublicKeyXml()
        {
            return _deviceKey.Value.ToXmlString(false);
        }

        /// <summary>Base64, then RSA with PKCS#1 v1.5 padding, then UTF-8 text.</summary>
        public static string Decrypt(string encrypted_base64)
        {
            var encrypted = Convert.FromBase64String(encrypted_base64);
            return Encoding.UTF8.GetString(_deviceKey.Value.Decrypt(encrypted, RSAEncryptionPadding.Pkcs1));
        }

        private static RSA LoadOrCreateDeviceKey()
        {
            // The settings folder that the host creates under the common application data folder.
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Contoso Media", "XRE Service");
            var path = Path.Combine(folder, "devicekey.pem");
            if (File.Exists(path))
            {
                var key = RSA.Create();
                key.ImportFromPem(File.ReadAllText(path));
                return key;
            }
            var created = RSA.Create(2048);
            Directory.CreateDirectory(folder);
            File.WriteAllText(path, created.ExportRSAPrivateKeyPem());
            return created;
        }
    }
}
