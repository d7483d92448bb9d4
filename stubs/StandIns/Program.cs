// Local stand-ins of the servers the program talks to, on one address (STANDINS_URL); the SMTP sink on its own port.
var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Services.AddHostedService<SmtpSink>();
var app = builder.Build();
MailService.Map(app);
SmtpSink.Map(app);
Box.Map(app);
Dropbox.Map(app);
GoogleDrive.Map(app);
OneDriveLive.Map(app);
OneDriveGraph.Map(app);
app.Run(Environment.GetEnvironmentVariable("STANDINS_URL") ?? "http://127.0.0.1:5080");
