/*
 * Keeps a Box destination configuration, the destination created from it and the on-screen
 * controls in step. Setting Configuration binds the cleanup and maximum-size fields, subscribes to
 * the configuration's property changes and creates a destination. Setting that destination picks
 * the panel to show beside the logo: an authorize panel until the configuration info reports it is
 * authorized, then a settings panel. Either panel's authorization events switch the logo to a
 * progress image, save the returned token into the configuration and connection, and pick the
 * panel again. UpdateConfiguration writes the normalized path and the size field back into the
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Net.Tortevik.Destination.Boxcom.Business;
using Net.Tortevik.Destination.Boxcom.Properties;
using Net.Tortevik.Destination.Boxcom.Resources;
using Net.Tortevik.Destination.CommonControls.Configuration;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Utils;

namespace Net.Tortevik.Destination.Boxcom.Controls {
    public partial class BoxcomConfigurationControl : UserControl, IConfigurationControl {
        private IDestinationConfiguration _configuration;
        private IBackupDestination _destination;
        /// <summary>
        /// The panel shown in column 1 of configurationTablePanel. The authorize and settings
        /// panels are each created once, on first use, and then reused.
        /// </summary>
        private Control _configurationControl;
        private AuthorizeControl _authorizeControl;
        private SettingsControl _settingsControl;

        public BoxcomConfigurationControl() {
            InitializeComponent();
        }

        /// <summary>
        /// Expects a BoxcomDestinationConfiguration. The old one is detached and unbound before the
        /// new one is bound, so events from a replaced configuration no longer reach this control.
        /// </summary>
        public IDestinationConfiguration Configuration {
            get { return _configuration; }
            set {
                if ( _configuration != value ) {
                    if ( _configuration != null ) {
                        _configuration.PropertyChanged -= OnConfigurationPropertyChanged;
                        UnbindConfiguration();
                    }

                    // Assigned before BindConfiguration because EvaluateAdvancedSettingsVisible
                    // reads the new value back through Configuration.
                    _configuration = value;

                    if ( _configuration != null ) {
                        _configuration.PropertyChanged += OnConfigurationPropertyChanged;
                        var boxcomConfiguration = _configuration as BoxcomDestinationConfiguration;
                        BindConfiguration( boxcomConfiguration );
                        // A new destination is created for each configuration assigned, and its
                        // setter then picks the panel to show.
                        Destination = boxcomConfiguration.CreateDestination();
                    }
                    else {
                        Destination = null;
                    }
                }
            }
        }

        public IBackupDestination Destination { 
            get{ return _destination; }
            set {
                if ( _destination != value ) {
                    if ( _destination != null ) {
                        DropDestination();
                    }

                    _destination = value;

                    if ( _destination != null ) {
                        var destination = _destination as BoxcomDestination;
                        SetDestination( destination );
                    }
                }
            }
        }

        private void DropDestination() {}

        private void SetDestination( BoxcomDestination destination )
        {
            InitializeDestinationView( destination );
        }

        /// <summary>
        /// Shows the settings panel and starts its refresh when the configuration info is
        /// authorized; otherwise shows the authorize panel.
        /// </summary>
        void InitializeDestinationView( BoxcomDestination destination ) {
            var configurationInfo = destination.Configuration.ConfigurationInfo as BoxcomConfigurationInfo;

            if ( configurationInfo.IsAuthorized() ) {
                ConfigurationControl = SettingsControl;
                SettingsControl.Destination = destination;
                SettingsControl.UpdateViewAsync();
            }
            else {
                ConfigurationControl = AuthorizeControl;
            }
        }

        private void InitializeDestinationView()
        {
            var destination = Destination as BoxcomDestination;
            if ( destination != null ) {
                InitializeDestinationView( destination );
            }
        }

        public void UpdateConfiguration() {
            var configuration = Configuration as BoxcomDestinationConfiguration;

            // A null or empty path is left unchanged.
            if ( !string.IsNullOrEmpty( configuration.Path ) ) {
                var files = Destination.Files as BoxcomDestinationFiles;
                // Drops leading, trailing and repeated separators. With separator "/", "/a//b/"
                // becomes "a/b". A path made only of separators becomes empty.
                var trimmedPath = configuration.Path.Trim( files.PathSeparator );
                // Aggregate without a seed throws on an empty sequence, so DefaultIfEmpty supplies
                // one empty element. Parts are joined with the first separator character.
                configuration.Path = trimmedPath.Split( files.PathSeparator ).Where( x => !string.IsNullOrEmpty( x ) )
                    .DefaultIfEmpty( string.Empty ).Aggregate( ( s, s1 ) => s + files.PathSeparator[0] + s1 );
            }

            // The value is rounded to the spinner's DecimalPlaces with banker's rounding before
            // conversion to bytes: with 0 places, 2.5 becomes 2 and 3.5 becomes 4. An empty
            // spinner text gives null.
            configuration.MaxFileSize = string.IsNullOrEmpty( maxFileSizeNumericUpDown.Text )
                ? null 
                : ( long? )( Math.Round( maxFileSizeNumericUpDown.Value, maxFileSizeNumericUpDown.DecimalPlaces ) * BoxcomConfigurationInfo.Mb );
        }

        public int LicenseLevel { get; set; }

        private void BindConfiguration( BoxcomDestinationConfiguration configuration ) {
            cleanupConfigControl1.KeepInfo = configuration.KeepInfo;
            IsAdvancedSettingsVisible = EvaluateAdvancedSettingsVisible();
            // A null size shows as 0. The integer division drops any part below one Mb, so a size
            // of two and a half Mb shows as 2. Setting Value raises ValueChanged whenever it
            // differs, which writes the rounded size back, or null for 0.
            long maxSize = configuration.MaxFileSize != null
                               ? ( long )configuration.MaxFileSize
                               : 0;
            maxFileSizeNumericUpDown.Value = maxSize / BoxcomConfigurationInfo.Mb;
        }

        private void UnbindConfiguration() {
            cleanupConfigControl1.KeepInfo = null;
        }

        /// <summary>
        /// Keeps the spinner in step when MaxFileSize is changed elsewhere. Other property names
        /// are ignored.
        /// </summary>
        private void OnConfigurationPropertyChanged( object sender, PropertyChangedEventArgs e ) {
            if ( e.PropertyName == "MaxFileSize" ) {
                var boxcomConfiguration = sender as BoxcomDestinationConfiguration;
                long maxSize = boxcomConfiguration.MaxFileSize != null
                               ? ( long )boxcomConfiguration.MaxFileSize
                               : 0;
                maxFileSizeNumericUpDown.Value = maxSize / BoxcomConfigurationInfo.Mb;
            }
        }

        protected Control ConfigurationControl {
            get { return _configurationControl; }
            set {
                // The outgoing panel is removed before the new one is added to the same cell, so
                // only one panel occupies it at a time.
                if ( _configurationControl != value ) {
                    SuspendLayout();
                    if ( _configurationControl != null ) {
                        configurationTablePanel.Controls.Remove( _configurationControl );
                    }
                    _configurationControl = value;
                    if ( _configurationControl != null ) {
                        configurationTablePanel.Controls.Add( _configurationControl, 1, 0 );
                    }
                    ResumeLayout();
                }
            }
        }

        protected AuthorizeControl AuthorizeControl {
            get {
                if ( _authorizeControl == null ) {
                    var init = new AuthorizeControl {
                        OnGetJobDescription = () => Destination != null ? Destination.Configuration.JobDescription : null
                    };

                    // Both panels share these two handlers.
                    init.RequestAuthorization += OnRequestAuthorization;
                    init.AppAuthorization += OnAppAuthorization;

                    _authorizeControl = init;
                }

                return _authorizeControl;
            }
        }

        protected SettingsControl SettingsControl {
            get {
                if ( _settingsControl == null ) {
                    // InitializeDestinationView passes each later destination to it.
                    var init = new SettingsControl {Destination = Destination as BoxcomDestination};

                    init.RequestAuthorization += OnRequestAuthorization;
                    init.AppAuthorization += OnAppAuthorization;

                    _settingsControl = init;
                }

                return _settingsControl;
            }
        }

        private void OnRequestAuthorization( object sender, EventArgs e ) {
            // The progress image stays until OnAppAuthorization restores the logo.
            logoPictureBox.Image = Properties.Resources.progress_transparent;
        }

        private void OnAppAuthorization( object sender, AppAuthorizationEventArgs e ) {
            // The logo is restored first, whether the authorization failed or succeeded.
            logoPictureBox.Image = Properties.Resources.boxcom_100;

            if ( e.Error != null ) {
                var errorMessage = ExceptionTool.GetFullMessage( e.Error );
                MessageBox.Show( errorMessage, LocalStrings.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
            else {
                try {
                    BoxcomDestinationConfiguration configuration = Configuration as BoxcomDestinationConfiguration;
                    // Saves the token, tells listeners on the configuration, gives the token to
                    // the connection, and then picks the panel again. Any failure in these steps
                    // is shown in a message box.
                    AuthToken authToken = configuration.SaveAuthToken( e.AccessToken );
                    
                    configuration.RaiseInitializeAuthorization( EventArgs.Empty );

                    var destConnection = Destination.Connection as BoxcomDestinationConnection;
                    destConnection.SetAuthToken( authToken );
                    
                    // With the token saved, this normally switches from the authorize panel to the
                    // settings panel.
                    InitializeDestinationView();
                }
                catch( Exception err ) {
                    MessageBox.Show( err.Message, LocalStrings.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error );
                }
            }
        }

        protected bool IsAdvancedSettingsVisible {
            get { return advancedSettingsGroupBox.Visible; }
            set {
                SuspendLayout();
                advancedSettingsGroupBox.Visible = value;
                ResumeLayout();
            }
        }

        /// <summary>
        /// Advanced settings start open only when a configuration is set and its MaxFileSize
        /// differs from the default.
        /// </summary>
        private bool EvaluateAdvancedSettingsVisible() {
            var configuration = Configuration as BoxcomDestinationConfiguration;
            var advancedVisible = configuration != null
                                  && configuration.MaxFileSize != BoxcomConfigurationInfo.DefaultMaxFileSize;

            return advancedVisible;
        }

        private void AdvancedSettingsLinkLabelLinkClicked( object sender, LinkLabelLinkClickedEventArgs e ) {
            IsAdvancedSettingsVisible = !IsAdvancedSettingsVisible;
        }

        /// <summary>
        /// Writes the spinner value into MaxFileSize as a rounded whole number times Mb. For
        /// example, 3 becomes three Mb, and 0 becomes null.
        /// </summary>
        private void MaxFileSizeNumericUpDownValueChanged( object sender, EventArgs e ) {
            BoxcomDestinationConfiguration configuration = Configuration as BoxcomDestinationConfiguration;
            if ( configuration != null ) {
                var control = sender as NumericUpDown;
                var newValue = ( long )Math.Round( control.Value, control.DecimalPlaces ) * BoxcomConfigurationInfo.Mb;
                configuration.MaxFileSize = newValue > 0
                                                ? ( long? )newValue
                                                : default( long? );
            }
        }
    }
}
