/*
 * Runs three services through the program's own container. It saves a generated report to a
 * temporary file, checks when the trial and subscription expiration dialogs are due, and fetches
 * in-app messages from a local HTTP listener. The in-app test sets the server URL variable to a
 * free loopback port before building its container, and puts the old value back in finally.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Draberia.Protection.Interop;
using PelvaZo.Data.Extensions;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Notifications;
using PelvaZo.ViewModels;
using Xunit;

namespace PelvaZo.Tests
{
    public class SystemServicesTests
    {
        // The save dialog's answer (FileDialogResult) is a Windows Forms type, which does not load
        // here; the report is written the way the callers write it after the dialog.
        [Fact]
        public async Task ASavedReportHoldsTheReportsText()
        {
            using var container = new TestContainer();
            // A single threat carrying a name and a path is enough for the checks below to find
            // both in the generated text.
            var report = new HistoryReport<ReportDetails>
            {
                Type = _CCHistoryLogType.Scan,
                ReportContent = new ReportDetails
                {
                    Id = "report-1",
                    DetectionDateTime = DateTime.UtcNow,
                    SourceDetails = new ReportSourceDetails { ObjectsScanned = 12 },
                    Threats = new[] { new Threat { ThreatName = "EICAR-Test-File", MainTrace = new ThreatTrace { ObjectType = "file", ObjectPath = @"C:\eicar.com", ActionTaken = "quarantined" } } }
                }
            };
            // A new GUID in the name keeps runs from reusing a file, and the finally block deletes
            // it even when an assertion fails.
            string path = Path.Combine(Path.GetTempPath(), $"pelvazo-report-{Guid.NewGuid():N}.txt");

            try
            {
                await container.Resolve<IFileDialogService>().SaveFileAsync(path, ReportUtils.GenerateReport(report));

                string saved = await File.ReadAllTextAsync(path);
                // The report is generated a second time for the comparison, so the test needs
                // GenerateReport to give the same text for the same report.
                Assert.Equal(ReportUtils.GenerateReport(report), saved);
                Assert.Contains(@"EICAR-Test-File, ", saved);
                Assert.Contains(@"C:\eicar.com", saved);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ExpirationDialogsAreDueNearTheEndOnly()
        {
            using var container = new TestContainer();
            // The licence stand-in is free: neither dialog is due.
            Assert.False(container.Resolve<ITrialService>().ShowTrialExpirationModal());
            Assert.False(container.Resolve<ISubscriptionService>().ShowSubscriptionExpirationModal());

            var now = DateTime.UtcNow;
            // Trial: three days left is due, ten days is not, no end date is not, and an expired
            // trial is due with no date at all.
            Assert.True(TrialService.IsModalDue(_LicenseStateEnum.LicenseStatePremiumTrial, now.AddDays(3), now));
            Assert.False(TrialService.IsModalDue(_LicenseStateEnum.LicenseStatePremiumTrial, now.AddDays(10), now));
            Assert.False(TrialService.IsModalDue(_LicenseStateEnum.LicenseStatePremiumTrial, null, now));
            Assert.True(TrialService.IsModalDue(_LicenseStateEnum.TrialExpired, null, now));

            // Subscription: twenty days left is due unless the third argument is true, and forty
            // days is not. An expiry three days past is due but one twenty days past is not, and a
            // free licence is not due at three days.
            Assert.True(SubscriptionService.IsModalDue(_LicenseStateEnum.LicenseStatePremium, now.AddDays(20), false, now));
            Assert.False(SubscriptionService.IsModalDue(_LicenseStateEnum.LicenseStatePremium, now.AddDays(20), true, now));
            Assert.False(SubscriptionService.IsModalDue(_LicenseStateEnum.LicenseStatePremium, now.AddDays(40), false, now));
            Assert.True(SubscriptionService.IsModalDue(_LicenseStateEnum.LicenseStateExpired, now.AddDays(-3), false, now));
            Assert.False(SubscriptionService.IsModalDue(_LicenseStateEnum.LicenseStateExpired, now.AddDays(-20), false, now));
            Assert.False(SubscriptionService.IsModalDue(_LicenseStateEnum.LicenseStateFree, now.AddDays(3), false, now));
        }

        [Fact]
        public async Task InAppMessagesComeFromTheServerAndAreOfferedUntilShown()
        {
            string previousUrl = Environment.GetEnvironmentVariable("PELVAZO_SERVER_URL");
            // Binding port 0 lets the OS choose a free loopback port; the probe is stopped at once
            // so the HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Environment.SetEnvironmentVariable("PELVAZO_SERVER_URL", $"http://localhost:{port}/");
            using var listener = new HttpListener();
            try
            {
                using var container = new TestContainer();
                container.Container.EnsureDatabaseCreated();
                var iris = container.Resolve<IIrisService>();
                var targets = container.Resolve<IIrisTargetService>();
                var posted = new List<IrisNotification>();
                // Collects each created IrisNotification: the predicate skips other kinds and the
                // selector casts to the concrete type.
                container.Resolve<INotificationsManager>().Subscribe(ItemChangeType.Create, posted.Add, n => (IrisNotification)n, n => n is IrisNotification);

                // Nothing answers: nothing is offered.
                iris.Execute();
                Assert.False(targets.TryGetActiveTarget(500011, out _, out _));

                // The listener starts only now, which is why the first Execute found nothing to
                // fetch.
                listener.Prefixes.Add($"http://localhost:{port}/");
                listener.Start();
                // Two messages: a drawer for target 500011 with a header, and one for target
                // 500000, configured as a template view, with a body.
                byte[] body = Encoding.UTF8.GetBytes(@"[
                    {""message"": {""id"": ""drawer-1"", ""targetId"": 500011, ""title"": ""Renew""}, ""template"": {""headers"": [{""name"": ""Stay protected""}]}},
                    {""message"": {""id"": ""toast-1"", ""targetId"": 500000, ""configuration"": ""IrisNotificationTemplateView""}, ""template"": {""bodies"": [{""name"": ""Hello""}]}}]");
                // Answers exactly two requests with the same body, one per Execute below; awaiting
                // served ensures both were answered before the asserts.
                var served = Task.Run(async () =>
                {
                    for (int i = 0; i < 2; i++)
                    {
                        var context = await listener.GetContextAsync();
                        await context.Response.OutputStream.WriteAsync(body);
                        context.Response.Close();
                    }
                });
                // Two fetches name the toast twice, which lets the test check it is posted only
                // once.
                iris.Execute();
                iris.Execute();
                await served;

                Assert.True(targets.TryGetActiveTarget(500011, out var template, out var message));
                Assert.Equal("drawer-1", message.Id);
                Assert.Equal("Stay protected", template.Headers.Single().Name);
                // The tray message is posted once, however often the server names it.
                Assert.Equal("toast-1", posted.Single().Message.Id);

                // Showing the drawer retires its target, and closing the toast by its message id
                // retires target 500000.
                targets.TargetWasShown(500011);
                Assert.False(targets.TryGetActiveTarget(500011, out _, out _));
                Assert.True(targets.TryGetActiveTarget(500000, out _, out var toast));
                targets.ToasterMessageClosed(toast.Id);
                Assert.False(targets.TryGetActiveTarget(500000, out _, out _));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PELVAZO_SERVER_URL", previousUrl);
            }
        }
    }
}
