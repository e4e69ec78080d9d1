/*
 * Exposes a Config object to a property grid: each property reads or writes straight through to
 * its license, SQL, downloader or uploader section, so an edit changes the supplied Config at
 * once. Category and DisplayName attributes group and label the entries, and their numeric
 * prefixes set the display order. License entries are read-only. The SQL password passes through
 * the supplied cryptor, so only Base64 ciphertext is kept in Config. Several integer settings
 * translate between a stored null and a shown value such as 0, 5 or 30.
 */
using Dalroria.Core.Security.Cryptography;
using System.ComponentModel;
using System.Drawing.Design;

namespace Sync.Client.Cfg
{
    public class ConfigPresenter
    {
        /// <summary>
        /// The presenter keeps no state beyond these two fields; every property reads or writes
        /// through them.
        /// </summary>
        private readonly Config config;
        private readonly ICryptor cryptor;

        public ConfigPresenter(Config config, ICryptor cryptor)
        {
            this.config = config;
            this.cryptor = cryptor;
        }

        #region License

        [Category("1 - Licence"), DisplayName("1.1 - Id")]
        public int? LicenseId
        {
            // A stored Id of 0 is shown as an empty entry rather than as 0, through
            // GetNullableInt.
            get => GetNullableInt(config.License.Id);
        }

        [Category("1 - Licence"), DisplayName("1.2 - Poskytovatel")]
        public string? Provider
        {
            get => config.License.Provider;
        }

        [Category("1 - Licence"), DisplayName("1.3 - Uživatel")]
        public string? Customer
        {
            get => config.License.Customer;
        }

        [Category("1 - Licence"), DisplayName("1.4 - Platnost")]
        public DateTime Expiration
        {
            get => config.License.Expiration.AddMonths(9);
        }

        [Category("1 - Licence"), DisplayName("1.5 - SiteId")]
        public int? SiteId
        {
            get => GetNullableInt(config.License.SiteId);
        }

        #endregion

        #region SQL server

        [Category("2 - SQL server"), DisplayName("2.1 - Server")]
        public string? SqlServer
        {
            get => config.Sql.Server;
            set => config.Sql.Server = value;
        }

        [Category("2 - SQL server"), DisplayName("2.2 - Databáze")]
        public string? Database
        {
            get => config.Sql.Database;
            set => config.Sql.Database = value;
        }

        [Category("2 - SQL server"), DisplayName("2.3 - Uživatel")]
        public string? Uid
        {
            get => config.Sql.Uid;
            set => config.Sql.Uid = value;
        }

        /// <summary>
        /// PasswordPropertyText makes the grid mask this value instead of showing the decrypted
        /// text.
        /// </summary>
        [Category("2 - SQL server"), DisplayName("2.4 - Heslo"), PasswordPropertyText(true)]
        public string? SqlPassword
        {
            get
            {
                var pwd = config.Sql.Pwd;
                // A missing password reads as an empty string; otherwise the stored text is
                // Base64-decoded and then decrypted, so Pwd must hold Base64 of cryptor output or
                // FromBase64String throws.
                return pwd == null ? string.Empty : cryptor.Decrypt(Convert.FromBase64String(pwd));
            }
            // Any assigned value, even an empty one, is encrypted and stored as Base64, so once a
            // set succeeds Pwd is no longer null and the getter takes the decrypt path.
            set => config.Sql.Pwd = Convert.ToBase64String(cryptor.Encrypt(value));
        }

        [Category("2 - SQL server"), DisplayName("2.5 - Časový limit připojení")]
        public int ConnectionTimeout
        {
            // An unset connection timeout shows as 5; the setter always stores the number, so that
            // default stops applying once a value is saved.
            get => config.Sql.ConnectionTimeout ?? 5;
            set => config.Sql.ConnectionTimeout = value;
        }

        [Category("2 - SQL server"), DisplayName("2.6 - Časový limit příkazu")]
        public int CommandTimeout
        {
            // An unset command timeout shows as 30; as with ConnectionTimeout, the default no
            // longer applies once a number is stored.
            get => config.Sql.CommandTimeout ?? 30;
            set => config.Sql.CommandTimeout = value;
        }

        #endregion

        #region Downloader

        [Category("3 - Stahování dat"), DisplayName("3.1 - Enabled")]
        public bool DownloadEnabled
        {
            get => config.Downloader.Enabled;
            set => config.Downloader.Enabled = value;
        }

        [Category("3 - Stahování dat"), DisplayName("3.2 - BufferSize")]
        public int? DownloadBufferSize
        {
            // Unlike UploadBufferSize, this passes the nullable value through unchanged, so the
            // grid can show and keep an empty entry.
            get => config.Downloader.BufferSize;
            set => config.Downloader.BufferSize = value;
        }

        [Category("3 - Stahování dat"), DisplayName("3.3 - Timeout")]
        public int DownloadTimeout
        {
            // 0 means unset in both directions: null reads as 0, and entering 0 stores null; for
            // example 120 is stored as 120, but 0 clears the setting.
            get => config.Downloader.Timeout ?? 0;
            set => config.Downloader.Timeout = value != 0 ? value : null;
        }

        [Category("3 - Stahování dat"), DisplayName("3.4 - Data expiration [min]")]
        public int DownloaderDataExpiration
        {
            get => config.Downloader.DataExpiration;
            set => config.Downloader.DataExpiration = value;
        }

        [Category("3 - Stahování dat"), DisplayName("3.5 - Zobrazovat časy zpracování tabulek")]
        public bool ShowDownloadTimes
        {
            get => config.ShowDownloadTimes;
            set => config.ShowDownloadTimes = value;
        }

        /// <summary>
        /// ScriptNameEditor gives this entry a file picker limited to .sql files; the chosen path
        /// is stored as plain text.
        /// </summary>
        [Category("3 - Stahování dat"), DisplayName("3.6 - Script before"), Editor(typeof(ScriptNameEditor), typeof(UITypeEditor))]
        public string? DownloadBefore
        {
            get => config.Downloader.Before;
            set => config.Downloader.Before = value;
        }

        [Category("3 - Stahování dat"), DisplayName("3.7 - Script after"), Editor(typeof(ScriptNameEditor), typeof(UITypeEditor))]
        public string? DownloadAfter
        {
            get => config.Downloader.After;
            set => config.Downloader.After = value;
        }

        #endregion

        #region Uploader

        [Category("4 - Odesílání dat"), DisplayName("4.1 - Enabled")]
        public bool UploadEnabled
        {
            get => config.Uploader.Enabled;
            set => config.Uploader.Enabled = value;
        }

        [Category("4 - Odesílání dat"), DisplayName("4.2 - BufferSize")]
        public int UploadBufferSize
        {
            // Uses the same mapping as DownloadTimeout: a stored null shows as 0, and entering 0
            // writes null back.
            get => config.Uploader.BufferSize ?? 0;
            set => config.Uploader.BufferSize = value != 0 ? value : null;
        }

        [Category("4 - Odesílání dat"), DisplayName("4.3 - Timeout")]
        public int UploadTimeout
        {
            get => config.Uploader.Timeout ?? 0;
            set => config.Uploader.Timeout = value != 0 ? value : null;
        }

        [Category("4 - Odesílání dat"), DisplayName("4.4 - Data expiration [min]")]
        public int UploaderDataExpiration
        {
            get => config.Uploader.DataExpiration;
            set => config.Uploader.DataExpiration = value;
        }

        [Category("4 - Odesílání dat"), DisplayName("4.5 - Script before"), Editor(typeof(ScriptNameEditor), typeof(UITypeEditor))]
        public string? UploadBefore
        {
            get => config.Uploader.Before;
            set => config.Uploader.Before = value;
        }

        [Category("4 - Odesílání dat"), DisplayName("4.6 - Script after"), Editor(typeof(ScriptNameEditor), typeof(UITypeEditor))]
        public string? UploadAfter
        {
            get => config.Uploader.After;
            set => config.Uploader.After = value;
        }

        #endregion

        /// <summary>
        /// Maps 0 to null so zero-valued license numbers show as blank; any other value, including
        /// a negative one, passes through.
        /// </summary>
        private int? GetNullableInt(int value) => value != 0 ? value : null;
    }
}
