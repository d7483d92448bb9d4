/*
 * Plain holder for three long counters, Shared, Quota and Normal, with no logic.
 */
namespace Net.Tortevik.Destination.Dropbox.Business
{
    public class QuotaInfo
    {
        public long Shared { get; set; }

        public long Quota { get; set; }

        public long Normal { get; set; }
    }
}
