/*
 * Holds the persisted settings of a Dropbox destination: OAuth1 token and secret, an OAuth2 token
 * and a folder path. It is also the factory for the matching info object, destination and settings
 * control. Each setter raises PropertyChanged only when the value differs, and
 * DropboxConfigurationInfo and DropboxDestination rely on those events to refresh. The secret
 * carries an encryption attribute for XML serialization. A clone is an empty instance with the
 * same destination id that CopyTo then fills, including an already fetched profile.
 */
using System;
using System.Windows.Forms;
using Spring.Social.Dropbox.Api;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Dropbox.Resources;
using Net.Tortevik.Destination.Settings.Defaults;
using XmlAttribute = System.Xml.Serialization.XmlAttributeAttribute;
using XmlElement = System.Xml.Serialization.XmlElementAttribute;

namespace Net.Tortevik.Destination.Dropbox
{
    public sealed class DropboxDestinationConfiguration : DestinationConfigurationBase
    {

        private string _accessToken;
        private string _accessSecret;
        private OAuth2Token _auth2Token;
        private string _path;

	    public DropboxDestinationConfiguration()
	    {
            // Credentials start as empty strings; Path and Auth2Token start as null.
            InitializeInstance(this);
	    }

	    public DropboxDestinationConfiguration(Guid destinationId)
	    {
	        // This constructor skips InitializeInstance, so token and secret start as null until
	        // CopyTo assigns them.
	        DestinationId = destinationId;
	    }

        private static void InitializeInstance(DropboxDestinationConfiguration configuration)
        {
            configuration._accessToken = string.Empty;
            configuration._accessSecret = string.Empty;
        }

        public override String Name => LocalStrings.DropboxConfigurationName;

        protected override IConfigurationInfo<IDestinationConfiguration> DoCreateConfigurationInfo()
        {
            return new DropboxConfigurationInfo(this);
        }

        protected override IBackupDestination DoCreateDestination()
        {
            // Assigning Configuration in the initializer ties the new destination to this
            // instance.
            return new DropboxDestination {Configuration = this};
        }

        protected override Control CreateConfigurationControl()
        {
            return new DropboxConfigurationControl();
        }

        protected override DestinationConfigurationBase CreateClone()
        {
            // Carries only the destination id; CopyTo supplies the other values.
            return new DropboxDestinationConfiguration(DestinationId);
        }

        public override void CopyTo(IDestinationConfiguration configuration)
        {
            base.CopyTo(configuration);

            // The target must be a DropboxDestinationConfiguration; any other type yields null and
            // a NullReferenceException on the next line.
            var destinationConfiguration = configuration as DropboxDestinationConfiguration;
            // Changing the target's token or secret raises events that clear its cached profile,
            // so the profile has to be copied after these assignments.
            destinationConfiguration.AccessToken = AccessToken;
            destinationConfiguration.AccessSecret = AccessSecret;
            destinationConfiguration.Auth2Token = Auth2Token;
            destinationConfiguration.Path = Path;

            var configurationInfo = ConfigurationInfo as DropboxConfigurationInfo;
            // Copied only when a profile is cached, because reading UserProfile otherwise could
            // start a network fetch.
            if (configurationInfo.IsProfileUpdated)
            {
                (destinationConfiguration.ConfigurationInfo as DropboxConfigurationInfo).UserProfile = configurationInfo.UserProfile;
            }
        }


        [XmlAttribute("AccessToken")]
        [DefaultConfiguration("AccessToken")]
        public string AccessToken
        {
            get
            {
                return _accessToken;
            }
            set
            {
                if (_accessToken != value)
                {
                    _accessToken = value;
                    // Assigning an equal token raises nothing, so the cached profile survives.
                    RaisePropertyChanged("AccessToken");
                }
            }
        }

        [XmlAttribute("AccessSecret")]
        [XmlEncryption("AccessSecret")]
        [DefaultConfiguration("AccessSecret", IsEncrypted = true)]
        public string AccessSecret
        {
            get
            {
                return _accessSecret;
            }
            set
            {
                if (_accessSecret != value)
                {
                    _accessSecret = value;
                    // As with the token, an unchanged secret raises no event and keeps the cached
                    // profile.
                    RaisePropertyChanged("AccessSecret");
                }
            }
        }

        [XmlElement("Auth2Token")]
        public OAuth2Token Auth2Token
        {
            get
            {
                return _auth2Token;
            }
            set
            {
                if (_auth2Token != value)
                {
                    _auth2Token = value;
                    RaisePropertyChanged("Auth2Token");
                }
            }
        }

        [XmlAttribute("Path")]
        public string Path
        {
            get
            {
                return _path;
            }
            set
            {
                if (_path != value)
                {
                    _path = value;
                    RaisePropertyChanged("Path");
                }
            }
        }
    }
}
