/*
 * Holds account details returned by the service, including referral link, display name, uid,
 * country and quota, as a ResponseData subtype.
 */
namespace Net.Tortevik.Destination.Dropbox.Business
{
    public class AccountInfo : ResponseData
    {
        public string ReferralLink
        {
            get;
            set;
        }

        public string DisplayName
        {
            get;
            set;
        }

        public string Uid
        {
            get;
            set;
        }

        public string Country
        {
            get;
            set;
        }

        public QuotaInfo QuotaInfo
        {
            get;
            set;
        }
    }
}
