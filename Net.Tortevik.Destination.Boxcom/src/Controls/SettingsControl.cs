using System;
using System.ComponentModel;
using System.Windows.Forms;
using Net.Tortevik.Destination.Boxcom.Resources;
using Net.Tortevik.Destination.Utils;

namespace Net.Tortevik.Destination.Boxcom.Controls {
    /// <summary>
    /// The view of an authorized destination: shows the signed-in user, edits the backup folder
    /// path and lets the user sign in with another account.
    /// </summary>
    public partial class SettingsControl : UserControl {
        private BoxcomDestination _destination;

        /// <summary>
        /// Event raised when authorization is requested.
        /// </summary>
        public event EventHandler<EventArgs> RequestAuthorization;

        /// <summary>
        /// Event raised when authorization in app is done.
        /// </summary>
        public event EventHandler<AppAuthorizationEventArgs> AppAuthorization;

        public SettingsControl() {
            InitializeComponent();
        }

        public BoxcomDestination Destination {
            get { return _destination; }
            set {
                _destination = value;
                pathTextBox.Text = Configuration != null ? Configuration.Path : string.Empty;
            }
        }

        private BoxcomDestinationConfiguration Configuration {
            get { return _destination != null ? _destination.Configuration as BoxcomDestinationConfiguration : null; }
        }

        /// <summary>
        /// Shows the path at once and the user's name once the lookup, run off the UI thread, is
        /// done; a failed lookup shows its message instead.
        /// </summary>
        public void UpdateViewAsync() {
            var configuration = Configuration;
            if ( configuration == null ) {
                return;
            }
            pathTextBox.Text = configuration.Path;
            var configurationInfo = (BoxcomConfigurationInfo)configuration.ConfigurationInfo;

            var worker = new BackgroundWorker();
            worker.DoWork += ( sender, args ) => args.Result = configurationInfo.GetUserInfo().Name;
            worker.RunWorkerCompleted += ( sender, args ) => {
                                             userNameLabel.Text = args.Error != null
                                                 ? ExceptionTool.GetFullMessage( args.Error )
                                                 : ( string )args.Result;
                                         };
            userNameLabel.Text = LocalStrings.ConnectionProgressMessage;
            worker.RunWorkerAsync();
        }

        private void PathTextBoxTextChanged( object sender, EventArgs e ) {
            var configuration = Configuration;
            if ( configuration != null ) {
                configuration.Path = pathTextBox.Text;
            }
        }

        private void ChangeAccountButtonClick( object sender, EventArgs e ) {
            OpenAuthorization.DoAuthorization( this, RaiseRequestAuthorization, RaiseAppAuthorization );
        }

        private void RaiseRequestAuthorization() {
            changeAccountButton.Enabled = false;
            EventHandler<EventArgs> handler = RequestAuthorization;
            if ( handler != null ) {
                handler( this, EventArgs.Empty );
            }
        }

        private void RaiseAppAuthorization( AppAuthorizationEventArgs e ) {
            changeAccountButton.Enabled = true;
            EventHandler<AppAuthorizationEventArgs> handler = AppAuthorization;
            if ( handler != null ) {
                handler( this, e );
            }
        }
    }
}
