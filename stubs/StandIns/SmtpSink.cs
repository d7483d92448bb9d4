// Stand-in of an SMTP server: EHLO, AUTH LOGIN against SMTP_SINK_USER/SMTP_SINK_PASSWORD, MAIL, RCPT (only for
// SMTP_SINK_DOMAIN: it relays nowhere), DATA, QUIT. Keeps each message and lists them at /smtp/messages.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

/// <summary>
/// Serves each loopback connection on its own task and keeps each message's sender, recipients and
/// body in memory.
/// </summary>
public class SmtpSink : BackgroundService
{
    private static readonly ConcurrentQueue<object> Messages = new();

    private static string Setting(string name, string defaultValue) =>
        Environment.GetEnvironmentVariable(name) ?? defaultValue;

    public static void Map(WebApplication app) => app.MapGet("/smtp/messages", () => Messages.ToArray());

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(Setting("SMTP_SINK_PORT", "2525")));
        listener.Start();
        stoppingToken.Register(listener.Stop);
        while (!stoppingToken.IsCancellationRequested)
        {
            var client = await listener.AcceptTcpClientAsync(stoppingToken);
            _ = Task.Run(() => Serve(client));
        }
    }

    private static async Task Serve(TcpClient client)
    {
        using (client)
        {
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.Latin1);
            var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
            string from = null;
            var to = new List<string>();
            await writer.WriteLineAsync("220 sink ESMTP");
            string line;
            while ((line = await reader.ReadLineAsync()) != null)
            {
                var command = line.Split(' ')[0].ToUpperInvariant();
                switch (command)
                {
                    case "EHLO":
                    case "HELO":
                        await writer.WriteLineAsync("250-sink\r\n250 AUTH LOGIN");
                        break;
                    // The named mechanism and any initial response are ignored and both prompts
                    // are always sent; a 535 answer does not stop later MAIL and DATA.
                    case "AUTH":
                        await writer.WriteLineAsync("334 VXNlcm5hbWU6");
                        var user = Decode(await reader.ReadLineAsync());
                        await writer.WriteLineAsync("334 UGFzc3dvcmQ6");
                        var password = Decode(await reader.ReadLineAsync());
                        await writer.WriteLineAsync(user == Setting("SMTP_SINK_USER", "backup") &&
                                                    password == Setting("SMTP_SINK_PASSWORD", "secret")
                            ? "235 2.7.0 Authentication successful"
                            : "535 5.7.8 Authentication credentials invalid");
                        break;
                    case "MAIL":
                        from = Address(line);
                        to.Clear();
                        await writer.WriteLineAsync("250 OK");
                        break;
                    case "RCPT":
                        var address = Address(line);
                        if (address.EndsWith("@" + Setting("SMTP_SINK_DOMAIN", "example.test"), StringComparison.OrdinalIgnoreCase))
                        {
                            to.Add(address);
                            await writer.WriteLineAsync("250 OK");
                        }
                        else
                        {
                            await writer.WriteLineAsync("550 5.1.1 " + address + ": mailbox unavailable");
                        }
                        break;
                    // RFC 5321 wants DATA refused when no recipient was accepted, but here the
                    // message is stored even with none.
                    case "DATA":
                        await writer.WriteLineAsync("354 End data with <CR><LF>.<CR><LF>");
                        var data = new StringBuilder();
                        while ((line = await reader.ReadLineAsync()) != null && line != ".")
                            data.AppendLine(line.StartsWith("..") ? line.Substring(1) : line);
                        Messages.Enqueue(new { from, to = to.ToArray(), data = data.ToString() });
                        await writer.WriteLineAsync("250 OK queued");
                        break;
                    case "QUIT":
                        await writer.WriteLineAsync("221 Bye");
                        return;
                    // RSET leaves the sender and recipients as they are, where RFC 5321 clears
                    // them.
                    case "RSET":
                    case "NOOP":
                        await writer.WriteLineAsync("250 OK");
                        break;
                    default:
                        await writer.WriteLineAsync("502 Command not implemented");
                        break;
                }
            }
        }
    }

    private static string Decode(string line)
    {
        try
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(line ?? ""));
        }
        catch (FormatException)
        {
            return null;
        }
    }

    private static string Address(string line)
    {
        var start = line.IndexOf('<');
        return start < 0 ? line.Substring(line.IndexOf(':') + 1).Trim() : line.Substring(start + 1, line.IndexOf('>') - start - 1);
    }
}
