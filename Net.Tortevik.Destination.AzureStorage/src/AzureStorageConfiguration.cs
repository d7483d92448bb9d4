using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.Destination.AzureStorage.Resources;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Settings.Defaults;

namespace Net.Tortevik.Destination.AzureStorage
{
    /// <summary>
    /// The main configuration for the destination
    /// </summary>
    public class AzureStorageConfiguration : DestinationConfigurationBase
    {

        #region Private members

        /// <summary>
        /// The Name of the account
        /// </summary>
        private string _accountName;
        /// <summary>
        /// The Access Key
        /// </summary>
        private string _accessKey;
        /// <summary>
        /// The container name for the configuration
        /// </summary>
        private string _containerName;
        /// <summary>
        /// The relative path within the storage container
        /// </summary>
        private string _path;
        /// <summary>
        /// Whether to use HTTPS
        /// </summary>
        private bool _useHttps;

        #endregion
        #region Constructor

        public AzureStorageConfiguration()
        {
            // XmlSerializer needs a public parameterless constructor. It builds the instance here
            // and then applies the XML attributes over these defaults.
            InitializeInstance(this);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="AzureStorageConfiguration"/> class.
        /// </summary>
        /// <param name="destinationId"> The destination id.</param>
        public AzureStorageConfiguration(Guid destinationId)
        {
            InitializeInstance(this);
            DestinationId = destinationId;
        }

        /// <summary>
        /// Shared by both constructors so that every instance starts with the same defaults before
        /// any id or serialized values are applied.
        /// </summary>
        private static void InitializeInstance(AzureStorageConfiguration configuration)
        {
            configuration._accountName = string.Empty;
            configuration._accessKey = string.Empty;
            // A secure connection is the default. A stored UseHttps attribute replaces it on
            // deserialization.
            configuration._useHttps = true;
        }
        #endregion
        #region Public members
        /// <summary>
        /// The name of the Storage accouint
        /// </summary>
        [XmlAttribute("AccountName")]
        [DefaultConfiguration("AccountName")]
        public string AccountName
        {
            get { return _accountName; }
            set
            {
                // The field is changed and the notification raised only when the value differs, so
                // assigning the same name again raises no event.
                if (_accountName != value)
                {
                    _accountName = value; 
                    RaisePropertyChanged("AccountName"); 
                }
            }

        }
        /// <summary>
        /// The access key for the storage container
        /// </summary>
        [DefaultConfiguration("AccessKey", IsEncrypted = true)]
        [XmlAttribute("AccessKey")]
        [XmlEncryption("AccessKey")]
        public string AccessKey
        {
            get { return _accessKey; }
            set 
            {
                if (_accessKey != value)
                {
                    _accessKey = value;
                    RaisePropertyChanged("AccessKey");
                }
            }
        }
        /// <summary>
        /// The name of the container where to store the files
        /// </summary>
        [DefaultConfiguration("ContainerName")]
        [XmlAttribute("ContainerName")] 
        public string ContainerName
        {
            get { return _containerName; }
            set 
            { 
                if(_containerName!=value)
                {
                    _containerName = value;
                    RaisePropertyChanged("ContainerName");
                }
            }
        }

        /// <summary>
        /// The relative path within the container where to store the files
        /// </summary>
        [XmlAttribute("Path")]
        [DefaultConfiguration("Path")]
        public string Path
        {
            get { return _path; }
            set 
            {
                if (_path != value )
                {
                    // A null value is stored as an empty string, so after any set the getter never
                    // returns null.
                    _path = value ?? string.Empty;
                    RaisePropertyChanged("Path");
                }
            }
        }
        /// <summary>
        /// Whether to use Https for the communication.
        /// </summary>
        [XmlAttribute("UseHttps")]
        public bool UseHttps
        {
            get { return _useHttps; }
            set { if (_useHttps != value) { _useHttps = value; RaisePropertyChanged("UseHttps"); } }
        }
        /// <see cref="IConfiguration.Name"/>
        public override string Name
        {
            // The display name comes from the localized resources. It has no setter, so it is
            // never read from or written to the XML.
            get { return LocalStrings.AzureStorageConfigurationName; }
        }
        #endregion
        #region Implementation of the abstract methods

        /// <see cref="DestinationConfigurationBase.DoCreateConfigurationInfo"/>
        protected override IConfigurationInfo<IDestinationConfiguration> DoCreateConfigurationInfo()
        {
            return new AzureStorageConfigurationInfo(this);
        }
        /// <see cref="DestinationConfigurationBase.DoCreateDestination"/>
        protected override IBackupDestination DoCreateDestination()
        {
            // The new destination is handed this configuration instance itself.
            return new AzureStorageDestination
                             {Configuration = this };
        }
        /// <see cref="DestinationConfigurationBase.CreateConfigurationControl"/>
        protected override System.Windows.Forms.Control CreateConfigurationControl()
        {
            return new AzureStorageConfigurationControl();
        }
        /// <see cref="DestinationConfigurationBase.CreateClone"/>
        protected override DestinationConfigurationBase CreateClone()
        {
            // The clone keeps the same DestinationId, so both instances refer to the same
            // destination.
            return new AzureStorageConfiguration(DestinationId);
        }
        /// <see cref="DestinationConfigurationBase.CopyTo"/>
        public override void CopyTo(IDestinationConfiguration configuration)
        {
            // The base class copies the members shared by all destinations first, then the
            // storage-specific values are copied below.
            base.CopyTo(configuration);
            var config = configuration as AzureStorageConfiguration;
            // The target must be an AzureStorageConfiguration. The assert only runs in debug
            // builds, so in a release build any other type reaches the next line as null and
            // throws a NullReferenceException.
            System.Diagnostics.Debug.Assert(config != null);
            // Each assignment goes through the target's setter, so the target raises
            // PropertyChanged only for values that actually differ.
            config.AccountName = AccountName;
            config.AccessKey = AccessKey;
            config.ContainerName = ContainerName;
            config.Path = Path;
            config.UseHttps = UseHttps;
        }

        #endregion

    }
}
