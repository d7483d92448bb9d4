/*
 * Wraps the parsed data of a call's result; Data is set only through the constructor.
 */
namespace Net.Tortevik.Destination.Dropbox.Business
{
    public class DropboxResponse<T>
    {
        public DropboxResponse(T data)
        {
            this.Data = data;
        }

        public T Data
        {
            get;
            private set;
        }
    }
}
