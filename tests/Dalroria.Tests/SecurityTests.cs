/*
 * Signs a licence with a key pair made for this run, using the data from GetSignedData, SHA-256
 * and PKCS#1 padding. It then checks that LicenseValidator accepts the signed licence and refuses
 * each altered case with its own message: a changed field, an empty licence, another hardware id,
 * an expired date, and a validator holding a different public key.
 */
using System.Security.Cryptography;
using Dalroria.Core.Security.Licensing;
using Xunit;

namespace Dalroria.Tests;

public class SecurityTests
{
    // The key pair lives only for this test run; its private half is never written anywhere.
    private static readonly RSA Rsa = RSA.Create(2048);

    private static LicenseInfo Signed(string hardwareId, DateTime expiration)
    {
        var license = new LicenseInfo { Id = 12, Provider = "localhost", Customer = "Zákazník", Application = "Dalroria", Expiration = expiration, HardwareId = hardwareId };
        license.Signature = Convert.ToBase64String(Rsa.SignData(LicenseValidator.GetSignedData(license), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        return license;
    }

    /// <summary>
    /// ThrowsAny accepts any exception type, so only the message text decides whether the check
    /// passes.
    /// </summary>
    private static void Refused(LicenseValidator validator, LicenseInfo license, string message) =>
        Assert.Equal(message, Assert.ThrowsAny<Exception>(() => validator.Validate(license)).Message);

    [Fact]
    public void ValidatorRefusesTamperedForeignAndExpiredLicences()
    {
        var validator = new LicenseValidator(Rsa.ToXmlString(false), "HW-1");
        var license = Signed("HW-1", DateTime.Today.AddDays(30));

        validator.Validate(license);

        // Customer is changed after signing, so the signed data no longer matches the signature.
        license.Customer = "Někdo jiný";
        Refused(validator, license, "Neplatná licence.");
        Refused(validator, new LicenseInfo(), "Neplatná licence.");
        Refused(validator, Signed("HW-2", DateTime.Today.AddDays(30)), "Licence patří jinému počítači.");
        Refused(validator, Signed("HW-1", DateTime.Today.AddDays(-1)), "Platnost licence vypršela.");
        Refused(new LicenseValidator(RSA.Create(2048).ToXmlString(false), "HW-1"), Signed("HW-1", DateTime.Today), "Neplatná licence.");
    }
}
