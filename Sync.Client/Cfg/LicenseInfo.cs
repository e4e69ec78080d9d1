/*
 * Extends the core license info with a site number that XML serialization skips.
 */
using Dalroria.Core.Security.Licensing;
using System.Xml.Serialization;

namespace Sync.Client.Cfg
{
    public class LicenseInfo : Dalroria.Core.Security.Licensing.LicenseInfo
    {
        [XmlIgnore]
        public int SiteId
        {
            get;
            set;
        }
    }
}
