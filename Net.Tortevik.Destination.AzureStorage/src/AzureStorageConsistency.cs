using System.Linq;
using System.Text.RegularExpressions;
using Net.Tortevik.Destination.AzureStorage.Resources;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.License;

namespace Net.Tortevik.Destination.AzureStorage
{
	/// <summary>
	/// Describes destination configuration consistency.
	/// </summary>
	public class AzureStorageConsistency : DestinationConsistencyBase
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AzureStorageConsistency"/> class.
		/// </summary>
		/// <param name="destination">
		/// The parent destination.
		/// </param>
		public AzureStorageConsistency(IBackupDestination destination)
			: base(destination)
		{ }

		#endregion

		#region DestinationConsistencyBase members

		/// <summary>
		/// Implements consistency checking algorithm.
		/// </summary>
		protected override void DoCheckConsistency()
		{
			var jobDescription = Destination.Configuration.JobDescription;

			// In trial mode the license message is always cleared, so any license level passes
			// here.
			if (jobDescription.ExecutionMode == ApplicationExecutionMode.Trial)
			{
				RemoveMessage(InvalidLicenseLevelMessage);
			}
			else
			{
				// Outside trial mode the job license level must be at least
				// AzureStorageDestination.LicenseLevel (3).
				AssertConsistency(Destination.Configuration.JobDescription.LicenseLevel >= AzureStorageDestination.LicenseLevel,
					InvalidLicenseLevelMessage);
			}

			// Every check below is skipped when the configuration is not an
			// AzureStorageConfiguration.
			var configuration = Destination.Configuration as AzureStorageConfiguration;
			if (configuration != null)
			{
				AssertConsistency(!string.IsNullOrEmpty(configuration.AccountName),
					EmptyAccountNameMessage);
				AssertConsistency(!string.IsNullOrEmpty(configuration.AccessKey),
					EmptyAccessKeyMessage);

				/* Container names must start with a letter or number, and can contain only letters, numbers, and the dash (-) character. */

				const string regexRule = "^[a-z0-9]+(-[a-z0-9]+)*$";

				string containerName = configuration.ContainerName;

				// The empty check runs separately so that an empty name reports only the
				// empty-name message and not the length, case and rule messages as well.
				AssertConsistency(!string.IsNullOrEmpty(containerName), EmptyContainerNameMessage);
				if (!string.IsNullOrEmpty(containerName))
				{
					// Allowed length is 3 to 63 characters inclusive; for example "ab" fails and
					// "abc" passes.
					AssertConsistency(containerName.Length >= 3 && containerName.Length <= 63, LengthContainerNameMessage);
					// Upper case gets its own message, although the pattern below would reject it
					// too, so the user learns why the name fails.
					AssertConsistency(containerName.All(x => !char.IsUpper(x)), LetterCaseContainerNameMessage);
					// The pattern allows groups of lower-case letters and digits joined by single
					// dashes: "my-box1" matches, while "-box", "box-" and "my--box" do not.
					AssertConsistency(Regex.IsMatch(containerName, regexRule), NameRuleContainerNameMessage);
				}
			}
		}

		#endregion

		#region Private members

		/// <summary>
		/// Asserts consistency.
		/// </summary>
		/// <param name="consistency">The consistency value.</param>
		/// <param name="message">The consisten message.</param>
		private void AssertConsistency(bool consistency, IConsistencyMessage message)
		{
			// Each check either adds or removes its message, so running the check again clears
			// messages for problems that have been fixed.
			if (!consistency)
			{
				AddMessage(message);
			}
			else
			{
				RemoveMessage(message);
			}
		}

		#endregion

		#region Public members

		/// <summary>
		/// Consistency message code for License key error.
		/// </summary>
		public const string ConsistencyCodeLicenseKey = "license";

		/// <summary>
		/// Consistency message code for Access Key error.
		/// </summary>
		public const string ConsistencyCodeAccessKey = "accessKey";

		/// <summary>
		/// Consistency message code for Account Name error.
		/// </summary>
		public const string ConsistencyCodeAccountName = "accountName";

		/// <summary>
		/// Consistency message code for empty container name error.
		/// </summary>
		public const string ConsistencyCodeEmptyContainerName = "containerName-Empty";

		/// <summary>
		/// Consistency message code for container name length error.
		/// </summary>
		public const string ConsistencyCodeLengthContainerName = "containerName-Length";
		
		/// <summary>
		/// Consistency message code for containing upper case letters.
		/// </summary>
		public const string ConsistencyCodeCaseContainerName = "containerName-Case";
		
		/// <summary>
		/// Consistency message code for Name rule error.
		/// </summary>
		public const string ConsistencyCodeRuleContainerName = "containerName-Rule";

		/// <summary>
		/// The consistency message for License key error.
		/// </summary>
		public IConsistencyMessage InvalidLicenseLevelMessage
		{
			get
			{
				// Stored in a static field, so the text is built only once, with the upgrade URL
				// of the first destination that reads it, and then shared by every instance.
				return _invalidLicenseLevelMessage ??
					(_invalidLicenseLevelMessage = new DefaultConsistencyMessage(
						ConsistencyCodeLicenseKey,
						ConsistencyType.Error,
					    string.Format(LocalStrings.LicenseErrorMessage0Upgrade1, LicenseProvider.GetLicenseName(AzureStorageDestination.LicenseLevel), Destination.Configuration.JobDescription.UpgradeUrl),
						0));
			}
		}

		/// <summary>
		/// The consistency message for Account Name error.
		/// </summary>
		public static IConsistencyMessage EmptyAccountNameMessage
		{
			get
			{
				return _emptyAccountNameMessage ??
					(_emptyAccountNameMessage = new DefaultConsistencyMessage(
						ConsistencyCodeAccountName,
						ConsistencyType.Error,
						LocalStrings.ConsistencyAccountNameIsEmpty,
						1));
			}
		}

		/// <summary>
		/// The consistency message for Access Key error.
		/// </summary>
		public static IConsistencyMessage EmptyAccessKeyMessage
		{
			get
			{
				return _emptyAccessKeyMessage ??
					(_emptyAccessKeyMessage = new DefaultConsistencyMessage(
						ConsistencyCodeAccessKey,
						ConsistencyType.Error,
						LocalStrings.ConsistencyAccessKeyIsEmpty,
						2));
			}
		}

		/// <summary>
		/// The consistency message for empty container name error.
		/// </summary>
		public static IConsistencyMessage EmptyContainerNameMessage
		{
			get
			{
				return _emptyContainerNameMessage ??
					(_emptyContainerNameMessage = new DefaultConsistencyMessage(
						ConsistencyCodeEmptyContainerName,
						ConsistencyType.Error,
						LocalStrings.ConsistencyContainerNameIsEmpty,
						3));
			}
		}

		/// <summary>
		/// The consistency message for container name length error.
		/// </summary>
		public static IConsistencyMessage LengthContainerNameMessage
		{
			get
			{
				return _lentghContainerNameMessage ??
					(_lentghContainerNameMessage = new DefaultConsistencyMessage(
						ConsistencyCodeLengthContainerName,
						ConsistencyType.Error,
						LocalStrings.ConsistencyContainerNameLength,
						4));
			}
		}

		/// <summary>
		/// The consistency message for containing upper case letters.
		/// </summary>
		public static IConsistencyMessage LetterCaseContainerNameMessage
		{
			get
			{
				return _letterCaseContainerNameMessage ??
					(_letterCaseContainerNameMessage = new DefaultConsistencyMessage(
						ConsistencyCodeCaseContainerName,
						ConsistencyType.Error,
						LocalStrings.ConsistencyContainerNameCase,
						5));
			}
		}

		/// <summary>
		/// The consistency message for Name rule error.
		/// </summary>
		public static IConsistencyMessage NameRuleContainerNameMessage
		{
			get
			{
				return _nameRuleContainerNameMessage ??
					(_nameRuleContainerNameMessage = new DefaultConsistencyMessage(
						ConsistencyCodeRuleContainerName,
						ConsistencyType.Error,
						LocalStrings.ConsistencyContainerNameRule,
						6));
			}
		}

		#region Fields

		/// <summary>
		/// These message objects are created lazily and shared across all instances; the getters do
		/// no locking.
		/// </summary>
		private static IConsistencyMessage _invalidLicenseLevelMessage;
		private static IConsistencyMessage _emptyAccountNameMessage;
		private static IConsistencyMessage _emptyAccessKeyMessage;
		private static IConsistencyMessage _emptyContainerNameMessage;
		private static IConsistencyMessage _lentghContainerNameMessage;
		private static IConsistencyMessage _letterCaseContainerNameMessage;
		private static IConsistencyMessage _nameRuleContainerNameMessage;
		#endregion

		#endregion
	}
}
