using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Utils;

namespace Com.Tortevik.Destination.GoogleDrive
{
    /// <summary>
    /// Signs the destination in (the browser shows a code to paste), shows the user, and edits the
    /// folder path, maximum file size, upload chunk size, trace log and how long backups are kept.
    /// </summary>
    public partial class GoogleDriveConfigurationControl : UserControl, IConfigurationControl
    {
        private IDestinationConfiguration _configuration;
        private IBackupDestination _destination;

        public GoogleDriveConfigurationControl()
        {
            InitializeComponent();
        }

        #region IConfigurationControl members

        public IDestinationConfiguration Configuration
        {
            get { return _configuration; }
            set
            {
                _configuration = value;
                var configuration = value as GoogleDriveDestinationConfiguration;
                cleanupConfigControl1.KeepInfo = configuration != null ? configuration.KeepInfo : null;
                if (configuration != null)
                {
                    pathTextBox.Text = configuration.Path;
                    maxFileSizeNumericUpDown.Value = (configuration.MaxFileSize ?? 0) / GoogleDriveConfigurationInfo.Mb;
                    chunkSizeNumericUpDown.Value = configuration.ChunkSizeMultiplier ?? 0;
                    traceLogCheckBox.Checked = configuration.TraceLog;
                }
                Destination = configuration != null ? configuration.CreateDestination() : null;
            }
        }

        public void UpdateConfiguration()
        {
            var configuration = (GoogleDriveDestinationConfiguration)Configuration;
            configuration.Path = pathTextBox.Text.Trim();
            // Zero keeps no limit and the default chunk size.
            configuration.MaxFileSize = (long)maxFileSizeNumericUpDown.Value * GoogleDriveConfigurationInfo.Mb;
            configuration.ChunkSizeMultiplier = chunkSizeNumericUpDown.Value > 0 ? (int?)chunkSizeNumericUpDown.Value : null;
            configuration.TraceLog = traceLogCheckBox.Checked;
        }

        public int LicenseLevel { get; set; }

        #endregion

        /// <summary>
        /// Built from each configuration; its Text (user and path) is shown as the account.
        /// </summary>
        private IBackupDestination Destination
        {
            get { return _destination; }
            set
            {
                if (_destination != null)
                {
                    _destination.PropertyChanged -= OnDestinationPropertyChanged;
                    ((GoogleDriveDestinationConnection)_destination.Connection).OnInitializeAuthorization -= OnInitializeAuthorization;
                }
                _destination = value;
                if (_destination != null)
                {
                    _destination.PropertyChanged += OnDestinationPropertyChanged;
                    ((GoogleDriveDestinationConnection)_destination.Connection).OnInitializeAuthorization += OnInitializeAuthorization;
                    userLabel.Text = _destination.Text;
                }
            }
        }

        private void OnDestinationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Text")
            {
                userLabel.Text = Destination.Text;
            }
        }

        private void OnSignInButtonClick(object sender, EventArgs e)
        {
            try
            {
                ((GoogleDriveDestinationConnection)Destination.Connection).CreateAuthorization();
            }
            catch (Exception exception)
            {
                MessageBox.Show(ExceptionTool.GetFullMessage(exception), signInButton.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Shows the sign-in address and opens it in the browser; the code the page shows, pasted
        /// into the dialog, completes the authorization. Cancelling leaves Result unset.
        /// </summary>
        private void OnInitializeAuthorization(object sender, InitializeAuthorizationEventArgs e)
        {
            authUriTextBox.Text = e.AuthUri.AbsoluteUri;
            // Mono's shell execute never hands a URL on to xdg-open, so on Unix xdg-open is started by name.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                Process.Start("xdg-open", "\"" + e.AuthUri.AbsoluteUri + "\"");
            else
                Process.Start(e.AuthUri.AbsoluteUri);
            using (var form = new AuthCodeForm())
            {
                if (form.ShowDialog(this) == DialogResult.OK && form.AuthCode.Length > 0)
                {
                    e.Result = e.Client.ProcessUserAuthorization(form.AuthCode, e.State);
                }
            }
        }
    }
}
