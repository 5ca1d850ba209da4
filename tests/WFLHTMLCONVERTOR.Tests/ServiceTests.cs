/*
 * Starts the service under mono-service and checks its life cycle and send outcomes. It writes
 * missa.txt when it starts, but not when sending is disabled, and it logs its stop. A send that
 * fails is marked 2 and not retried, while a notification the SMTP server refuses as throttled
 * stays pending at 0. The constructor clears notifications and deletes missa.txt, so each check
 * sees only its own run.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using ESKA.Workflow.Configuration;
using Xunit;

namespace WFLHTMLCONVERTOR.Tests
{
    public class ServiceTests
    {
        private static readonly string sMissa = WatcherConfig.WorkflowFormsLocation + "missa.txt";

        public ServiceTests()
        {
            Stand.Sql("DELETE FROM notifications");
            File.Delete(sMissa);
        }

        [Fact]
        public void StartsUnderMonoServiceAndLogsItsStop()
        {
            File.Delete(WatcherConfig.WorkflowFormsLocation + "ServiceLog.txt");
            using (new Service())
            {
                Assert.True(Stand.WaitFor(() => File.Exists(sMissa)));
            }
            Assert.Contains(" stopped", File.ReadAllText(WatcherConfig.WorkflowFormsLocation + "ServiceLog.txt"));
        }

        [Fact]
        public void DoesNothingOnStartWhenSendingIsDisabled()
        {
            using (new Service("EnableSendMsg", "false"))
            {
                // Three seconds gives a start that would write missa.txt time to do so before the
                // check.
                Thread.Sleep(3000);
            }
            Assert.False(File.Exists(sMissa));
        }

        [Fact]
        public void FailedSendIsLoggedMarkedTwoAndNotTriedAgain()
        {
            string sErrorLog = WebsiteConfig.ErrorLogPath + "ErrorLog.xml";
            File.Delete(sErrorLog);
            // An invalid address makes the send fail outright.
            int id = Stand.Queue("not an address", 1, "John^Review^");
            using (new Service())
            {
                Assert.True(Stand.WaitFor(() => Stand.IsSend(id) == 2));
                Thread.Sleep(6000); // one more tick
            }
            // Single fails if the extra tick retried and logged a second error; the Source names
            // the notification ID.
            Assert.Equal("Send Notification(" + id + ")", XDocument.Load(sErrorLog).Root.Elements("Error").Single().Element("Source").Value);
        }

        [Fact]
        public void ThrottledSendIsLoggedButLeftPending()
        {
            string sErrorLog = WebsiteConfig.ErrorLogPath + "ErrorLog.xml";
            File.Delete(sErrorLog);
            // Port 0 lets the system pick a free port, which is passed to the service as SmtpPort.
            TcpListener smtp = new TcpListener(IPAddress.Loopback, 0);
            smtp.Start();
            Task.Run(() => AnswerTooManyMessages(smtp));
            int id = Stand.Queue(Guid.NewGuid() + "@example.com", 1, "Bob^Archive^", "WF3", "Archive", "bsmith");
            using (new Service("SmtpPort", ((IPEndPoint)smtp.LocalEndpoint).Port.ToString()))
            {
                Assert.True(Stand.WaitFor(() => File.Exists(sErrorLog)));
                // The pause gives the service a moment after the log appears, before it is stopped
                // and is_send is read.
                Thread.Sleep(1000);
            }
            smtp.Stop();
            Assert.Contains("4.7.0 Too many messages.", XDocument.Load(sErrorLog).Root.Element("Error").Element("Message").Value);
            // Unlike the invalid address, which ends at 2, a 452 refusal leaves is_send at 0.
            Assert.Equal(0, Stand.IsSend(id));
        }

        /// <summary>an SMTP server that refuses every mail as throttled</summary>
        private static void AnswerTooManyMessages(TcpListener smtp)
        {
            // Serves one connection at a time: it greets with 220, answers MAIL with 452 4.7.0 and
            // every other command with 250, until QUIT or a closed stream; the loop ends only when
            // smtp.Stop makes AcceptTcpClient throw.
            while (true)
                using (TcpClient client = smtp.AcceptTcpClient())
                using (StreamReader reader = new StreamReader(client.GetStream()))
                using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                {
                    // SMTP lines end in CRLF, and AutoFlush sends each reply at once so the client
                    // is not left waiting for it.
                    writer.WriteLine("220 localhost");
                    for (string line = reader.ReadLine(); line != null && !line.StartsWith("QUIT"); line = reader.ReadLine())
                        writer.WriteLine(line.StartsWith("MAIL") ? "452 4.7.0 Too many messages." : "250 OK");
                }
        }
    }
}
