/*
 * Queues workflow e-mail notifications as rows of a data set and sends each one as an HTML mail
 * over SMTP. Enqueue adds rows with IS_SEND 0. Dequeue only records IDs in a pending list, and
 * nothing changes in the data until AcceptChanges flags those rows IS_SEND 1, writes the set
 * through WriteDB and clears the list. Send is static: it asks a processing page which actions the
 * user has, and renders the form to a PNG through an external capture process when the raw image
 * is absent. It then builds a body from the embedded image, approve and reject links with
 * encrypted parameters, and a list of workflow attachments.
 */
using System;
using System.Net.Mail;
using System.Net;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using System.Data;
using System.Configuration;
using System.Diagnostics;
using System.Web;
using System.Text.RegularExpressions;

namespace WFLHTMLCONVERTOR
{
    /// <summary>
    /// Enumerating yields every row of the first table, including rows already flagged IS_SEND 1,
    /// because GetEnumerator does not filter on that column.
    /// </summary>
    public class NotificationQueue : IEnumerable<Notification>
    {
        /// <summary>
        /// Backing store of the queue; its first table holds the notification rows, using the
        /// schema from AddInitialTable when loading produced no tables.
        /// </summary>
        DataSet dsNotification = null;
        /// <summary>
        /// Pending IDs written by Dequeue as a quoted, comma-separated list; after Dequeue("a") and
        /// Dequeue("b") it holds 'a','b', and AcceptChanges trims the trailing comma before using
        /// it.
        /// </summary>
        StringBuilder sbDeleted;

        public NotificationQueue()
        {
            // CreateFile must run before anything else, since Enqueue, AcceptChanges and the
            // enumerator all dereference dsNotification.
            CreateFile();
            sbDeleted = new StringBuilder();
        }

        public void Enqueue(string From, string To, string Subject, string Body, string ImagePath,
            string WorkflowID, string ActivityName, int DocumentID, string UserName, NotificationBodyTemplate BodyTemplate)
        {
            // NewRow takes the table's schema, so every column name set below must exist in it, or
            // the indexer throws.
            DataRow drnotification = dsNotification.Tables[0].NewRow();

            // A fresh Guid per row; GetEnumerator reads it back as text into Notification.ID,
            // which is the value Dequeue expects.
            drnotification["ID"] = Guid.NewGuid();
            drnotification["From"] = From;
            drnotification["To"] = To;
            drnotification["Subject"] = Subject;
            drnotification["Body"] = Body;
            drnotification["ImagePath"] = ImagePath;
            drnotification["WorkflowID"] = WorkflowID;
            drnotification["ActivityName"] = ActivityName;
            drnotification["DocumentID"] = DocumentID;
            drnotification["UserName"] = UserName;
            // The enum is stored as its integer value, and GetEnumerator casts it back with
            // Convert.ToInt32.
            drnotification["BodyTemplate"] = (int)BodyTemplate;

            // 0 means not yet sent; only AcceptChanges sets 1.
            drnotification["IS_SEND"] = 0;
            // Local time. Send later places it, through DateTime's default ToString, into the CD
            // parameter of the action links.
            drnotification["CREATION_DATE"] = DateTime.Now;

            // The row exists only in memory until AcceptChanges calls WriteDB.
            dsNotification.Tables[0].Rows.Add(drnotification);
        }

        /// <summary>
        /// Does not remove anything; it only records the ID for the next AcceptChanges, and calling
        /// it twice with one ID just repeats it inside the IN list.
        /// </summary>
        public void Dequeue(string ID)
        {
            sbDeleted.Append("'");
            sbDeleted.Append(ID);
            sbDeleted.Append("'");
            sbDeleted.Append(",");
        }

        /// <summary>
        /// Flags every recorded ID as sent, persists the whole data set, then empties the pending
        /// list, so it has to run after the Dequeue calls of a batch.
        /// </summary>
        public void AcceptChanges()
        {
       
            // With nothing dequeued no filter is built, but the data set is still written below,
            // so enqueued rows are persisted too.
            if (sbDeleted.Length > 0)
            {
                // For pending 'a','b' the filter is ID in ('a','b'); IDs that match no row are
                // simply not returned.
                foreach (DataRow oRow in dsNotification.Tables[0].Select("ID in (" + sbDeleted.ToString().TrimEnd(',') + ")"))
                {
                    oRow["IS_SEND"] = 1;
                    // DataSet.AcceptChanges commits the pending row changes, so the edited rows
                    // return to the Unchanged state.
                    dsNotification.AcceptChanges();  
                }
            }
            

            // Runs whether or not any row was flagged.
            dsNotification.WriteDB();

            // Clearing the builder keeps the next call from re-flagging the same IDs.
            sbDeleted.Length = 0;
        }

        public IEnumerator<Notification> GetEnumerator()
        {
            // With no table the sequence is empty; after the constructor at least one table
            // normally exists.
            if (dsNotification.Tables.Count > 0)
            {
                  
                // Rows.Count is re-read on every pass and rows are read by index, so the loop sees
                // the table as it is at each step.
                for (int i = 0; i < dsNotification.Tables[0].Rows.Count; i++)
                {
                    
                    // Subject turns &apos; back into an apostrophe and Body is HTML-decoded, so
                    // stored text is expected in encoded form. DocumentID, BodyTemplate and
                    // CREATION_DATE use Convert, which throws on DBNull, while UserName uses
                    // Convert.ToString and yields an empty string instead.
                    yield return new Notification
                    {
                        ID = dsNotification.Tables[0].Rows[i]["ID"].ToString(),
                        To = dsNotification.Tables[0].Rows[i]["To"].ToString(),
                        From = dsNotification.Tables[0].Rows[i]["From"].ToString(),
                        ImagePath = dsNotification.Tables[0].Rows[i]["ImagePath"].ToString(),
                        WorkflowID = dsNotification.Tables[0].Rows[i]["WorkflowID"].ToString(),
                        ActivityName = dsNotification.Tables[0].Rows[i]["ActivityName"].ToString(),
                        Subject = dsNotification.Tables[0].Rows[i]["Subject"].ToString().Replace("&apos;", "'"),
                        Body = System.Web.HttpUtility.HtmlDecode(dsNotification.Tables[0].Rows[i]["Body"].ToString()),
                        DocumentID = Convert.ToInt32(dsNotification.Tables[0].Rows[i]["DocumentID"]),
                        UserName = Convert.ToString(dsNotification.Tables[0].Rows[i]["UserName"]),
                     
                        BodyTemplate = (NotificationBodyTemplate)Convert.ToInt32(dsNotification.Tables[0].Rows[i]["BodyTemplate"]),
                        CreationDate = Convert.ToDateTime(dsNotification.Tables[0].Rows[i]["CREATION_DATE"])
                    };
                }
            }
            yield break;
        }

        /// <summary>
        /// Non-generic form required by IEnumerable; it returns the same iterator.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        
        /// <summary>
        /// ImagePath must have the form "form#user". For ActionOrNotifiedTemplate, Body must hold
        /// at least three '^'-separated parts, and the final body needs a {0} placeholder for the
        /// form HTML and no other unescaped braces, or string.Format throws.
        /// </summary>
        public static void Send(Notification oNotification)
        {
            // Disposing the MailMessage also disposes its attachments, releasing the handles on
            // the Crop.png and icon files.
            using (MailMessage oMailMessage = new MailMessage())
            {
                // Throws FormatException if From is not a valid address.
                oMailMessage.From = new MailAddress(oNotification.From);

             
                // MailAddressCollection.Add accepts one address or a comma-separated list.
                oMailMessage.To.Add(oNotification.To);

                oMailMessage.Subject = oNotification.Subject;

                oMailMessage.BodyEncoding = Encoding.UTF8;

                oMailMessage.IsBodyHtml = true;

                oMailMessage.Priority = MailPriority.Normal;

                // Starts with SmtpHost; the non-Exchange branch further down replaces the host
                // with EskaMailMsg.Host.
                SmtpClient oSmtpClient = new SmtpClient(ESKA.Workflow.Configuration.EskaMailMsg.SmtpHost);

                oSmtpClient.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;

                // Kept only in the Exchange case; otherwise it is overwritten with an explicit
                // user and password before sending.
                oSmtpClient.Credentials = CredentialCache.DefaultNetworkCredentials;

                // Assigned and read only inside the listen branch, which keeps the compiler's
                // definite-assignment rule satisfied.
                Attachment oApproveActionAttachment;
                Attachment oRejectActionAttachment;

                // Filled by GetUserAction from the processing page's reply; they choose the
                // template and whether buttons are drawn.
                bool bIsListen = false,
                    bIsAssign = false;

                string sActionTitle = string.Empty;

                // The processing page is the configured dummy page with Process.aspx swapped for
                // Process2.aspx, and the path must contain a {0} slot for the query string.
                GetUserAction(ESKA.Workflow.Configuration.EskaMailMsg.DummyPageVPath.Replace("Process.aspx", "Process2.aspx"), ref bIsListen, ref bIsAssign, ref sActionTitle,
                    oNotification.WorkflowID, oNotification.ActivityName, oNotification.UserName);
                HTMLConvertor.vLogProgress("       jab  user action   \n");
                // Accumulates the HTML that replaces {0} in the body when the final body is
                // formatted.
                string formImage = "";
                HTMLConvertor.vLogProgress("  before  checking the  image  \n");
                HTMLConvertor.vLogProgress("  ####");
                HTMLConvertor.vLogProgress(ESKA.Workflow.Configuration.WebsiteConfig.WorkflowHtmlFormsPhysicalPath + "/" + oNotification.ImagePath.Split('#')[0] + ".png");
                // Checks the raw capture "<forms path>/<form>.png", where "FormA#user1" gives
                // FormA.png. GenerateFormImage deletes that file after producing FormACrop.png,
                // and it is the Crop file that is attached further down.
                if (!File.Exists(ESKA.Workflow.Configuration.WebsiteConfig.WorkflowHtmlFormsPhysicalPath + "/" + oNotification.ImagePath.Split('#')[0] + ".png"))
                {
                    HTMLConvertor.vLogProgress("       the image does not exist  \n");
                    // A missing ISRAK key throws NullReferenceException here; Convert.ToBoolean
                    // accepts only "true" or "false" in any letter case.
                    bool isSELRETOR = Convert.ToBoolean(ConfigurationManager.AppSettings["ISRAK"].ToString());
                    if (isSELRETOR)
                    {
                        // formImage is still empty here, so "" + ("" + x) leaves it equal to the
                        // business-date result, which then comes before the image.
                        formImage += formImage + Utility.calculateBusniessDate(oNotification.DocumentID);

                        // The part after '#' is passed as the user name; an ImagePath without '#'
                        // throws IndexOutOfRangeException.
                        GenerateFormImage(oNotification.ImagePath.Split('#')[0], oNotification.ImagePath.Split('#')[1]);

                    }
                    else
                    {
                        GenerateFormImage(oNotification.ImagePath.Split('#')[0], oNotification.ImagePath.Split('#')[1]);
                    }
                    HTMLConvertor.vLogProgress("       finish  generating the image  :)  \n");
                }
                if (ESKA.Workflow.Configuration.EskaMailMsg.SplitMailBody)
                {
                    // In split layout the body becomes a one-row table: this cell holds the image,
                    // the cell opened when the second td begins holds the actions and attachments,
                    // and the table is closed after the full body is assembled.
                    formImage += "<table style='font-family:arial; font-size:12px; color:#000;'  cellspacing=\"0\" cellpadding=\"0\"><tr><td style='vertical-align:top;'>";
                }


                // Attachment opens the file at once, so a missing Crop.png throws here and the
                // mail is not sent.
                Attachment imagePath = new Attachment(@"" + ESKA.Workflow.Configuration.WebsiteConfig.WorkflowHtmlFormsPhysicalPath + "/" + oNotification.ImagePath.Split('#')[0] + @"Crop.png");
                imagePath.ContentDisposition.Inline = true;
                // Content IDs 1, 2 and 3 (image, approve icon, reject icon) must stay distinct
                // because the HTML refers to them as cid:1, cid:2 and cid:3.
                imagePath.ContentId = "1";

                oMailMessage.Attachments.Add(imagePath);

                formImage += "<img src='cid:" + imagePath.ContentId + "' style='max-width:500px' />";
                if (ESKA.Workflow.Configuration.EskaMailMsg.SplitMailBody)
                {
                    // The sent-at stamp uses day/month/year with a 12-hour clock and the current
                    // culture's AM/PM designator.
                    formImage = formImage + ESKA.Workflow.Configuration.EskaMailMsg.CompanyName +
                                @"<br/><SPAN style=""font-family:arial; font-size:12px; COLOR: #ff8c00; FONT-WEIGHT: bold"">Sent at : " +
                                DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss tt") + "</p>";
                }
                 

                formImage = formImage ?? "";
                if (ESKA.Workflow.Configuration.EskaMailMsg.SplitMailBody)
                {
                    formImage += "</td><td>";
                }


                // Only this template rewrites the body; any other template leaves Body as it
                // arrived.
                if (oNotification.BodyTemplate == NotificationBodyTemplate.ActionOrNotifiedTemplate)
                {
                    // Listen means approve and reject buttons plus the action template, assign
                    // alone means the assign template, and neither means the notify template.
                    if (bIsListen || bIsAssign)
                    {
                      

                        if (bIsListen)
                        {
                            // Parts 0 and 1 of Body fill {0} and {1} of the template, and {2}
                            // receives the literal "{0}" so the slot survives for the form HTML.
                            // With Body "A^B^C" and template "{0} from {1}: {2}" the result is "<p
                            // ...>A from B: {0}</p>C".
                            oNotification.Body = string.Format("<p style='font-family:arial; font-size:12px; ' >" + ESKA.Workflow.Configuration.EskaMailMsg.ActionBodyTemplate + "</p>", oNotification.Body.Split('^')[0], oNotification.Body.Split('^')[1], @"{0}") + oNotification.Body.Split('^')[2];


                            // Icons come from configured file paths and are embedded inline, not
                            // linked.
                            oApproveActionAttachment = new Attachment(ESKA.Workflow.Configuration.EskaMailMsg.ApprovePath);
                            oRejectActionAttachment = new Attachment(ESKA.Workflow.Configuration.EskaMailMsg.RejectPath);

                            oApproveActionAttachment.ContentDisposition.Inline = true;
                            oApproveActionAttachment.ContentId = "2";

                            oMailMessage.Attachments.Add(oApproveActionAttachment);

                            oRejectActionAttachment.ContentDisposition.Inline = true;
                            oRejectActionAttachment.ContentId = "3";

                            oMailMessage.Attachments.Add(oRejectActionAttachment);
                          
                            formImage += "<br/>";
                            formImage += "<table style='font-family:arial; font-size:12px; color:#000;'  cellspacing=\"0\" cellpadding=\"0\">";
                            // The title is expected as "approve label#reject label"; sActions[1]
                            // is read below, so a title without '#' throws.
                            if (!string.IsNullOrEmpty(sActionTitle))
                            {
                                string[] sActions = sActionTitle.Split('#');
                                formImage += "<tr><td>";
                                if (!ESKA.Workflow.Configuration.EskaMailMsg.SplitMailBody)
                                {
                                    formImage += "<td style=''>";
                                    // The link fills DummyPageVPathExternal's {0} with the query.
                                    // AT and CD are inserted as plain text, while WFID, ACTIVITY,
                                    // DOCID and AUTUSER are each encrypted with CRYPTO.Encrypt and
                                    // then URL-encoded.
                                    formImage = formImage + "<a href='" + string.Format(ESKA.Workflow.Configuration.EskaMailMsg.DummyPageVPathExternal, "action=approve&AT=" + sActions[0] + "&CD=" + oNotification.CreationDate + "&WFID=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.WorkflowID)) + "&ACTIVITY=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.ActivityName)) + "&DOCID=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.DocumentID.ToString())) + "&AUTUSER=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.UserName))) + "'><img src='cid:" + oApproveActionAttachment.ContentId + "' width='30px' height='30px' /></a>";
                                }
                                else
                                {
                                    // Split layout draws coloured button cells that show the icon
                                    // and label text; the non-split branch shows a 30px icon only
                                    // and adds a separate label row below.
                                    formImage += "<table style=\"font-family: arial; font-size: 9pt;\" border=\"0\" cellspacing=\"3\" cellpadding=\"0\"> <tbody> <tr> ";

                                    formImage += " <td style='padding: 7px 8px 5px; border: 1px solid rgb(77, 175, 76); border-image: none; font-weight: bold; text-decoration: none; background-color: rgb(90, 185, 91);'>";
                                    formImage = formImage + " <a style='color: rgb(255, 255, 255); text-decoration: none;'  href='" + string.Format(ESKA.Workflow.Configuration.EskaMailMsg.DummyPageVPathExternal, "action=approve&AT=" + sActions[0] + "&CD=" + oNotification.CreationDate + "&WFID=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.WorkflowID)) + "&ACTIVITY=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.ActivityName)) + "&DOCID=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.DocumentID.ToString())) + "&AUTUSER=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.UserName))) + "'><img style='margin-right: 4px;' src='cid:" + oApproveActionAttachment.ContentId + "' border='0'>" + sActions[0] + " </a>";
                                    formImage += " </td>";
                                }
                                // Empty 10-pixel cell that spaces the two buttons.
                                formImage += "<td width='10'>";
                                formImage += "</td>";
                                if (!ESKA.Workflow.Configuration.EskaMailMsg.SplitMailBody)
                                {
                                    formImage += "<td style=''>";

                                    formImage = formImage + "<a href='" + string.Format(ESKA.Workflow.Configuration.EskaMailMsg.DummyPageVPathExternal, "action=Reject&AT=" + sActions[1] + "&CD=" + oNotification.CreationDate + "&WFID=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.WorkflowID)) + "&ACTIVITY=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.ActivityName)) + "&DOCID=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.DocumentID.ToString())) + "&AUTUSER=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.UserName))) + "'><img src='cid:" + oRejectActionAttachment.ContentId + "' width='30px' height='30px' /></a>";
                                }
                                else
                                {
                                    formImage = formImage + "<td style='padding: 7px 8px 5px; border: 1px solid rgb(217, 84, 79);  border-image: none; font-weight: bold; text-decoration: none; background-color: rgb(217, 84, 79);'> <a style='font-family:arial; font-size:12px; color: rgb(255, 255, 255); text-decoration: none;' href='" + string.Format(ESKA.Workflow.Configuration.EskaMailMsg.DummyPageVPathExternal, "action=Reject&AT=" + sActions[1] + "&CD=" + oNotification.CreationDate + "&WFID=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.WorkflowID)) + "&ACTIVITY=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.ActivityName)) + "&DOCID=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.DocumentID.ToString())) + "&AUTUSER=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.UserName))) + "'><img style='margin-right: 4px;' src='cid:" + oRejectActionAttachment.ContentId + "' border='0'>" + sActions[1] + "</a>";
                                    formImage += "</td>";
                                }



                                // Closes the nested button table and the outer row opened before
                                // the approve button.
                                if (ESKA.Workflow.Configuration.EskaMailMsg.SplitMailBody)
                                {
                                    formImage += "</tr> </tbody> </table> </td></tr>";
                                }

                                // Second row placing the approve and reject label text under the
                                // icons.
                                if (!ESKA.Workflow.Configuration.EskaMailMsg.SplitMailBody)
                                {
                                    //actions lable
                                    formImage += "</td>";
                                    formImage += "</tr>";
                                    formImage += "<tr>";
                                    formImage += "<td>";
                                    formImage = formImage + "<span id=\"lblApprove\" style=\"font-size:12px\">" + sActions[0] + "</span>";
                                    formImage += "</td>";

                                    formImage += "<td width='10'>";
                                    formImage += "</td>";
                                    formImage += "<td>";
                                    formImage = formImage + "<span id=\"lblReject\" style=\"font-size:12px\">" + sActions[1] + "</span><br/>";
                                    formImage += "</td>";
                                    formImage += "</tr>";
                                }
                            }
                            else
                            {
                                // No titles came back from the page, so fixed Approve and Reject
                                // labels are used, and AT carries those words.
                                formImage += "<tr>";
                                if (!ESKA.Workflow.Configuration.EskaMailMsg.SplitMailBody)
                                {
                                    formImage += "<td style=''>";

                                    formImage = formImage + "<a href='" + string.Format(ESKA.Workflow.Configuration.EskaMailMsg.DummyPageVPathExternal, "action=approve&AT=Approve&CD=" + oNotification.CreationDate + "&WFID="
                                                + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.WorkflowID))
                                                + "&ACTIVITY=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.ActivityName))
                                                + "&DOCID=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.DocumentID.ToString())) + "&AUTUSER=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.UserName)))
                                    + "'><img src='cid:" + oApproveActionAttachment.ContentId + "' width='30px' height='30px' /></a>";
                                }
                                else
                                {
                                    formImage += "<table style=\"font-family: arial; font-size: 9pt;\" border=\"0\" cellspacing=\"3\" cellpadding=\"0\"> <tbody><tr>";
                                    formImage += " <td style='padding-top: 7px;padding-left:8px;padding-right:8px;padding-bottom: 5px; border: 1px solid rgb(77, 175, 76); border-image: none; font-weight: bold; text-decoration: none; background-color: rgb(90, 185, 91);'>";
                                    formImage = formImage + " <a style='font-family:arial; font-size:12px; color: rgb(255, 255, 255); text-decoration: none;'  href='" + string.Format(ESKA.Workflow.Configuration.EskaMailMsg.DummyPageVPathExternal, "action=approve&AT=Approve&CD=" + oNotification.CreationDate + "&WFID="
                                                + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.WorkflowID))
                                                + "&ACTIVITY=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.ActivityName))
                                                + "&DOCID=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.DocumentID.ToString())) + "&AUTUSER=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.UserName))) + "'><img style='margin-right: 4px;' src='cid:" + oApproveActionAttachment.ContentId + "' border='0'>Approve</a>";
                                    formImage += " </td>";
                                }
                                formImage += "</td>";

                                formImage += "<td width='10'>";
                                formImage += "</td>";
                                formImage += "<td style=''>";
                                if (!ESKA.Workflow.Configuration.EskaMailMsg.SplitMailBody)
                                {
                                    formImage = formImage + "<a href='" + string.Format(ESKA.Workflow.Configuration.EskaMailMsg.DummyPageVPathExternal, "action=Reject&AT=Reject&CD=" + oNotification.CreationDate + "&WFID=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.WorkflowID)) + "&ACTIVITY="
                                                + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.ActivityName))
                                                + "&DOCID=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.DocumentID.ToString())) + "&AUTUSER=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.UserName)))
                                    + "'><img src='cid:" + oRejectActionAttachment.ContentId + "' width='30px' height='30px' /></a>";
                                }
                                else
                                {
                                    formImage = formImage + "<td style='padding-top: 7px;padding-left:8px;padding-right:8px;padding-bottom: 5px; border: 1px solid rgb(217, 84, 79);  border-image: none; font-weight: bold; text-decoration: none; background-color: rgb(217, 84, 79);'> <a style=' font-family:arial; font-size:12px; color: rgb(255, 255, 255); text-decoration: none;' href='" + string.Format(ESKA.Workflow.Configuration.EskaMailMsg.DummyPageVPathExternal, "action=Reject&AT=Reject&CD=" + oNotification.CreationDate + "&WFID=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.WorkflowID)) + "&ACTIVITY="
                                                + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.ActivityName))
                                                + "&DOCID=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.DocumentID.ToString())) + "&AUTUSER=" + HttpUtility.UrlEncode(Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.UserName))) + "'><img style='margin-right: 4px;' src='cid:" + oRejectActionAttachment.ContentId + "' border='0'>Reject</a>";
                                }

                                if (ESKA.Workflow.Configuration.EskaMailMsg.SplitMailBody)
                                {
                                    formImage += " </td> </tr> </tbody> </table>";
                                }


                                if (!ESKA.Workflow.Configuration.EskaMailMsg.SplitMailBody)
                                {
                                    formImage += "</td>";
                                    formImage += "</tr>";
                                    formImage += "<tr>";
                                    formImage += "<td >";
                                    formImage += "<span id=\"lblApprove\" style=\"font-size:12px\">Approve</span>";
                                    formImage += "</td>";

                                    formImage += "<td width='10'>";
                                    formImage += "</td>";

                                    formImage += "<td >";
                                    formImage += "<span id=\"lblReject\" style=\"font-size:12px\">Reject</span><br/>";
                                    formImage += "</td>";
                                    formImage += "</tr>";
                                }

                            }
                            // Closes the action table opened when the buttons were started.
                            formImage += "</table>";
                        }
                        else
                        {
                            // Same '^' rule as the action template, but no buttons or icons are
                            // attached.
                            oNotification.Body = string.Format("<p style='font-family:arial; font-size:12px; ' >" + ESKA.Workflow.Configuration.EskaMailMsg.AssignBodyTemplate + "</p>", oNotification.Body.Split('^')[0], oNotification.Body.Split('^')[1], @"{0}") + oNotification.Body.Split('^')[2];

                        }
                    }
                    else
                    {
                        // Used when the user can neither act nor is assigned; again Body needs
                        // three '^' parts.
                        oNotification.Body = string.Format("<p style='font-family:arial; font-size:12px; ' >" + ESKA.Workflow.Configuration.EskaMailMsg.NotifyBodyTemplate + "</p>", oNotification.Body.Split('^')[0], oNotification.Body.Split('^')[1], @"{0}") + oNotification.Body.Split('^')[2];

                    }
                }
                else
                {

                    // Body must then carry its own {0}; without one, string.Format returns it
                    // unchanged and the form HTML is dropped.
                    oNotification.Body = oNotification.Body;

                }

                // The attachment list follows the image and actions; the user name is encrypted
                // and URL-encoded once and reused in every link.
                formImage += sDrawAttachments(oNotification.WorkflowID, HttpUtility.UrlEncode
                (Eska.Enterprise.Core.Utilities.CRYPTO.Encrypt(oNotification.UserName)));  

                // After {0} is filled, &apos; becomes an apostrophe and <br> becomes <br/>, in the
                // form HTML as well as in the text.
                oMailMessage.Body = string.Format(oNotification.Body, formImage).Replace("&apos;", "'").Replace("<br>", "<br/>");
                if (ESKA.Workflow.Configuration.EskaMailMsg.SplitMailBody)
                {
                    // Closes the split-layout table after the whole body, so any body text after
                    // {0} ends up inside the second cell.
                    oMailMessage.Body += "</td></tr></table>";
                }

                // Without Exchange the client logs in as the From address with the configured
                // password, and the SSL setting and host replace the earlier values.
                if (!ESKA.Workflow.Configuration.EskaMailMsg.IsExchange)
                {
                    oSmtpClient.Credentials = new NetworkCredential(oNotification.From, ESKA.Workflow.Configuration.EskaMailMsg.EmailPassword);

                    oSmtpClient.EnableSsl = ESKA.Workflow.Configuration.EskaMailMsg.EnableSsl;

                    oSmtpClient.Host = ESKA.Workflow.Configuration.EskaMailMsg.Host;
                }

                // The port applies in both modes.
                oSmtpClient.Port = ESKA.Workflow.Configuration.EskaMailMsg.SmtpPort;

                // Synchronous send; SMTP exceptions are not caught here and leave Send to its
                // caller.
                oSmtpClient.Send(oMailMessage);
            }
        }

        private void CreateFile()
        {
            // Named data set that Load fills before the table check below.
            dsNotification = new DataSet("Notifications");
            dsNotification.Load();

            // A load that brings no tables gets the empty schema, so Enqueue always has Tables[0].
            if (dsNotification.Tables.Count == 0)
            {
                AddInitialTable();
            }
        }

        /// <summary>
        /// Defines the 13 columns read by Enqueue and GetEnumerator. DocumentID, BodyTemplate and
        /// IS_SEND are Int32, CREATION_DATE is DateTime and all others are String, and renaming one
        /// means changing every indexer that uses it.
        /// </summary>
        private void AddInitialTable()
        {
            DataTable tabNotification = new DataTable("Notification");
            tabNotification.Columns.Add("ID", System.Type.GetType("System.String"));
            tabNotification.Columns.Add("From", System.Type.GetType("System.String"));
            tabNotification.Columns.Add("To", System.Type.GetType("System.String"));
            tabNotification.Columns.Add("Body", System.Type.GetType("System.String"));
            tabNotification.Columns.Add("Subject", System.Type.GetType("System.String"));
            tabNotification.Columns.Add("ImagePath", System.Type.GetType("System.String"));
            tabNotification.Columns.Add("WorkflowID", System.Type.GetType("System.String"));
            tabNotification.Columns.Add("ActivityName", System.Type.GetType("System.String"));
            tabNotification.Columns.Add("DocumentID", System.Type.GetType("System.Int32"));
            tabNotification.Columns.Add("UserName", System.Type.GetType("System.String"));
            tabNotification.Columns.Add("BodyTemplate", System.Type.GetType("System.Int32"));
            tabNotification.Columns.Add("IS_SEND", System.Type.GetType("System.Int32"));
            tabNotification.Columns.Add("CREATION_DATE", System.Type.GetType("System.DateTime"));
            dsNotification.Tables.Add(tabNotification);
        }

        /// <summary>
        /// Asks the processing page for the user's rights on an activity and returns them through
        /// the ref arguments.
        /// </summary>
        private static void GetUserAction(string PageURL, ref bool bIsListen, ref bool bIsAssign, ref string sActionTitle, string WorkflowID, string ActivityName, string UserName)
        {
            // Both flags start false, so a reply in the wrong shape leaves them false;
            // sActionTitle is not reset and keeps the caller's value.
            bIsListen = bIsAssign = false;
            // The parameters are put into the query as they are, without URL encoding.
            HTMLConvertor.vLogProgress(string.Format(PageURL, "action=GetuUserAction&WorkflowID=" + WorkflowID + "&ActivityName=" + ActivityName + "&UserName=" + UserName));

            //Create web request

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(string.Format(PageURL, "action=GetuUserAction&WorkflowID=" + WorkflowID + "&ActivityName=" + ActivityName + "&UserName=" + UserName));

            // POST with an empty body; all input travels in the query string.
            webRequest.Method = "POST";

            webRequest.ContentType = "text/xml; encoding='utf-8';";

            byte[] inByte = new byte[0];

            webRequest.ContentLength = inByte.Length;

            // Authenticates as the identity of the running process.
            webRequest.Credentials = CredentialCache.DefaultCredentials;
            //Write content to request
            Stream dataStream = webRequest.GetRequestStream();
            // Writes zero bytes, matching ContentLength 0, so the request can complete.
            dataStream.Write(inByte, 0, inByte.Length);
            dataStream.Close();

            //Read a response 
            HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
            //Check if rsponse is not null

            if (webResponse != null)
            {
                StreamReader stOut = new StreamReader(webResponse.GetResponseStream());
                string s = stOut.ReadToEnd();
                webResponse.Close();
                // The reply must split into exactly three comma parts, so
                // "True,False,Approve#Reject" gives listen true, assign false and the title
                // "Approve#Reject". A title that itself contains a comma makes four parts and is
                // ignored.
                if (!string.IsNullOrEmpty(s) && s.Split(',').Length == 3)
                {
                    // Convert.ToBoolean throws FormatException on text other than true or false,
                    // and nothing in this method catches it.
                    bIsListen = Convert.ToBoolean(s.Split(',')[0]);
                    bIsAssign = Convert.ToBoolean(s.Split(',')[1]);
                    sActionTitle = Convert.ToString(s.Split(',')[2]);
                }
            }

        }

        /// <summary>
        /// Fetches the form HTML, removes scripts, patches the title header and writes a temporary
        /// HTML file. An external capture process then renders it to &lt;form&gt;.png, which is
        /// copied to &lt;form&gt;Crop.png before the temporary files are deleted.
        /// </summary>
        private static void GenerateFormImage(string formName, string UserName)
        { 
            HTMLConvertor.vLogProgress("  INSIDE  GENERATE IMAGE FUNCTION");
            string formContent = GetFormContent(ESKA.Workflow.Configuration.EskaMailMsg.DummyPageVPath.Replace("Process.aspx", "Process2.aspx"), formName, UserName);
            // GetFormContent returns an empty string on failure, so Length is always safe to read.
            HTMLConvertor.vLogProgress(" legth of the  conntent " + formContent.Length.ToString());
            // With no content nothing is written and no Crop.png is made, so Send's attachment
            // step then depends on an earlier Crop.png.
            if (!string.IsNullOrEmpty(formContent))
            {
                HTMLConvertor.vLogProgress("formContent = there is  a content in the file  ");
                // (?s) lets . cross line breaks, and the lazy .*? ends each match at the first
                // "/>" or closing script tag. The pattern is case-sensitive, which is why the
                // upper-case pass follows.
                Regex regx = new Regex(@"(?s)<\s?script.*?(/\s?>|<\s?/\s?script\s?>)", RegexOptions.IgnorePatternWhitespace);
                formContent = regx.Replace(formContent, string.Empty);
                 
                regx = new Regex(@"(?s)<\s?SCRIPT.*?(/\s?>|<\s?/\s?SCRIPT\s?>)", RegexOptions.IgnorePatternWhitespace);
                formContent = regx.Replace(formContent, string.Empty);

                // Runs after the stripping on purpose: the script inserted here copies
                // document.title into the header and would be removed if added earlier.
                if (formContent.IndexOf("<h3 id=\"bug_title\" style=\"text-align:center;color:blue\"> </h3>") != -1)
                {
                    formContent = formContent.Replace("<h3 id=\"bug_title\" style=\"text-align:center;color:blue\"> </h3>", "<h3 id=\"bug_title\" style=\"text-align:center;color:blue\"><script type=\"text/javascript\">document.getElementById(\"bug_title\").innerHTML= document.title</script></h3>");
                }
                else
                {
                    // The header variant without a space gets a centred table layout around a span
                    // that the inserted script fills.
                    if (formContent.IndexOf("<h3 id=\"bug_title\" style=\"text-align:center;color:blue\"></h3>") != -1)
                    {
                        formContent = formContent.Replace("<h3 id=\"bug_title\" style=\"text-align:center;color:blue\"></h3>", "<center style='background-color:#eaedf2;'><table cellpadding='0' celspacing='0' border='0'><tr><td valign='middle' align='right'><h3 class=\"bug_title\" style=\"text-align:center;color:blue;vertical-align:middle\"><span id=\"bug_title\" class=\"lbl-title\"><script type=\"text/javascript\">document.getElementById(\"bug_title\").innerHTML= document.title</script></span></td>" +
                            "<td valign='middle' align='left'>&nbsp;&nbsp;</td></tr></table></h3></center>");
                    }
                    else
                    {

                        // Neither header is present: the content stays the same apart from a
                        // trailing space.
                        formContent = formContent + " ";
                    }
                }

                // The temporary page lives in the HTMLFILES subfolder as "<form>_Email.html" and
                // is deleted at the end.
                string sFileUrl = ESKA.Workflow.Configuration.WebsiteConfig.WorkflowHtmlFormsPhysicalPath + "/HTMLFILES/" + formName + "_Email.html";
                HTMLConvertor.vLogProgress("Time Before Write File All Text : " + DateTime.Now.ToString());
                // These three exact-text replacements hide the navigation, widen the print area
                // and float the layout for the capture; if the markup differs they do nothing.
                formContent = formContent.Replace("id=\"divNavigation\"", "id=\"divNavigation\" style=\" display:none\"");
                formContent = formContent.Replace("<div id=\"dvPrintArea\" style=\"margin-top:30px;\"> ", "<div id=\"dvPrintArea\" style='width:auto !important;' > ");
                formContent = formContent.Replace("<div id=\"pnlPageLayout\">", "<div id=\"pnlPageLayout\" style='float:left;'>");

                File.WriteAllText(sFileUrl, formContent, Encoding.UTF8);
                HTMLConvertor.vLogProgress("Time After Write File All Text : " + DateTime.Now.ToString());
                string sImageUrl = ESKA.Workflow.Configuration.WebsiteConfig.WorkflowHtmlFormsPhysicalPath + "/" + formName + ".png";
                using (var tempProc = new Process())
                {
                    tempProc.StartInfo.UseShellExecute = false;

                    // The capture executable is looked up in the folder of the configured workflow
                    // compiler path.
                    tempProc.StartInfo.FileName = Path.GetDirectoryName(ESKA.Workflow.Configuration.DesignerConfig.WFCompilerPath) + "/IECapt.exe";

                    HTMLConvertor.vLogProgress(Path.GetDirectoryName(ESKA.Workflow.Configuration.DesignerConfig.WFCompilerPath) + "/IECapt.exe");
                    HTMLConvertor.vLogProgress("  URL= " + ESKA.Workflow.Configuration.WebsiteConfig.WorkflowHtmlFormsVirtualPath + "/" + formName + "_Email.html");
                    HTMLConvertor.vLogProgress(" imagePath  =  " + sImageUrl);
                    // The virtual path's configured host prefix is rewritten to a local one, so
                    // the process loads the page locally; --out is the raw .png that Send checks
                    // for.
                    tempProc.StartInfo.Arguments = "--url=" + ESKA.Workflow.Configuration.WebsiteConfig.WorkflowHtmlFormsVirtualPath.Replace("https://intranet.portal.example/", "http://localhost/") + @"/HTMLFILES/" + formName + "_Email.html --out=" + sImageUrl;

                    HTMLConvertor.vLogProgress("arguments    : = " + tempProc.StartInfo.Arguments);

                    // Blocks the calling thread for a fixed two seconds before the process starts.
                    Thread.Sleep(2000);

                    tempProc.Start();
                    HTMLConvertor.vLogProgress("   START ");

                    // Waits with no timeout, so a capture that never exits blocks Send.
                    tempProc.WaitForExit();
                    HTMLConvertor.vLogProgress("  End Generating Image ");
                }

                if (File.Exists(sImageUrl))
                {
                    System.Drawing.Bitmap src =
                        System.Drawing.Image.FromFile(sImageUrl) as System.Drawing.Bitmap;
                    // Image.FromFile keeps its file locked until disposed, so the pixels are
                    // copied into a separate bitmap that the source can be released from.
                    System.Drawing.Bitmap img = new System.Drawing.Bitmap(src);
                    // ImageTrim hands back the same bitmap.
                    img = ImageTrim(img);
                    // This is the file Send attaches with content ID 1.
                    img.Save(ESKA.Workflow.Configuration.WebsiteConfig.WorkflowHtmlFormsPhysicalPath + "/" + formName + "Crop.png",
                        System.Drawing.Imaging.ImageFormat.Png);
                    // Releasing the source removes the lock so the raw .png can be deleted below.
                    src.Dispose();
                    img.Dispose();
                }
                // File.Delete does not throw when the file is missing, so these run even if the
                // capture produced nothing.
                File.Delete(ESKA.Workflow.Configuration.WebsiteConfig.WorkflowHtmlFormsPhysicalPath + "/" + formName + ".png");
                File.Delete(sFileUrl);
            }
        }

        /// <summary>
        /// Returns its argument unchanged; nothing is cropped.
        /// </summary>
        private static System.Drawing.Bitmap ImageTrim(System.Drawing.Bitmap img)
        {
            return img;
        }
        /// <summary>
        /// Posts to the processing page for a form's HTML; any exception is logged and turned into
        /// an empty string.
        /// </summary>
        private static string GetFormContent(string PageURL, string formName, string UserName)
        { 
            HTMLConvertor.vLogProgress("  ### Inside  GetFormContent ### ");
            try
            {
                // The user name is sent prefixed with the fixed text "Domain\".
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(string.Format(PageURL, "action=RetriveformContent&formName=" + formName + "&UserName=Domain\\" + UserName));

                HTMLConvertor.vLogProgress("URL =   " + string.Format(PageURL, "action=RetriveformContent&formName=" + formName + "&UserName=Domain\\" + UserName));
                webRequest.Method = "POST";

                webRequest.ContentType = "text/xml; encoding='utf-8';";

                byte[] inByte = new byte[0];

                webRequest.ContentLength = inByte.Length;

                webRequest.Credentials = CredentialCache.DefaultCredentials;
          
                Stream dataStream = webRequest.GetRequestStream();


                HTMLConvertor.vLogProgress(" RequestStream " + dataStream);
                dataStream.Write(inByte, 0, inByte.Length);
                dataStream.Close();

                HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
              
                if (webResponse != null)
                {
                    StreamReader stOut = new StreamReader(webResponse.GetResponseStream());
                    string s = stOut.ReadToEnd();
                    webResponse.Close();

                    // The whole reply body is returned as read by a default StreamReader.
                    return s;
                }
            }
            catch (Exception e)
            {
                HTMLConvertor.vLogProgress("Exception = " + e.Message);
            }
            // Reached only after an exception, because every successful path returns inside the
            // try.
            return string.Empty;
        }

        /// <summary>
        /// Builds the attachment section for a workflow, and on any exception returns just a "No
        /// attachments found" note.
        /// </summary>
        private static string sDrawAttachments(string sWorkflowID, string sAuthorizedUser)
        {
            try
            {
                Eska.WorkFlow.BLL.UserSide.WorkflowUserTransactions oWorkflowUserTransactions = new Eska.WorkFlow.BLL.UserSide.WorkflowUserTransactions();

                // Each row's attachments column holds '|'-separated paths, with user_name and
                // creation_date describing the upload.
                DataTable dtAttachments = oWorkflowUserTransactions.GetWorkflowDocuments(sWorkflowID);

                string[] Attachments = null;

                string attachment = string.Empty;

                StringBuilder sb = new StringBuilder();
                // Both header styles use PanelEmailNotificationcolor; split layout makes it a
                // full-width header cell.
                if (!ESKA.Workflow.Configuration.EskaMailMsg.SplitMailBody)
                {
                    sb.Append("</br></br><table style='font-family:arial; font-size:12px; '><tr style='background: " + ESKA.Workflow.Configuration.EskaMailMsg.PanelEmailNotificationcolor + "'><td><span style='color: white; font-weight: bold'>Attachments</span></td></tr></table>");
                }
                else
                {
                    sb.Append(@"<table style='font-family:arial; font-size:12px; width:100%;'><th style=""background: " + ESKA.Workflow.Configuration.EskaMailMsg.PanelEmailNotificationcolor + @"; padding: 4px 4px 4px 7px; text-align: left; color: rgb(255, 255, 255); font-weight: bold;"" colspan='3'>Attachments</th></table>");
                }

                // Stays true until at least one file link is written, and while true the "No
                // attachments found" note is added.
                bool HasAttachments = true;

                for (int i = 0; i < dtAttachments.Rows.Count; i++)
                {
                    attachment = dtAttachments.Rows[i]["attachments"].ToString();

                    // Rows with an empty attachments value add nothing, not even a paragraph.
                    if (!string.IsNullOrEmpty(attachment))
                    {
                        sb.Append("<p style='font-family:arial; font-size:12px;'>");

                        Attachments = attachment.Split('|');

                        for (int x = 0; x < Attachments.Length; x++)
                        {
                            HasAttachments = false;

                            string AttachmentName = Path.GetFileName(Attachments[x]);

                            // Puts ':' before the last seven characters, so "Report[123].docx"
                            // becomes "Report[12:3].docx" and sGetAttachemntName turns that into
                            // "Report.docx". A name shorter than seven characters throws, and the
                            // catch replaces the whole list.
                            AttachmentName = AttachmentName.Substring(0, AttachmentName.Length - 7) + ":" + AttachmentName.Substring(AttachmentName.Length - 7, 7);
                            // The view link passes the encrypted user and the URL-encoded stored
                            // path, and its text is the cleaned display name.
                            sb.Append(@"<a href='" + string.Format(ESKA.Workflow.Configuration.EskaMailMsg.DummyPageVPathExternal, @"action=viewattachment&AUTUSER="
                                + sAuthorizedUser + "&imageSrc=" + HttpUtility.UrlEncode(Attachments[x]) + "'>"
                                + sGetAttachemntName(AttachmentName) + "</a>&nbsp;&nbsp;"));
                        }

                        sb.Append("&nbsp;&nbsp;");

                        // Uploader and date are appended using DataRow's default ToString
                        // formatting.
                        sb.Append("By " + dtAttachments.Rows[i]["user_name"].ToString() + " on " + dtAttachments.Rows[i]["creation_date"].ToString());

                        sb.Append("</p>");

                    }
                }

                if (HasAttachments)
                {
                    if (!ESKA.Workflow.Configuration.EskaMailMsg.SplitMailBody)
                    {
                        sb.Append("<p>No attachments found.</p>");
                    }
                    else
                    {
                        sb.Append("<p style=\"background:#f1f1f1;font-family:arial; font-size:9pt;padding:4px 4px 4px 7px;font-family:arial;font-size:9pt\">No attachments found.</p>");
                    }
                }

                sb.Append("");

                // When a panel colour is set, every occurrence of the literal colour #4481ad in
                // the built HTML is replaced with it.
                if (!string.IsNullOrEmpty(ESKA.Workflow.Configuration.EskaMailMsg.PanelEmailNotificationcolor))
                {
                    return sb.ToString().Replace(@"#4481ad", ESKA.Workflow.Configuration.EskaMailMsg.PanelEmailNotificationcolor);
                }
                else
                {
                    return sb.ToString();
                }

            }
            catch (Exception)
            {
                // Covers data-access failures and short file names alike, and returns only the
                // split-style note with no header.
                StringBuilder sb = new StringBuilder();

                sb.Append("<p style=\"background:#f1f1f1;font-family:arial; font-size:9pt;padding:4px 4px 4px 7px;font-family:arial;font-size:9pt\">No attachments found.</p>");

                return sb.ToString();
            }
        }

        /// <summary>
        /// Builds a display name from the text before the first '[' plus the part after the last
        /// '.', so "Report[12:3].docx" gives "Report.docx"; an empty name gives "Not Found".
        /// </summary>
        private static string sGetAttachemntName(string attachmentName)
        {
            string result;
            if (!string.IsNullOrEmpty(attachmentName))
            {
                result = attachmentName.Split('[')[0] + "." + attachmentName.Split('.')[attachmentName.Split('.').Length - 1];
            }
            else
                result = "Not Found";

            return result;
        }
    }
}
