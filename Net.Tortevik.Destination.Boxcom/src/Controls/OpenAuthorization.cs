/*
 * Runs an OAuth2 authorization-code flow for Box. DoAuthorization opens the authorize page,
 * collects the code the user pastes into a dialog, calls tokenRequestAction, and then exchanges
 * the code for a token on a BackgroundWorker. The completion handler passes either the parsed JSON
 * response or the captured exception to authAction.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using Net.Tortevik.Destination.Boxcom.Resources;
using Net.Tortevik.Destination.Utils;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Net.Tortevik.Destination.Boxcom.Controls {
    internal static class OpenAuthorization {
        internal const string AuthUriPattern = @"{0}/oauth2/authorize?state={1}&response_type={2}&client_id={3}";
        internal const string ApiUri = @"https://api.box.com";
        internal const string AppUri = @"https://app.box.com/api";
        internal const string StateParam = @"box";
        internal const string AuthResponseType = @"code";

        internal static void DoAuthorization( Control control, Action tokenRequestAction, Action<AppAuthorizationEventArgs> authAction ) {
            // The environment variable BOXCOM_APP_URI, when set, replaces the default app address.
            // The state is "box" and the response type is "code".
            string requestTokenUri = string.Format( AuthUriPattern, Environment.GetEnvironmentVariable( "BOXCOM_APP_URI" ) ?? AppUri, StateParam, AuthResponseType, BoxcomAppConstants.ClientId );
            
            try {
                // The authorize page opens in the default browser. The dialog then waits for the
                // code the user copies from it. Mono's shell execute never hands a URL on to
                // xdg-open, so on Unix xdg-open is started by name.
                if ( Environment.OSVersion.Platform == PlatformID.Unix )
                    Process.Start( "xdg-open", "\"" + requestTokenUri + "\"" );
                else
                    Process.Start( requestTokenUri );

                var authForm = new AuthCodeForm();
                if ( authForm.ShowDialog( control ) == DialogResult.OK ) {
                    var worker = new BackgroundWorker();
                    worker.DoWork += WorkerOnDoWork;
                    worker.RunWorkerCompleted += WorkerOnRunWorkerCompleted;
                    worker.Disposed += WorkerOnDisposed;

                    // Runs on the calling thread before the worker starts. This lets the caller,
                    // for example, show progress.
                    if (tokenRequestAction != null) {
                        tokenRequestAction();
                    }

                    var workerArg = new WorkerArgument<JObject> {
                        AuthCode = authForm.AuthCode,
                        AuthAction = authAction
                    };
                    worker.RunWorkerAsync( workerArg );
                }
                // The dialog is disposed once it has closed, whether or not a code was entered.
                authForm.Dispose();
            }
            catch( Exception e ) {
                MessageBox.Show( ExceptionTool.GetFullMessage( e ),
                                 LocalStrings.ErrorCaption,
                                 MessageBoxButtons.OK );
            }
        }

        /// <summary>
        /// Runs on a worker thread. Transport errors and JSON parse failures are stored in
        /// args.Error instead of escaping the method.
        /// </summary>
        private static void WorkerOnDoWork( object sender, DoWorkEventArgs e ) {
            var args = ( WorkerArgument<JObject> )e.Argument;

            var restClient = new RestClient( Environment.GetEnvironmentVariable( "BOXCOM_AUTH_API_URI" ) ?? ApiUri );
            var request = new RestRequest( "oauth2/token", Method.POST );
            // Sends the code as the "code" parameter together with the client id and secret.
            request
                .AddParameter( "grant_type", "authorization_code" )
                .AddParameter( AuthResponseType, args.AuthCode )
                .AddParameter( "client_id", BoxcomAppConstants.ClientId )
                .AddParameter( "client_secret", BoxcomAppConstants.ClientSecret );

            try {
                IRestResponse resp = restClient.Execute( request );
                if( resp.ErrorException != null ) {
                    throw resp.ErrorException;
                }

                args.Argument = JObject.Parse( resp.Content );
            }
            catch( Exception exc ) {
                args.Error = exc; 
            }
            
            // WorkerArgument is a struct, so args is an unboxed copy. Changes reach the completion
            // handler only through this reassignment to Result. Because DoWork never throws,
            // reading Result later does not throw.
            e.Result = args;
        }

        /// <summary>
        /// BackgroundWorker raises this on the synchronization context captured at start, normally
        /// the UI thread, so authAction may touch controls.
        /// </summary>
        private static void WorkerOnRunWorkerCompleted( object sender, RunWorkerCompletedEventArgs e ) {
            var workerArg = ( WorkerArgument<JObject> )e.Result;

            if( workerArg.Error != null ) {
                workerArg.AuthAction( new AppAuthorizationEventArgs( workerArg.Error ) );
            } else {
                workerArg.AuthAction( new AppAuthorizationEventArgs( workerArg.Argument ) );
            }
        }

        private struct WorkerArgument<T> {
            public string AuthCode { get; set; }
            public T Argument { get; set; }
            public Action<AppAuthorizationEventArgs> AuthAction { get; set; }
            public Exception Error { get; set; }
        }

        /// <summary>
        /// Detaches the three static handlers from the worker being disposed.
        /// </summary>
        private static void WorkerOnDisposed( object sender, System.EventArgs e ) {
            var worker = sender as BackgroundWorker;

            worker.DoWork -= WorkerOnDoWork;
            worker.RunWorkerCompleted -= WorkerOnRunWorkerCompleted;
            worker.Disposed -= WorkerOnDisposed;
        }
    }
}
