/*
 * Stores an OAuth2 access token and token type as XML attributes, with the access token also
 * carrying XmlEncryption. Listeners are notified when either value changes, and ToTokenInfo copies
 * both values into a TokenInfo.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.Destination.Dropbox.Business;

namespace Net.Tortevik.Destination.Dropbox
{
	public class OAuth2Token : INotifyPropertyChanged
	{
		private String _accessToken;
		private String _tokenType;

		[XmlAttribute("AccessToken")]
		[XmlEncryption("AccessToken")]
		public String AccessToken
		{
			get { return _accessToken; }
			set
			{
				// String comparison is by value, so assigning an equal string raises no
				// PropertyChanged event.
				if (_accessToken != value)
				{
					_accessToken = value;
					RaisePropertyChanged("AccessToken");
				}
			}
		}
		[XmlAttribute("TokenType")]
		public String TokenType
		{
			get { return _tokenType; }
			set
			{
				if (_tokenType != value)
				{
					_tokenType = value;
					RaisePropertyChanged("TokenType");
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(String propertyName)
		{
			// Copying the delegate first stops a handler removed on another thread after the null
			// check from causing a null call.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public TokenInfo ToTokenInfo()
		{
			return new TokenInfo()
			{
				AccessToken = this.AccessToken,
				TokenType = this.TokenType
			};
		}
	}
}
