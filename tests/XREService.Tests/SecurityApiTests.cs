/*
 * Exercises the device key from outside: the public key is served as RSA XML. Text encrypted with
 * it under PKCS#1 padding and sent as a base64 JSON string comes back decrypted, bad input gets
 * 400, and the key pair is kept as a PEM file.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace XREService.Tests
{
    public class SecurityApiTests : IDisposable
    {
        private readonly TestHost _host = new TestHost();

        public void Dispose()
        {
            _host.Dispose();
        }

        private async Task<string> PublicKeyAsync()
        {
            var response = await _host.Client.GetAsync("/xre/v1/devicekey/publickey");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await response.Content.ReadAsStringAsync();
        }

        [Fact]
        public async Task TextEncryptedWithThePublicKeyIsDecrypted()
        {
            var key = RSA.Create();
            key.FromXmlString(await PublicKeyAsync());

            // The second text holds non-ASCII characters, so the UTF-8 round trip is covered too.
            foreach (var text in new[] { "user", "パスワード p@ss" })
            {
                var encrypted = Convert.ToBase64String(key.Encrypt(Encoding.UTF8.GetBytes(text), RSAEncryptionPadding.Pkcs1));
                var (status, decrypted) = await _host.SendAsync(HttpMethod.Post, "/xre/v1/crypt/decrypt", $"\"{encrypted}\"");

                Assert.Equal(HttpStatusCode.OK, status);
                Assert.Equal(text, (string)decrypted);
            }
            // <D> is the private exponent's element in RSA's XML form, so this shows the served
            // key holds no private part.
            Assert.DoesNotContain("<D>", await PublicKeyAsync());
        }

        [Fact]
        public async Task InputThatIsNotAnEncryptedBase64StringAnswers400()
        {
            var notBase64 = await _host.SendAsync(HttpMethod.Post, "/xre/v1/crypt/decrypt", "\"not base64!\"");
            // Valid base64, but the bytes are not a ciphertext under the key, so it fails at
            // decryption rather than at decoding.
            var notEncrypted = await _host.SendAsync(HttpMethod.Post, "/xre/v1/crypt/decrypt", $"\"{Convert.ToBase64String(new byte[256])}\"");

            Assert.Equal(HttpStatusCode.BadRequest, notBase64.Status);
            Assert.NotNull(notBase64.Body["Message"]);
            Assert.Equal(HttpStatusCode.BadRequest, notEncrypted.Status);
        }

        /// <summary>A new start reads the key that the settings folder keeps.</summary>
        [Fact]
        public async Task TheDeviceKeyIsKeptInTheSettingsFolder()
        {
            var publicKey = await PublicKeyAsync();
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Contoso Media", "XRE Service", "devicekey.pem");
            var kept = RSA.Create();
            kept.ImportFromPem(File.ReadAllText(file));

            Assert.Equal(2048, kept.KeySize);
            // ToXmlString(false) exports only the public part, so equality shows the file holds
            // the same key that is served.
            Assert.Equal(publicKey, kept.ToXmlString(false));
        }
    }
}
