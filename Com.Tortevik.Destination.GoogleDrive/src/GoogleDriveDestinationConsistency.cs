/*
 * Reports two conditions of the destination as consistency messages: an error when it is not
 * authorized and a warning when the job's license level is too low. Each check adds or removes its
 * message through AssertConsistency. Both messages are created lazily into static fields, so every
 * instance shares them. In Administering mode the license warning is removed and the license check
 * is skipped.
 */
using Com.Tortevik.Destination.GoogleDrive.Resources;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.License;

namespace Com.Tortevik.Destination.GoogleDrive
{
    public class GoogleDriveDestinationConsistency : DestinationConsistencyBase
    {
        public const string ConsistencyCodeUnauthorizied = "auth";
        public const string ConsistencyCodeLicenseKey = "license";
        /// <summary>
        /// Static and created on first use, so a single instance of each message serves every
        /// destination.
        /// </summary>
        private static IConsistencyMessage _unauthoriziedMessage;
        private static IConsistencyMessage _invalidLicenseLevelMessage;
        public GoogleDriveDestinationConsistency(IBackupDestination destination)
            : base(destination)
        {}

        protected override void DoCheckConsistency()
        {
            var configurationInfo = Destination.Configuration.ConfigurationInfo as GoogleDriveConfigurationInfo;
            // Authorization is checked in every execution mode, before the Administering early
            // return.
            AssertConsistency(configurationInfo.IsAuthorized(), UnauthoriziedMessage);
            var description = Destination.Configuration.JobDescription;
            if (description.ExecutionMode == ApplicationExecutionMode.Administering)
            {
                RemoveMessage(InvalidLicenseLevelMessage);
                return;
            }
            // For example, level 0 adds the warning and level 1 removes it.
            AssertConsistency((Destination.Configuration.JobDescription.LicenseLevel>= GoogleDriveDestination.LicenseLevel), InvalidLicenseLevelMessage);
        }

        private static IConsistencyMessage UnauthoriziedMessage
        {
            get { return _unauthoriziedMessage ?? (_unauthoriziedMessage = new DefaultConsistencyMessage(ConsistencyCodeUnauthorizied, ConsistencyType.Error, LocalStrings.ConsistencyUnauthorized, 1)); }
        }

        public IConsistencyMessage InvalidLicenseLevelMessage
        {
            // The text is formatted once, with the upgrade URL of whichever destination reads this
            // property first, and is reused by every later instance.
            get { return _invalidLicenseLevelMessage ?? (_invalidLicenseLevelMessage = new DefaultConsistencyMessage(ConsistencyCodeLicenseKey, ConsistencyType.Warning, string.Format(LocalStrings.LicenseErrorMessage0Upgrade1, LicenseProvider.GetLicenseName(GoogleDriveDestination.LicenseLevel), Destination.Configuration.JobDescription.UpgradeUrl), 0)); }
        }

        /// <summary>
        /// Adds the message when the condition fails and removes it when the condition holds, so
        /// repeated checks track the current state.
        /// </summary>
        private void AssertConsistency(bool consistency, IConsistencyMessage message)
        {
            if (consistency)
            {
                RemoveMessage(message);
            }
            else
            {
                AddMessage(message);
            }
        }
    }
}
