using System.Collections.Generic;
using System.Threading;
using Net.Tortevik.BackupCore.License;
using Net.Tortevik.BackupCore.Settings;

namespace Net.Tortevik.Common
{
    internal class LicenseData
    {
        private static readonly ReaderWriterLock SyncRoot = new ReaderWriterLock();

        private static readonly Dictionary<Settings, LicenseData> AppLicense =
            new Dictionary<Settings, LicenseData>();

        private LicenseType? _licenseType;

        private LicenseData(Settings settings)
        {
            Settings = settings;
        }

        public Settings Settings { get; private set; }

        public static LicenseData GetLicenseData(Settings settings)
        {
            // Waits up to 10000 ms. On timeout ReaderWriterLock throws instead of returning.
            SyncRoot.AcquireReaderLock(10000);
            LicenseData ld;
            try
            {
                ld = AppLicense.ContainsKey(settings) ? AppLicense[settings] : null;
            }
            finally
            {
                SyncRoot.ReleaseReaderLock();
            }
            if (ld == null)
            {
                SyncRoot.AcquireWriterLock(10000);
                try
                {
                    ld = new LicenseData(settings);
                    // Indexer assignment replaces any entry added since the read lock was
                    // released, rather than throwing on the duplicate key.
                    AppLicense[settings] = ld;
                }
                finally
                {
                    SyncRoot.ReleaseWriterLock();
                }
            }
            return ld;
        }

        public delegate LicenseType LicenseTypeGetter(string key, out int licenceNumber);

        public LicenseTypeGetter OnGetLicenseType { get; set; }

        public LicenseType LicenseType
        {
            get
            {
                int licenceNumber;
                try
                {
                    // The getter runs only while nothing is cached. If it throws, including when
                    // OnGetLicenseType is unset, the cache stays empty and the next read retries.
                    return (LicenseType) (_licenseType ?? (_licenseType = OnGetLicenseType(LicenseKey, out licenceNumber)));
                }
                catch
                {
                }
                // Any failure reports the default license type instead of throwing.
                return default(LicenseType);
            }
        }

        public void ResetLicenseType()
        {
            // Setting LicenseKey does not clear the cached type, but this does.
            _licenseType = null;
        }

        public string LicenseKey
        {
            get
            {
                return Settings.GetString("LicenseKey", string.Empty);
            }
            set
            {
                Settings.SetString("LicenseKey", value);
            }
        }
    }
}
