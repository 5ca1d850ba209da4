using System.IO;
using System.Linq;
using System.Threading;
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
                Thread.Sleep(3000);
            }
            Assert.False(File.Exists(sMissa));
        }

        [Fact]
        public void FailedSendIsLoggedMarkedTwoAndNotTriedAgain()
        {
            string sErrorLog = WebsiteConfig.ErrorLogPath + "ErrorLog.xml";
            File.Delete(sErrorLog);
            int id = Stand.Queue("not an address", 1, "John^Review^");
            using (new Service())
            {
                Assert.True(Stand.WaitFor(() => Stand.IsSend(id) == 2));
                Thread.Sleep(6000); // one more tick
            }
            Assert.Equal("Send Notification(" + id + ")", XDocument.Load(sErrorLog).Root.Elements("Error").Single().Element("Source").Value);
        }
    }
}
