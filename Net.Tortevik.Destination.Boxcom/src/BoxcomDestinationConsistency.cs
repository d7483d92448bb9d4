/*
 * Checks consistency by posting an alert while the configuration holds no access token and
 * removing it once a token exists.
 */
using System;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Boxcom.Resources;

namespace Net.Tortevik.Destination.Boxcom {
    public class BoxcomDestinationConsistency : DestinationConsistencyBase {
        public const String ConsistencyCodeUnauthorizied = "auth";
        /// <summary>
        /// One static message is shared by all instances, so AddMessage and RemoveMessage always
        /// work with the same object.
        /// </summary>
        private static IConsistencyMessage _unauthoriziedMessage;

        public BoxcomDestinationConsistency(IBackupDestination destination)
            : base(destination) {
        }

        protected override void DoCheckConsistency() {
            var info = (BoxcomConfigurationInfo) Destination.Configuration.ConfigurationInfo;
            // Reads authorization from the configuration info, so a token saved by any component
            // is reflected on the next check.
            AssertConsistency(info.IsAuthorized(), UnauthoriziedMessage);
        }

        private static IConsistencyMessage UnauthoriziedMessage {
            get {
                return (_unauthoriziedMessage ?? 
                        (_unauthoriziedMessage = new DefaultConsistencyMessage(
                            ConsistencyCodeUnauthorizied, 
                            ConsistencyType.AlertOnly, 
                            LocalStrings.ConsistencyUnauthorized, 
                            Convert.ToInt32(Priority.Tiny))));
            }
        }

        /// <summary>
        /// True removes the message and false adds it, so repeated checks switch the alert on and
        /// off with the current state.
        /// </summary>
        private void AssertConsistency(bool consistency, IConsistencyMessage message) {
            if (consistency) {
                RemoveMessage(message);
            } else {
                AddMessage(message);
            }
        }
    }
}
