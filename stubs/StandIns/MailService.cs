// Stand-in of the mail web service (SOAP): keeps each message it is sent and lists them at /mailservice/messages.
using System.Collections.Concurrent;
using System.Xml.Linq;

/// <summary>
/// Stores the child elements of each SendGuidAndMachineNameWithLocalTime call by local name and
/// answers with an empty response element.
/// </summary>
public static class MailService
{
    private static readonly ConcurrentQueue<Dictionary<string, string>> Messages = new();

    public static void Map(WebApplication app)
    {
        app.MapPost("/mailservice/SendMail.asmx", async (HttpRequest request) =>
        {
            var envelope = await XDocument.LoadAsync(request.Body, LoadOptions.None, default);
            var call = envelope.Descendants().First(x => x.Name.LocalName == "SendGuidAndMachineNameWithLocalTime");
            Messages.Enqueue(call.Elements().ToDictionary(x => x.Name.LocalName, x => x.Value));
            var ns = call.Name.Namespace;
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            var reply = new XDocument(new XElement(soap + "Envelope", new XElement(soap + "Body",
                new XElement(ns + "SendGuidAndMachineNameWithLocalTimeResponse"))));
            return Results.Text(reply.ToString(), "text/xml; charset=utf-8");
        });
        app.MapGet("/mailservice/messages", () => Messages.ToArray());
    }
}
