/*
 * Lets the user set up a Dropbox destination by linking it to the cleanup settings and switching
 * the right-hand cell of the auth panel between a sign-in view, a waiting-for-approval view and a
 * profile view. Setting Configuration subscribes to its property changes, binds KeepInfo and
 * creates a destination. The Destination setter then picks the auth view based on whether the
 * connection has an API client. Sign-in stores the token in AuthToken and shows the waiting view.
 * When authorization completes, the tokens are written into the configuration and the profile view
 * is shown. Each of the three views is created on first access and reused after that.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.CommonControls.Configuration;
using Net.Tortevik.Destination.Dropbox.Controls;
using Spring.Social.Dropbox.Api;
using Spring.Social.Dropbox.Api.Impl;
using Net.Tortevik.Destination.Dropbox.Properties;

namespace Net.Tortevik.Destination.Dropbox {
  public partial class DropboxConfigurationControl : UserControl, IConfigurationControl {
    public DropboxConfigurationControl() {
      InitializeComponent();
    }

    private IDestinationConfiguration _configuration;
    public IDestinationConfiguration Configuration {
      get {
        return this._configuration;
      }
      set {
        // Assigning the same instance does nothing, so handlers are never attached twice; the
        // previous configuration is unsubscribed and unbound before the new one is stored.
        if (_configuration != value) {
          if (_configuration != null) {
            _configuration.PropertyChanged -= OnConfigurationPropertyChanged;
            this.UnbindConfiguration();
          }

          _configuration = value;

          if (_configuration != null) {
            _configuration.PropertyChanged += OnConfigurationPropertyChanged;
            var settings = this._configuration as DropboxDestinationConfiguration;
            this.BindConfiguration(settings);
            // Going through the Destination setter runs SetDestination, which chooses the auth
            // view for the new destination.
            this.Destination = _configuration.CreateDestination();
          }
          else {
            this.Destination = null;
          }
        }
      }
    }

    private IBackupDestination _destination;
    public IBackupDestination Destination {
      get {
        return this._destination;
      }
      private set {
        // The previous destination goes through DropDestination before being replaced, and
        // SetDestination runs only for a non-null value.
        if (_destination != value) {
          if (_destination != null) {
            DropDestination();
          }

          _destination = value;

          if (_destination != null) {
            this.SetDestination(_destination);
          }
        }
      }
    }

    private void SetDestination(IBackupDestination destination) {
      // The view setup below reads the Consistency and Connection of this DropboxDestination
      // directly.
      var dbDestination = destination as DropboxDestination;
      InitializeDestinationView(dbDestination);

      // The sign-in and profile controls are created lazily, so only instances that already exist
      // are refreshed.
      if (_authorizeControl != null) {
        _authorizeControl.UpdateData();
      }

      if (_waitingAuthorizationControl != null) {
        _waitingAuthorizationControl.UpdateData();
      }

      if (_profileControl != null) {
        _profileControl.Destination = dbDestination;
      }
    }

    private void DropDestination() {
    }

    private void InitializeDestinationView(DropboxDestination destination) {
      // Any earlier "auth:error:local" message is removed before a fresh consistency check is
      // started at the end of this method.
      var msg = destination.Consistency.Messages.FirstOrDefault(x => x.Code == "auth:error:local");
      if (msg != null) {
        destination.Consistency.PostRemoveConsistencyMessage(msg);
      }

      var conn = destination.Connection as DropboxDestinationConnection;
      // A connection without an API client gets the sign-in view; otherwise the profile view is
      // shown.
      if (conn.GetApi() == null) {
        this.CurrentAuthControl = this.AuthorizeControl;
      } else {
        this.CurrentAuthControl = ProfileControl;
      }

      // The check is started and not awaited, so this method returns before it finishes.
      destination.Consistency.CheckConsistencyAsync();
    }

    public void UpdateConfiguration() {
      // Yes, there are no configuration to update for this destination
    }

    public int LicenseLevel { get; set; }

    private void BindConfiguration(DropboxDestinationConfiguration configuration) {
      this.cleanupConfigControl1.KeepInfo = configuration.KeepInfo;
    }

    private void UnbindConfiguration() {
      this.cleanupConfigControl1.KeepInfo = null;
    }

    private void OnConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e) {
      // Only changes to the two token properties trigger a recheck; all other property changes are
      // ignored.
      if (e.PropertyName == "AccessToken" || e.PropertyName == "AccessSecret") {
        this.Destination.Consistency.CheckConsistencyAsync();
      }
    }
    
    #region Authorization control
    private Control _currentAuthControl;
    protected Control CurrentAuthControl {
      get {
        return _currentAuthControl;
      }
      set {
        if (_currentAuthControl != value) {
          // Layout is suspended so the remove and add cause a single layout pass; the new control
          // goes in column 1, beside the status picture in column 0.
          this.SuspendLayout();

          if (_currentAuthControl != null) {
            authPanel.Controls.Remove(_currentAuthControl);
          }

          _currentAuthControl = value;

          if (_currentAuthControl != null) {
            authPanel.Controls.Add(_currentAuthControl, 1, 0);
            _currentAuthControl.Dock = DockStyle.Fill;
          }

          this.ResumeLayout();
        }

        // This runs even when the value is unchanged. Because it reads all three view properties,
        // any view not yet created is created here.
        this.UpdateStatusImage();
      }
    }
    
    private void UpdateStatusImage() {
      var ctrl = CurrentAuthControl;
      // Only these three views set the Dropbox image; any other control, or null, leaves the
      // current image in place.
      if (ctrl == this.AuthorizeControl || ctrl == this.ProfileControl || ctrl == this.WaitingAuthorizationControl) {
        statusPictureBox.Image = Properties.Resources.dropbox_100;
      }
    }

    private AuthorizeControl _authorizeControl;
    protected AuthorizeControl AuthorizeControl {
      get {
        if (_authorizeControl == null) {
          // The null-conditional makes the job description null while no destination is set.
          _authorizeControl = new AuthorizeControl() {
            OnGetJobDescription = () => this.Destination?.Configuration.JobDescription
          };
          _authorizeControl.AppAuthorization += OnAppAuthorization;
        }
        return _authorizeControl;
      }
    }

    private void OnAppAuthorization(object sender, AppAuthorizationEventArgs e) {
      // The token is kept so the waiting view can read it through its OnGetAuthToken callback.
      AuthToken = e.AuthToken;
      CurrentAuthControl = WaitingAuthorizationControl;
    }

    protected Spring.Social.OAuth1.OAuthToken AuthToken {
      get;
      set;
    }

    private WaitingAuthorizationControl _waitingAuthorizationControl;
    protected WaitingAuthorizationControl WaitingAuthorizationControl {
      get {
        if (_waitingAuthorizationControl == null) {
          _waitingAuthorizationControl = new WaitingAuthorizationControl() {
            OnGetAuthToken = () => AuthToken,
            OnGetJobDescription = () => this.Destination?.Configuration.JobDescription
          };
          _waitingAuthorizationControl.AuthorizationCompleted += OnAuthorizationCompleted;
          // Cancelling reruns InitializeDestinationView, which returns to the sign-in or profile
          // view depending on the connection's current state.
          _waitingAuthorizationControl.cancelLinkLabel.LinkClicked += OnAuthorizationCancelled;
        }
        return _waitingAuthorizationControl;
      }
    }

    private void OnAuthorizationCompleted(object sender, AuthorizationCompletedEventArgs e) {
      var settings = this.Configuration as DropboxDestinationConfiguration;
      settings.AccessToken = e.AccessToken.Value;
      settings.AccessSecret = e.AccessToken.Secret;

      // The API client signs with the app key that the tokens were issued to
      var template = DropboxDestinationConnection.GetApi(e.AccessToken.Value, e.AccessToken.Secret);
      // An OAuth 2 token is derived from a client built with the new OAuth 1 token and secret, and
      // is stored alongside them.
      settings.Auth2Token = DropboxAuthorization.GetTokenFromOAuth1(template);

      this.CurrentAuthControl = this.ProfileControl;
      // The profile view is shown first, then asked to refresh its data asynchronously.
      this.ProfileControl.UpdateProfileAsync();
    }

    private void OnAuthorizationCancelled(object sender, LinkLabelLinkClickedEventArgs e) {
      var destination = this.Destination as DropboxDestination;
      this.InitializeDestinationView(destination);
    }

    private ProfileControl _profileControl;
    protected ProfileControl ProfileControl {
      get {
        if (_profileControl == null) {
          _profileControl = new ProfileControl() {
            Destination = this.Destination as DropboxDestination
          };
          // The profile view can also start authorization, which leads to the waiting view again.
          _profileControl.AppAuthorization += OnAppAuthorization;
        }
        return _profileControl;
      }
    }
    #endregion
  }
}
