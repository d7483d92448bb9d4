/*
 * Runs an OAuth 2.0 authorization-code sign-in against the Microsoft identity endpoint from a
 * desktop app. DoAuthorization opens the authorize URL in the system browser and shows a modal
 * dialog where the user enters the returned code. It then hands that code to a BackgroundWorker,
 * whose WorkerOnDoWork posts it to the token endpoint off the UI thread and records either the
 * parsed JSON or the exception. WorkerOnRunWorkerCompleted passes that outcome to the caller's
 * callback as AppAuthorizationEventArgs. Both requests use the SKYDRIVE_GRAPH_LOGIN_URI
 * environment variable as the login host when it is set.
 */
using Net.Tortevik.Destination.SkyDrive.Business;
using Net.Tortevik.Destination.SkyDrive.Resources;
using Net.Tortevik.Destination.Utils;
using Newtonsoft.Json.Linq;
using NLog;
using RestSharp;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

namespace Net.Tortevik.Destination.SkyDrive.Controls.Graph
{
    internal class GraphOpenAuthorization
    {
        /// <summary>
        /// Carries state from DoWork to RunWorkerCompleted. Being a struct, it is boxed into
        /// e.Argument, so WorkerOnDoWork edits an unboxed copy and must return it through e.Result
        /// for Argument or Error to reach the completion handler.
        /// </summary>
        private struct WorkerArgument<T>
        {
            public string AuthCode { get; set; }
            public T Argument { get; set; }
            public Action<AppAuthorizationEventArgs> AuthAction { get; set; }
            public Exception Error { get; set; }
        }

        /// <summary>
        /// Default login host, used by GetAuthUrl and WorkerOnDoWork only when
        /// SKYDRIVE_GRAPH_LOGIN_URI is unset.
        /// </summary>
        internal const string OAuthUrl = "https://login.microsoftonline.com";
        internal const string ContentType = "application/x-www-form-urlencoded";

        internal const string ClientId = "YOUR_CLIENT_ID";
        internal const string ClientSecret = @"YOUR_CLIENT_SECRET";

        /// <summary>
        /// Sent unchanged as redirect_uri in both the authorize URL and the token request body, so
        /// the two requests always carry the same value.
        /// </summary>
        internal const string RedirectUri = "https://oauth-redirect.example/oauth/skydrive2";
        internal const string Scope = "offline_access%20user.read%20files.readwrite";

        private static NLog.Logger Logger
        {
            get { return NLog.LogManager.GetCurrentClassLogger(); }
        }

        internal static void DoAuthorization(Control control, Action tokenRequestAction, Action<AppAuthorizationEventArgs> authAction)
        {
            string url = GetAuthUrl();
            try
            {
                // redirect to microsoft OAuth page (Mono's shell execute no longer opens addresses on Unix: xdg-open does)
                Process.Start(Environment.OSVersion.Platform == PlatformID.Unix ? new ProcessStartInfo("xdg-open", url) : new ProcessStartInfo(url));
                // get authorization code
                AuthCodeForm form = new AuthCodeForm();
                // If the dialog is not confirmed with OK, no worker starts and authAction is never
                // invoked.
                if (form.ShowDialog(control) == DialogResult.OK)
                {
                    // launch worker for ACCESS TOKEN
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += WorkerOnDoWork;
                    worker.RunWorkerCompleted += WorkerOnRunWorkerCompleted;
                    worker.Disposed += WorkerOnDisposed;
                    // call token request action if defined
                    if (null != tokenRequestAction)
                    {
                        // Runs synchronously on the calling thread before the token request
                        // begins.
                        tokenRequestAction();
                    }
                    // run worker
                    var workArgument = new WorkerArgument<JObject>
                    {
                        AuthCode = form.AuthCode,
                        AuthAction = authAction
                    };
                    // From here on, failures reach the caller through authAction rather than the
                    // message box below.
                    worker.RunWorkerAsync(workArgument);
                }
                form.Dispose();
            }
            catch (Exception ex)
            {
                // Catches only failures from opening the browser, the dialog or starting the
                // worker.
                MessageBox.Show(ExceptionTool.GetFullMessage(ex), LocalStrings.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private static string GetAuthUrl()
        {
            string result = (Environment.GetEnvironmentVariable("SKYDRIVE_GRAPH_LOGIN_URI") ?? OAuthUrl) + "/common/oauth2/v2.0/authorize";
            // Values are joined without URL encoding, so the constants are written URL-safe (the
            // spaces between the scopes as %20).
            string query = "client_id=" + ClientId +
                    "&scope=" + Scope +
                    "&response_type=code" +
                    "&redirect_uri=" + RedirectUri;
            return result + "?" + query;
        }

        private static void WorkerOnDoWork(object sender, DoWorkEventArgs e)
        {
            Logger.Debug("WorkerOnDoWork");
            // get arguments
            var arg = (WorkerArgument<JObject>)e.Argument;
            // set client
            var client = new RestClient(Environment.GetEnvironmentVariable("SKYDRIVE_GRAPH_LOGIN_URI") ?? OAuthUrl)
            {
                UserAgent = Provider.GetUserAgent(),
            };
            // prepare request
            var request =
                new RestRequest("common/oauth2/v2.0/token", Method.POST)
                    .AddParameter(ContentType, string.Format(
                        "client_id={0}&redirect_uri={1}&client_secret={2}&code={3}&grant_type=authorization_code",
                        ClientId, RedirectUri, ClientSecret, arg.AuthCode), ParameterType.RequestBody);
            Logger.Trace("WorkerOnDoWork. Running REST request...");
            // execute request
            try
            {
                var response = client.Execute(request);
                Logger.Trace("WorkerOnDoWork. REST response. StatusCode: \"{0}\"; StatusDescription: \"{1}\"; ContentType: \"{2}\"; ContentLength: \"{3}\"; ErrorMessage: \"{4}\"",
                    response.StatusCode, response.StatusDescription, response.ContentType, null != response.Content ? response.Content.Length : 0, response.ErrorMessage);
                // ErrorException reports transport failures; an HTTP error status alone does not
                // set it, so an error JSON body is still parsed and delivered as Argument.
                if (null != response.ErrorException)
                {
                    throw response.ErrorException;
                }
                // Empty or non-JSON content makes JObject.Parse throw, which is caught below and
                // stored as Error.
                arg.Argument = JObject.Parse(response.Content);
            }
            catch (Exception exception)
            {
                Logger.ErrorException("WorkerOnDoWork. REST exception", exception);
                arg.Error = exception;
            }
            // Set on both the success and the failure path so that the completion handler always
            // receives the argument.
            e.Result = arg;
        }

        private static void WorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var arg = (WorkerArgument<JObject>)e.Result;
            // Error takes precedence; when it is set, Argument was never assigned and stays null.
            if (null != arg.Error)
            {
                arg.AuthAction(new AppAuthorizationEventArgs(arg.Error));
            }
            else
            {
                arg.AuthAction(new AppAuthorizationEventArgs(arg.Argument));
            }
        }

        /// <summary>
        /// Detaches all three handlers from the worker that is being disposed.
        /// </summary>
        private static void WorkerOnDisposed(object sender, EventArgs e)
        {
            (sender as BackgroundWorker).DoWork -= WorkerOnDoWork;
            (sender as BackgroundWorker).RunWorkerCompleted -= WorkerOnRunWorkerCompleted;
            (sender as BackgroundWorker).Disposed -= WorkerOnDisposed;
        }
    }
}
