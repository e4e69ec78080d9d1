using System.Xml.Serialization;

namespace Dalroria.Core.Security.Licensing
{
    /// <summary>
    /// The XML type name leaves "LicenseInfo" to the applications' derived licences.
    /// </summary>
    [XmlType("LicenseInfoBase")]
    public class LicenseInfo
    {
        public int Id { get; set; }

        public string Provider { get; set; }

        public string Customer { get; set; }

        public string Application { get; set; }

        public DateTime Expiration { get; set; }

        public string Signature { get; set; }

        public string HardwareId { get; set; }

        public string Token { get; set; }
    }
}
