/*
 * Exception for remote-call failures. The four-argument constructor also records a numeric status,
 * an error code and a help URL. The other constructors leave Status at 0 and Code and HelpUrl
 * null.
 */
using System;
using System.Runtime.Serialization;

namespace Net.Tortevik.Destination.Boxcom.Business
{
    public class BoxException : Exception
    {
        public BoxException()
        {
        }

        public BoxException(string message)
            : base(message)
        {
        }

        public BoxException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public BoxException(string message, int status, string code, string helpUrl)
            :base(message)
        {
            Status = status;
            Code = code;
            HelpUrl = helpUrl;
        }

        protected BoxException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public int Status { get; private set; }

        public string Code { get; private set; }

        public string HelpUrl { get; private set; }
    }
}
