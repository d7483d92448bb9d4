/*
 * Holds an access token, its token type and a uid, and raises PropertyChanged whenever a setter
 * stores a different value. A new instance starts with TokenType set to "Bearer" and the other two
 * values null.
 */
using Spring.Json;
using Spring.Rest.Client;

namespace Net.Tortevik.Destination.Dropbox.Business
{
    public class TokenInfo : ResponseData, System.ComponentModel.INotifyPropertyChanged
    {

        private string _accessToken;

        private string _tokenType;

        public const string DefaultTokenType = "Bearer";

        private string _uid;

        public TokenInfo()
        {
            // Going through the property raises PropertyChanged, but no handler can be attached
            // yet, so only the stored value matters.
            this.TokenType = DefaultTokenType;
        }

        public string AccessToken
        {
            get
            {
                return _accessToken;
            }
            set
            {
                // String inequality compares text, so assigning equal text or null over null
                // raises no event.
                if ((_accessToken != value))
                {
                    _accessToken = value;
                    this.RaisePropertyChanged("AccessToken");
                }
            }
        }

        public string TokenType
        {
            get
            {
                return _tokenType;
            }
            set
            {
                if ((_tokenType != value))
                {
                    _tokenType = value;
                    this.RaisePropertyChanged("TokenType");
                }
            }
        }

        public string Uid
        {
            get
            {
                return _uid;
            }
            set
            {
                if ((_uid != value))
                {
                    _uid = value;
                    this.RaisePropertyChanged("Uid");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed on another thread after the null
            // check cannot cause a null call.
            System.ComponentModel.PropertyChangedEventHandler e = this.PropertyChanged;
            if ((e != null))
            {
                e(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
