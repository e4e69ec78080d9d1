/*
 * Parses a licence key into a licence object and validates it in three steps: the signature, then
 * the hardware id, then the expiry. Each failed step throws an exception with a message. The
 * signature covers a fixed pipe-joined text of the licence fields, built by GetSignedData.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Dalroria.Core.Security.Licensing
{
    /// <summary>
    /// Checks a licence against the vendor's RSA public key (XML form) and this machine's hardware id.
    /// </summary>
    public class LicenseValidator
    {
        private readonly string publicKey;

        public LicenseValidator(string publicKey, string hardwareId)
        {
            this.publicKey = publicKey;
            HardwareId = hardwareId;
        }

        public string HardwareId { get; }

        public void Validate(LicenseInfo license)
        {
            // The signed text includes the hardware id and the expiry, so a changed value in
            // either already fails here.
            if (!IsSignatureValid(license))
            {
                throw new Exception("Neplatná licence.");
            }

            // Compared ignoring case; two null ids count as equal.
            if (!string.Equals(license.HardwareId, HardwareId, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Licence patří jinému počítači.");
            }

            // A licence that expires today still passes, because this check fails only for
            // expiration times before today's midnight.
            if (license.Expiration < DateTime.Today)
            {
                throw new Exception("Platnost licence vypršela.");
            }
        }

        /// <summary>
        /// Reads a licence key, the licence as JSON, as sent by the licence server.
        /// </summary>
        public T Parse<T>(string licenseKey) where T : LicenseInfo
        {
            try
            {
                // Property names match in any case; a null key fails in Trim, and any parse error
                // is rethrown with the original as its inner exception.
                return JsonSerializer.Deserialize<T>(licenseKey.Trim(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            }
            catch (Exception ex)
            {
                throw new Exception("Neplatný licenční klíč.", ex);
            }
        }

        /// <summary>
        /// The licence fields covered by the signature.
        /// </summary>
        public static byte[] GetSignedData(LicenseInfo license)
        {
            // Null fields join as empty text; Id 7, provider P, customer C, application A and
            // hardware id H give 7|P|C|A|yyyy-MM-dd|H. Signature and Token are left out.
            var text = string.Join("|",
                license.Id.ToString(CultureInfo.InvariantCulture),
                license.Provider,
                license.Customer,
                license.Application,
                license.Expiration.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                license.HardwareId);

            return Encoding.UTF8.GetBytes(text);
        }

        private bool IsSignatureValid(LicenseInfo license)
        {
            // A missing signature or key counts as invalid, and RSA is not tried.
            if (string.IsNullOrEmpty(license?.Signature) || string.IsNullOrEmpty(publicKey)) { return false; }

            try
            {
                using var rsa = RSA.Create();
                rsa.FromXmlString(publicKey);

                // Verifies a PKCS#1 v1.5 RSA signature over the SHA-256 of the signed bytes; bad
                // Base64 or a cryptographic failure returns false instead of throwing.
                return rsa.VerifyData(GetSignedData(license), Convert.FromBase64String(license.Signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
            catch (FormatException)
            {
                return false;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }
    }
}
