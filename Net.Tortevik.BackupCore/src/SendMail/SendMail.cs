/*
 * Sends one message through a SOAP web service; the single method passes its seven arguments as a
 * document-style call, and its action and namespaces all come from one constant.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace Net.Tortevik.BackupCore.SendMail
{
    /// <summary>
    /// Client of the mail web service that sends a message on behalf of a licensed install.
    /// </summary>
    [WebServiceBinding(Name = "SendMailSoap", Namespace = Namespace)]
    public class SendMail : SoapHttpClientProtocol
    {
        /// <summary>
        /// Used for the binding, the SOAP action and the request and response namespaces, so
        /// changing it changes all of them together.
        /// </summary>
        public const string Namespace = "http://www.tortevik.example/SendMail";

        [SoapDocumentMethod(Namespace + "/SendGuidAndMachineNameWithLocalTime", RequestNamespace = Namespace,
            ResponseNamespace = Namespace)]
        public void SendGuidAndMachineNameWithLocalTime(string guid, string address, string subject, string body,
                                                        string userId, string machineName, DateTime localTime)
        {
            // Invoke matches this array to the method's parameters by position, so its order must
            // follow the signature; a fault from the service surfaces as a SoapException.
            Invoke("SendGuidAndMachineNameWithLocalTime",
                   new object[] {guid, address, subject, body, userId, machineName, localTime});
        }
    }
}
