using System.Security.Cryptography;
using Dalroria.Core.Security.Cryptography;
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

    private static void Refused(LicenseValidator validator, LicenseInfo license, string message) =>
        Assert.Equal(message, Assert.ThrowsAny<Exception>(() => validator.Validate(license)).Message);

    [Fact]
    public void ValidatorRefusesTamperedForeignAndExpiredLicences()
    {
        var validator = new LicenseValidator(Rsa.ToXmlString(false), "HW-1");
        var license = Signed("HW-1", DateTime.Today.AddDays(30));

        validator.Validate(license);

        license.Customer = "Někdo jiný";
        Refused(validator, license, "Neplatná licence.");
        Refused(validator, new LicenseInfo(), "Neplatná licence.");
        Refused(validator, Signed("HW-2", DateTime.Today.AddDays(30)), "Licence patří jinému počítači.");
        Refused(validator, Signed("HW-1", DateTime.Today.AddDays(-1)), "Platnost licence vypršela.");
        Refused(new LicenseValidator(RSA.Create(2048).ToXmlString(false), "HW-1"), Signed("HW-1", DateTime.Today), "Neplatná licence.");
    }

    [Fact]
    public void ParseReadsLicenceKey()
    {
        var validator = new LicenseValidator(Rsa.ToXmlString(false), "HW-1");
        var license = validator.Parse<LicenseInfo>(" {\"id\":5,\"provider\":\"localhost\",\"expiration\":\"2030-01-31T00:00:00\",\"token\":\"t\"} ");

        Assert.Equal(5, license.Id);
        Assert.Equal(new DateTime(2030, 1, 31), license.Expiration);
        Assert.Equal("t", license.Token);
        Assert.Equal("Neplatný licenční klíč.", Assert.ThrowsAny<Exception>(() => validator.Parse<LicenseInfo>("nonsense")).Message);
    }

    [Fact]
    public void CryptorRoundTripsPassword()
    {
        var cryptor = new LegacyDalroriaCryptor();
        var encrypted = cryptor.Encrypt("Heslo123ř");
        Assert.NotEqual(encrypted, cryptor.Encrypt("Heslo123ř"));

        Assert.Equal("Heslo123ř", cryptor.Decrypt(encrypted));
        Assert.Equal("Heslo123ř", new LegacyDalroriaCryptor().Decrypt(Convert.FromBase64String(Convert.ToBase64String(encrypted))));
    }
}
