/*
 * Maintains the consistency messages of a OneDrive destination. DoCheckConsistency adds or removes
 * an unauthorized error depending on whether an access token is stored. It adds or removes a
 * license warning depending on the execution mode and license level. AssertConsistency turns each
 * check into AddMessage on failure or RemoveMessage on success. Both messages are built lazily and
 * kept in static fields, so every instance of this class reuses the same two message objects.
 */
using NLog;
using NLog.Fluent;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.License;
using Net.Tortevik.Destination.SkyDrive.Business;
using Net.Tortevik.Destination.SkyDrive.Resources;

namespace Net.Tortevik.Destination.SkyDrive
{
    /// <summary>
    /// Representation of destination consistency.
    /// </summary>
    public class SkyDriveDestinationConsistency : DestinationConsistencyBase
    {
        /// <summary>
        /// An unauthorized consistency code.
        /// </summary>
        public const string ConsistencyCodeUnauthorizied = "auth";
        /// <summary>
        /// Creates an instance of the consistency controller class.
        /// </summary>
        /// <param name="destination">An associated destination.</param>
        public SkyDriveDestinationConsistency(IBackupDestination destination)
            : base(destination)
        {
        }

        /// <summary>
        /// Does the real consistency checking work.
        /// </summary>
        protected override void DoCheckConsistency()
        {
            var info = Destination.Configuration.ConfigurationInfo as SkyDriveConfigurationInfo;
            AssertConsistency(info.IsAuthorized(), UnauthoriziedMessage);

            // Free standard mode never shows the license warning; every other mode shows it while
            // the job's license level is below SkyDriveDestination.LicenseLevel, which is 2.
            if (Destination.Configuration.JobDescription.ExecutionMode == ApplicationExecutionMode.FreeStandard)
            {
                RemoveMessage(InvalidLicenseLevelMessage);
            }
            else
            {
                AssertConsistency(
                    Destination.Configuration.JobDescription.LicenseLevel >= SkyDriveDestination.LicenseLevel,
                    InvalidLicenseLevelMessage);
            }
        }

        private static IConsistencyMessage UnauthoriziedMessage
        {
            get
            {
                // Built on first use and then reused, so repeated checks add and remove the same
                // message instance.
                return _unauthoriziedMessage ??
                       (_unauthoriziedMessage = new DefaultConsistencyMessage(ConsistencyCodeUnauthorizied,
                                                                              ConsistencyType.Error,
                                                                              LocalStrings.ConsistencyUnauthorized,
                                                                              1));
            }
        }

        public const string ConsistencyCodeLicenseKey = "license";

        public IConsistencyMessage InvalidLicenseLevelMessage
        {
            get
            {
                // The text is formatted once with the upgrade URL of the destination that first
                // reads this property; later instances reuse that text because the field is
                // static.
                return _invalidLicenseLevelMessage ??
                       (_invalidLicenseLevelMessage = new DefaultConsistencyMessage(ConsistencyCodeLicenseKey,
                                                                                    ConsistencyType.Warning,
                                                                                    string.Format(
                                                                                        LocalStrings
                                                                                            .LicenseErrorMessage0Upgrade1,
                                                                                        LicenseProvider
                                                                                            .GetLicenseName(SkyDriveDestination.LicenseLevel),
                                                                                        Destination.Configuration.JobDescription.UpgradeUrl),
                                                                                    0));
            }
        }

        private static IConsistencyMessage _unauthoriziedMessage;

        private static IConsistencyMessage _invalidLicenseLevelMessage;

        /// <summary>
        /// A passing check removes the message, so a resolved problem disappears on the next check.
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
