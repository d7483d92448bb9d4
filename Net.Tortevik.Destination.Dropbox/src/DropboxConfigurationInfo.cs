/*
 * Tracks whether a Dropbox configuration holds credentials, and lazily fetches the account profile
 * for them. The class subscribes to the configuration's change events when one is set and
 * unsubscribes when it is dropped. A change to the token or secret recomputes IsSet and clears the
 * cached profile, so the next read fetches it again. The profile is loaded with double-checked
 * locking on one lock object, and the setter takes the same lock. IsProfileUpdated records whether
 * a profile is cached, so a copy can receive it without a new request.
 */
using System.ComponentModel;
using Spring.Social.Dropbox.Api;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.Dropbox
{
    public class DropboxConfigurationInfo : ConfigurationInfoBase<DropboxDestinationConfiguration>
    {
        /// <summary>
        /// Volatile so the unlocked null check in the getter sees a profile stored by another
        /// thread.
        /// </summary>
        private volatile DropboxProfile _userProfile;

        private readonly object _syncRoot = new object();

        public DropboxConfigurationInfo(DropboxDestinationConfiguration configuration)
            : base(configuration)
        {
        }

        protected override void SetConfiguration(IDestinationConfiguration configuration)
        {
            configuration.PropertyChanged += OnConfigurationPropertyChanged;
            // Evaluated right after subscribing, so IsSet reflects credentials that were already
            // present before any change event.
            IsSet = EvaluateIsSet(Configuration);
        }

        protected override void DropConfiguration(IDestinationConfiguration configuration)
        {
            configuration.PropertyChanged -= OnConfigurationPropertyChanged;
        }

        protected override long? DoGetMaxFileSize()
        {
            // A fixed limit, the same for every configuration.
            return 10737417216L;
        }

        private void OnConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AccessToken" || e.PropertyName == "AccessSecret")
            {
                IsSet = EvaluateIsSet(Configuration);
                UserProfile = null;
            }
        }

        private static bool EvaluateIsSet(DropboxDestinationConfiguration configuration)
        {
            // Either value alone counts as set: token "a" with an empty secret gives true. The
            // profile getter, by contrast, needs both.
            return !string.IsNullOrEmpty(configuration.AccessToken) || !string.IsNullOrEmpty(configuration.AccessSecret);
        }

        internal DropboxProfile UserProfile
        {
            get
            {
                if (_userProfile == null)
                {
                    lock (_syncRoot)
                    {
                        if (_userProfile == null)
                        {
                            var configuration = Configuration;
                            // Without both values no request is made and null is returned; the
                            // next read checks again.
                            if (!string.IsNullOrEmpty(configuration.AccessToken) && !string.IsNullOrEmpty(configuration.AccessSecret))
                            {
                                // An API client for these credentials.
                                var dropbox = DropboxDestinationConnection.GetApi(configuration.AccessToken, configuration.AccessSecret);
                                // If this call throws, _userProfile stays null and the exception
                                // reaches the reader, so a later read retries.
                                _userProfile = dropbox.GetUserProfile();

                                IsProfileUpdated = true;
                            }
                            else
                            {
                                IsProfileUpdated = false;
                            }
                        }
                    }
                }

                return _userProfile;
            }
            set
            {
                // Under the getter's lock, so a fetch still running with the old credentials
                // cannot store their profile after it is reset.
                lock (_syncRoot)
                {
                    if (_userProfile != value)
                    {
                        _userProfile = value;

                        // Assigning null, as a credential change does, marks the profile as not
                        // updated.
                        IsProfileUpdated = _userProfile != null;
                        RaisePropertyChanged("UserProfile");
                    }
                }
            }
        }

        internal bool IsProfileUpdated { get; private set; }
    }
}
