/*
 * Holds the settings of one Google Drive destination. Path, MaxFileSize, TraceLog and
 * ChunkSizeMultiplier are serialized as XML attributes, and each raises PropertyChanged on a real
 * change. MaxFileSize is stored in the configuration info object rather than in a field of this
 * class. CreateClone and CopyTo work as a pair to duplicate the settings, and CopyTo also passes
 * on the cached user info when it was updated. InitializeAuthorization relays a completed
 * authorization from the connection to the destination, which then refreshes its text.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using Com.Tortevik.Destination.GoogleDrive.Resources;
using Net.Tortevik.Destination.Core;

namespace Com.Tortevik.Destination.GoogleDrive
{
    public class GoogleDriveDestinationConfiguration : DestinationConfigurationBase
    {
        private string _path;
        private bool _traceLog;
        private int? _chunkSizeMultiplier;

        public GoogleDriveDestinationConfiguration() { }

        public GoogleDriveDestinationConfiguration(Guid destinationId)
        {
            DestinationId = destinationId;
        }

        #region Overrides of XmlConfigurationBase

        public override string Name { get { return LocalStrings.GoogleDriveConfigurationName; } }

        #endregion

        #region Overrides of DestinationConfigurationBase

        protected override IConfigurationInfo<IDestinationConfiguration> DoCreateConfigurationInfo()
        {
            return new GoogleDriveConfigurationInfo(this);
        }

        protected override IBackupDestination DoCreateDestination()
        {
            return new GoogleDriveDestination { Configuration = this };
        }

        #endregion

        #region Overrides of XmlConfigurationBase

        protected override Control CreateConfigurationControl()
        {
            return new GoogleDriveConfigurationControl();
        }

        #endregion

        /// <summary>
        /// The clone keeps the same DestinationId, and CopyTo fills in the settings afterwards.
        /// </summary>
        protected override DestinationConfigurationBase CreateClone()
        {
            return new GoogleDriveDestinationConfiguration(DestinationId);
        }

        /// <summary>
        /// Settings are copied through the target's property setters, so the target raises its own
        /// change events. MaxFileSize is written into the target's configuration info.
        /// </summary>
        public override void CopyTo(IDestinationConfiguration configuration)
        {
            base.CopyTo(configuration);
            var dstConfiguration = configuration as GoogleDriveDestinationConfiguration;

            // Copy the current destination configuration
            dstConfiguration.Path = Path;
            dstConfiguration.MaxFileSize = MaxFileSize;
            dstConfiguration.TraceLog = TraceLog;
            dstConfiguration.ChunkSizeMultiplier = ChunkSizeMultiplier;

            // Copy the configuration information
            var localConfigurationInfo = ConfigurationInfo as GoogleDriveConfigurationInfo;
            // User info is copied only when this side has updated it, so otherwise the target
            // keeps what its own configuration info holds.
            if (localConfigurationInfo.IsUserinfoUpdated)
            {
                var cloneConfigurationInfo = configuration.ConfigurationInfo as GoogleDriveConfigurationInfo;
                cloneConfigurationInfo.Userinfo = localConfigurationInfo.Userinfo;
            }
        }

        #region Configuration elements

        [XmlAttribute("Path")]
        public string Path
        {
            get { return _path; }
            set
            {
                if (_path != value)
                {
                    _path = value;
                    RaisePropertyChanged("Path");
                }
            }
        }

        /// <summary>
        /// Reads from and writes to the configuration info. The setter stores 0 as null, so both
        /// values read back as null afterwards.
        /// </summary>
        [XmlAttribute("MaxFileSize")]
        public long? MaxFileSize
        {
            get { return ConfigurationInfo.MaxFileSize; }
            set
            {
                var configurationInfo = ConfigurationInfo as GoogleDriveConfigurationInfo;
                var maxFileSize = configurationInfo.MaxFileSize;
                if ((maxFileSize != value))
                {
                    configurationInfo.SetMaxFileSize(value == 0 ? null : value);
                    RaisePropertyChanged("MaxFileSize");
                }
            }
        }

        [XmlAttribute("TraceLog")]
        public bool TraceLog
        {
            get { return _traceLog; }
            set
            {
                if (_traceLog != value)
                {
                    _traceLog = value;
                    RaisePropertyChanged("TraceLog");
                }
            }
        }

        /// <summary>
        /// Nullable, so null stands apart from any number that is set explicitly.
        /// </summary>
        [XmlAttribute("ChunkSizeMultiplier")]
        public int? ChunkSizeMultiplier
        {
            get { return _chunkSizeMultiplier; }
            set
            {
                if (_chunkSizeMultiplier != value)
                {
                    _chunkSizeMultiplier = value;
                    RaisePropertyChanged("ChunkSizeMultiplier");
                }
            }
        }

    #endregion

        #region Events

        #region Event InitializeAuthorization
        /// <summary>
        /// Raised by GoogleDriveDestinationConnection.CreateAuthorization after it saves new
        /// tokens. GoogleDriveDestination subscribes to it and refreshes its text.
        /// </summary>
        internal event EventHandler<EventArgs> InitializeAuthorization;
        internal void RaiseInitializeAuthorization(EventArgs e)
        {
            var handler = InitializeAuthorization;
            if (handler != null) handler(this, e);
        }
        #endregion
        #endregion
    }
}
