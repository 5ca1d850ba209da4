using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using ESKA.Workflow.Configuration;
using Eska.Enterprise.Core.Utilities;
using Xunit;

namespace WFLHTMLCONVERTOR.Tests
{
    public class MailTests
    {
        private static readonly string sForms = WebsiteConfig.WorkflowHtmlFormsPhysicalPath + "/";

        public MailTests()
        {
            Stand.Sql("DELETE FROM notifications; DELETE FROM workflow_documents; DELETE FROM task_date_controls");
        }

        /// <summary>
        /// Takes the one part whose headers name text/html; Single throws when there are none or
        /// several. It decodes that part as UTF-8 and drops a leading byte order mark, so
        /// StartsWith checks see the body's first character.
        /// </summary>
        private static string Html(string to)
        {
            return Encoding.UTF8.GetString(Stand.Mail(to).Single(part => part.Key.Contains("text/html")).Value).TrimStart('\uFEFF');
        }

        /// <summary>
        /// URL-encodes the Base64 so that '+', '/' and '=' appear as they do in the mail's links;
        /// matching works only because Encrypt gives the same output for the same input.
        /// </summary>
        private static string Encrypted(string value)
        {
            return WebUtility.UrlEncode(CRYPTO.Encrypt(value));
        }

        [Fact]
        public void TickSendsQueuedNotificationAndMarksItSent()
        {
            string to = Guid.NewGuid() + "@example.com";
            // The caret-separated body 'Bob^Archive^' shows up in the mail as the name and task of
            // the greeting.
            int id = Stand.Queue(to, 1, "Bob^Archive^", "WF3", "Archive", "bsmith");
            using (new Service())
            {
                Assert.True(Stand.WaitFor(() => Stand.IsSend(id) == 1));
            }
            Assert.Contains("Dear Bob, the task Archive has moved on.", Html(to));
            // After the send, the forms folder must no longer hold the crop picture.
            Assert.False(File.Exists(sForms + "contractCrop.png"));
        }

        [Fact]
        public void BodyFollowsTheUsersActionAndListsTheAttachments()
        {
            string listener = "l" + Guid.NewGuid() + "@example.com", assignee = "a" + Guid.NewGuid() + "@example.com",
                notified = "n" + Guid.NewGuid() + "@example.com", initiator = "i" + Guid.NewGuid() + "@example.com";
            // Attachments are '|'-separated paths, and the mail must show them by file name
            // without the bracketed number: /docs/contract[1001].pdf appears as contract.pdf.
            Stand.Sql("INSERT INTO workflow_documents (workflow_id, attachments, user_name) VALUES ('WF1', '/docs/contract[1001].pdf|/docs/offer[1002].docx', 'jdoe')");
            Stand.Queue(listener, 1, "John^Review the contract^<p>Regards</p>");
            Stand.Queue(assignee, 1, "Ann^Sign^", "WF2", "Sign", "asmith");
            Stand.Queue(notified, 1, "Bob^Archive^", "WF3", "Archive", "bsmith");
            // Body template 0 treats the body as a format string: {0} becomes the form picture
            // tag, so the mail starts with the text followed by cid:1.
            Stand.Queue(initiator, 0, "Your request is on its way: {0}", "WF4", "Start", "cjones");
            using (new Service())
            {
                // PostgreSQL returns count(*) as bigint, hence the cast to long.
                Assert.True(Stand.WaitFor(() => (long)Stand.Sql("SELECT count(*) FROM notifications WHERE is_send = 1") == 4));
            }

            string html = Html(listener);
            Assert.Contains("Dear John, the task Review the contract waits for your action.", html);
            // These are the four encrypted parameters, closed by the href's quote; the comparison
            // below is lower-cased so that the hex case of the URL encoding plays no part.
            string parameters = "&WFID=" + Encrypted("WF1") + "&ACTIVITY=" + Encrypted("Review") + "&DOCID=" + Encrypted("7") + "&AUTUSER=" + Encrypted("jdoe") + "'";
            Assert.Contains("action=approve&AT=Approve&CD=", html);
            Assert.Contains("action=Reject&AT=Reject&CD=", html);
            // Split gives one more piece than there are matches, so the approve and reject links
            // together make three pieces, giving 2.
            Assert.Equal(2, html.ToLower().Split(new[] { parameters.ToLower() }, StringSplitOptions.None).Length - 1);
            // cid:1 is the form picture and cid:2 and cid:3 are further inline images, three PNG
            // parts in all; the assigned mail has no cid:2.
            Assert.Contains("<img src='cid:2'", html);
            Assert.Contains("<img src='cid:3'", html);
            Assert.Equal(3, Stand.Mail(listener).Count(part => part.Key.Contains("image/png")));
            Assert.Contains(">contract.pdf</a>", html);
            Assert.Contains(">offer.docx</a>", html);
            Assert.Contains("By jdoe on", html);
            // The third caret part, <p>Regards</p>, must be the very end of the HTML.
            Assert.EndsWith("<p>Regards</p>", html);

            // The three template-1 mails differ only in workflow, activity and user, yet they get
            // the action, assign and notify wordings.
            Assert.Contains("Dear Ann, the task Sign is assigned to you.", Html(assignee));
            Assert.DoesNotContain("cid:2", Html(assignee));
            Assert.Contains("Dear Bob, the task Archive has moved on.", Html(notified));
            // WF3 has no workflow_documents row, so the attachment list is replaced by this text.
            Assert.Contains("No attachments found.", Html(notified));
            Assert.StartsWith("Your request is on its way: <img src='cid:1'", Html(initiator));
        }

        [Fact]
        public void FormPictureIsCapturedAttachedAndItsTemporaryFilesDeleted()
        {
            string to = Guid.NewGuid() + "@example.com";
            Stand.Queue(to, 1, "Bob^Archive^", "WF3", "Archive", "bsmith");
            using (new Service())
            {
                // Waiting for the mail inside the using block keeps the service running until the
                // mail has been sent.
                Stand.Mail(to);
            }
            byte[] picture = Stand.Mail(to).Single(part => part.Key.Contains("content-ID: <1>")).Value;
            // The part with content-ID 1 must start with the PNG signature and be over 5000 bytes,
            // so an empty or placeholder image fails.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, picture.Take(4));
            Assert.True(picture.Length > 5000);
            // Both the form's temporary picture and its _Email.html copy in HTMLFILES must be
            // removed after sending.
            Assert.False(File.Exists(sForms + "contract.png"));
            Assert.False(File.Exists(sForms + "HTMLFILES/contract_Email.html"));
        }

        [Fact]
        public void SplitLayoutCarriesCompanyNameAndSendingTime()
        {
            string to = Guid.NewGuid() + "@example.com";
            Stand.Queue(to, 1, "John^Review the contract^");
            // Service takes settings as key/value pairs; here SplitMailBody is switched on for
            // this run only.
            using (new Service("SplitMailBody", "true"))
            {
                Stand.Mail(to);
            }
            string html = Html(to);
            // In the split layout, the form picture, capped at 500px wide, is followed directly by
            // the company name.
            Assert.Contains("<img src='cid:1' style='max-width:500px' />" + EskaMailMsg.CompanyName, html);
            Assert.Contains("Sent at : ", html);
            Assert.Contains(">Approve </a>", html);
            Assert.Contains("action=approve&AT=Approve&CD=", html);
            Assert.EndsWith("</td></tr></table>", html);
        }

        [Fact]
        public void BusinessDayCountIsInTheMail()
        {
            string to = Guid.NewGuid() + "@example.com", toOpenEnded = "o" + Guid.NewGuid() + "@example.com";
            // Dates are dd/MM/yyyy: document 7 runs from Monday 7 to Friday 18 December 2026,
            // while document 8 has no end date.
            Stand.Sql("INSERT INTO task_date_controls VALUES (7, 'txtStartDate', '07/12/2026'), (7, 'txtEndDate', '18/12/2026'), (7, 'txtAmount', '12500'), (8, 'txtStartDate', '07/12/2026'), (8, 'txtEndDate', '')");
            Stand.Queue(to, 1, "John^Review the contract^");
            Stand.Queue(toOpenEnded, 1, "John^Review the contract^", documentID: 8);
            // With ISRAK set to true for this run, the document with both dates gets the count and
            // the one without an end date gets none.
            using (new Service("ISRAK", "true"))
            {
                Stand.Mail(to);
                Stand.Mail(toOpenEnded);
            }
            Assert.Contains("Business days count  = 9 ", Html(to));
            Assert.DoesNotContain("Business days count", Html(toOpenEnded));
        }

        [Fact]
        public void BusinessDaysLeaveOutFridaysAndSaturdays()
        {
            // Both ends are counted and Fridays and Saturdays are skipped. Sunday 6 to Saturday 12
            // December leaves Sunday to Thursday, 5 days; Thursday 10 to Sunday 13 leaves Thursday
            // and Sunday, 2; Monday 7 to Friday 18 gives 4 + 5 = 9.
            Assert.Equal(5, Utility.BusinessDaysUntil(new DateTime(2026, 12, 6), new DateTime(2026, 12, 12)));
            Assert.Equal(2, Utility.BusinessDaysUntil(new DateTime(2026, 12, 10), new DateTime(2026, 12, 13)));
            Assert.Equal(9, Utility.BusinessDaysUntil(new DateTime(2026, 12, 7), new DateTime(2026, 12, 18)));
            // An end date before the start throws ArgumentException instead of giving a negative
            // count.
            Assert.Throws<ArgumentException>(() => Utility.BusinessDaysUntil(new DateTime(2026, 12, 18), new DateTime(2026, 12, 7)));
        }

        [Fact]
        public void DroppedHtmlIsCapturedToPicture()
        {
            string sDropped = WatcherConfig.WorkflowFormsLocation + "Dropped_email.html";
            File.Delete(sDropped);
            File.Delete(sForms + "dropped.png");
            File.Delete(WatcherConfig.WorkflowFormsLocation + "missa.txt");
            using (new Service())
            {
                // Writing the HTML only after missa.txt appears ensures the service has started
                // before the file is dropped.
                Assert.True(Stand.WaitFor(() => File.Exists(WatcherConfig.WorkflowFormsLocation + "missa.txt")));
                File.WriteAllText(sDropped, "<html><body><h1>Dropped form</h1></body></html>");
                // The test waits for a non-zero length as well as existence, so a file that has
                // been created but not yet written does not pass.
                Assert.True(Stand.WaitFor(() => File.Exists(sForms + "dropped.png") && new FileInfo(sForms + "dropped.png").Length > 0));
            }
        }
    }
}
