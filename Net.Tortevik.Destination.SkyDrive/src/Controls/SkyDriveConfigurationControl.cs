/*
 * A WinForms control that edits a SkyDrive destination configuration. Setting Configuration fills
 * the path box and the keep info and builds a destination, whose Text is shown as the account and
 * kept current through PropertyChanged. Sign-in runs the Graph authorization; on success the token
 * is saved as a Graph token, a new destination replaces the old one and the configuration raises
 * its authorization event. Errors appear in message boxes, and UpdateConfiguration writes the
 * trimmed path back.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.SkyDrive.Business;
using Net.Tortevik.Destination.SkyDrive.Controls.Graph;
using Net.Tortevik.Destination.SkyDrive.Resources;
using Net.Tortevik.Destination.Utils;

namespace Net.Tortevik.Destination.SkyDrive.Controls {
    /// <summary>
    /// Signs in to OneDrive, shows the signed-in account (the destination's text) and edits the
    /// path and how long backups are kept.
    /// </summary>
    public partial class SkyDriveConfigurationControl : UserControl, IConfigurationControl {
        private IDestinationConfiguration _configuration;
        /// <summary>
        /// Subscribed to while held; replacing it unsubscribes it and clears its configuration.
        /// </summary>
        private IBackupDestination _destination;

        public SkyDriveConfigurationControl() {
            InitializeComponent();
            // The logo also serves as the busy indicator during sign-in; OnAppAuthorization puts
            // this image back.
            logoPictureBox.Image = Properties.Resources.skydrive_100;
        }

        public IDestinationConfiguration Configuration {
            get { return _configuration; }
            set {
                // Compared by reference: assigning the same object again reloads nothing, so
                // unsaved edits in the path box stay.
                if ( _configuration != value ) {
                    _configuration = value;

                    var configuration = _configuration as SkyDriveDestinationConfiguration;
                    // A configuration of another type, or null, clears the keep info and drops the
                    // destination but leaves the path box as it was.
                    cleanupConfigControl1.KeepInfo = configuration != null ? configuration.KeepInfo : null;
                    if ( configuration != null ) {
                        pathTextBox.Text = configuration.Path;
                    }
                    // Goes through the Destination setter, so the previous destination is detached
                    // first.
                    Destination = configuration != null ? configuration.CreateDestination() : null;
                }
            }
        }

        /// <summary>
        /// The destination whose text shows the account; a replaced one is detached from the
        /// configuration.
        /// </summary>
        public IBackupDestination Destination {
            get { return _destination; }
            set {
                if ( _destination != value ) {
                    if ( _destination != null ) {
                        // Unsubscribing before the swap keeps a later Text change of the old
                        // destination out of the label.
                        _destination.PropertyChanged -= OnDestinationPropertyChanged;
                        _destination.Configuration = null;
                    }

                    _destination = value;

                    // A null destination leaves the label showing its last text.
                    if ( _destination != null ) {
                        _destination.PropertyChanged += OnDestinationPropertyChanged;
                        accountLabel.Text = _destination.Text;
                    }
                }
            }
        }

        /// <summary>
        /// Expects Configuration to be a SkyDriveDestinationConfiguration, else the cast gives null
        /// and the assignment throws; "  backup " is stored as "backup".
        /// </summary>
        public void UpdateConfiguration() {
            var configuration = Configuration as SkyDriveDestinationConfiguration;
            configuration.Path = pathTextBox.Text.Trim();
        }

        public int LicenseLevel { get; set; }

        private void OnDestinationPropertyChanged( object sender, PropertyChangedEventArgs e ) {
            // Only Text is mirrored; other property changes are ignored.
            if ( e.PropertyName == "Text" ) {
                accountLabel.Text = _destination.Text;
            }
        }

        private void SignInButtonClick( object sender, EventArgs e ) {
            // Passes two handlers: one that shows the progress image and one that takes the token
            // or error.
            GraphOpenAuthorization.DoAuthorization( this, OnRequestAuthorization, OnAppAuthorization );
        }

        private void OnRequestAuthorization() {
            logoPictureBox.Image = Properties.Resources.progress_transparent;
        }

        private void OnAppAuthorization( AppAuthorizationEventArgs e ) {
            // Restored whether the result is a token or an error.
            logoPictureBox.Image = Properties.Resources.skydrive_100;

            if ( e.Error != null ) {
                // An authorization error leaves the configuration and destination unchanged.
                MessageBox.Show( ExceptionTool.GetFullMessage( e.Error ), LocalStrings.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
            else {
                try {
                    var configuration = Configuration as SkyDriveDestinationConfiguration;
                    // The token is saved first: its API type picks the destination built next,
                    // which then takes the authorization event.
                    configuration.SaveAuthInfo( e.AccessToken, OneDriveApiType.Graph );
                    // Replacing the destination detaches the old one and shows the new one's text.
                    Destination = configuration.CreateDestination();
                    configuration.RaiseInitializeAuthorization( EventArgs.Empty );
                }
                catch ( Exception err ) {
                    // Only the exception's own message is shown; this code does not undo a token
                    // already saved.
                    MessageBox.Show( err.Message, LocalStrings.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error );
                }
            }
        }
    }
}
