using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Dropbox.Business;
using Net.Tortevik.Destination.Dropbox.Resources;

namespace Net.Tortevik.Destination.Dropbox
{
    /// <summary>
    /// Reports an unauthorized destination when the Dropbox configuration has no stored access
    /// token or secret.
    /// </summary>
    public sealed class DropboxDestinationConsistency : DestinationConsistencyBase
    {
        #region Public properties

        /// <summary>
        /// Inconsistency code for unauthorized destination case.
        /// </summary>
        public const string ConsistencyCodeUnauthorizied = "auth";

        #endregion

        #region Private properties

        /// <summary>
        /// Shared by all instances so that adding and removing the message always refers to the
        /// same object.
        /// </summary>
        private static IConsistencyMessage _unauthoriziedMessage;

        #endregion

        #region Ctor & Dtor

        /// <summary>
        /// Initializes a new instance of the <see cref="DropboxDestinationConsistency"/> class.
        /// </summary>
        /// <param name="destination">
        /// Reference to an object that represents current destination.
        /// </param>
        public DropboxDestinationConsistency(IBackupDestination destination)
            : base(destination)
        {
        }

        #endregion

        #region Overriden methods

        /// <summary>
        /// Performs destination consistency checking.
        /// </summary>
        protected override void DoCheckConsistency()
        {
            // Configurations of another type are not checked, so no message is added or removed
            // for them.
            var configuration = Destination.Configuration as DropboxDestinationConfiguration;
            if (configuration != null)
            {
                // Both values must be present; an empty token or an empty secret alone counts as
                // unauthorized.
                AssertConsistency(!string.IsNullOrEmpty(configuration.AccessToken) && 
                    !string.IsNullOrEmpty(configuration.AccessSecret), UnauthoriziedMessage);
            }
        }

        #endregion

        #region Private implementation

        /// <summary>
        /// Gets unauthorized inconsistency message object.
        /// </summary>
        private static IConsistencyMessage UnauthoriziedMessage
        {
            get
            {
                // Created lazily on first use and then reused; two threads racing here may each
                // create one, and the last one stored wins.
                return _unauthoriziedMessage ?? (_unauthoriziedMessage =
                    new DefaultConsistencyMessage(ConsistencyCodeUnauthorizied, ConsistencyType.Error,
                    LocalStrings.ConsistencyUnauthorized, 0));
            }
        }

        /// <summary>
        /// Assertes a consitency using given condition parameter.
        /// </summary>
        /// <param name="consistency">
        /// Boolean value that represents status of consistency.
        /// </param>
        /// <param name="message">
        /// Instancy of the consistency message object.
        /// </param>
        private void AssertConsistency(bool consistency, IConsistencyMessage message)
        {
            // A passing check removes a message raised earlier, so the state follows the latest
            // check.
            if (consistency)
            {
                RemoveMessage(message);
            }
            else
            {
                AddMessage(message);
            }
        }

        #endregion
    }
}
