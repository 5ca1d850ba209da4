/*
 * Runs as a Windows service that turns workflow HTML email forms into PNG images and sends queued
 * notifications. When EskaMailMsg.EnableSendMsg is set at start, a FileSystemWatcher reacts to
 * each new "_email.html" form by running IECapt.exe to capture the page as an image, and a
 * 5-second timer drains the NotificationQueue. Each timer pass sends every queued notification,
 * dequeues the ones that went out, deletes their "Crop.png" images and then calls AcceptChanges.
 * vLogProgress writes a plain-text progress log next to the watched forms.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Timers;
using System.Collections.Generic;
using System.Data.OracleClient;
using System.Drawing;
using System.Windows.Forms;
using ESKA.Workflow.Configuration;

namespace WFLHTMLCONVERTOR
{
    public class HTMLConvertor : ServiceBase
    {
        private System.Timers.Timer timer1;
        private FileSystemWatcher watcher;
        private System.ComponentModel.IContainer components = null;

        #region oObjectLock
        /// <summary>
        /// Process-wide lock; the timer holds it for a whole send-and-cleanup pass.
        /// </summary>
        public static object oObjectLock = new object();
        #endregion

        #region Constructor : HTMLConvertor
        public HTMLConvertor()
        {
            InitializeComponent();            
        }
        #endregion
        #region start : OnStart
        protected override void OnStart(string[] args)
        {
            
            // When sending is disabled the timer and watcher stay off, so the service runs but
            // does nothing.
            if (EskaMailMsg.EnableSendMsg)
            {
                timer1.Enabled = true;
                watcher = new FileSystemWatcher();
                // Paths are built by plain concatenation, so WorkflowFormsLocation must end with a
                // directory separator.
                watcher.Path = WatcherConfig.WorkflowFormsLocation;
                
                watcher.Filter = "*.html";
                watcher.Created += new FileSystemEventHandler(OnChanged);
                watcher.EnableRaisingEvents = true;
                File.CreateText(WatcherConfig.WorkflowFormsLocation + "missa.txt");
            }

        }
        #endregion
        #region stop : OnStop
        protected override void OnStop()
        {
            timer1.Enabled = false;
            vLogProgress(" stopped");
        }
        #endregion
        #region TIMER1 : timer //elapsed
        /// <summary>
        /// Disables itself on entry and re-enables only after the pass, so passes never overlap
        /// even when sending takes longer than the 5-second interval.
        /// </summary>
        private void timer1_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            timer1.Enabled = false;
            lock (oObjectLock)
            {
                try
                {
                    NotificationQueue lstNotification = new NotificationQueue();
                    List<string> oList = new List<string>();
                    StringBuilder sb = new StringBuilder();
                    foreach (Notification item in lstNotification)
                    {
                        try
                        {
                            vLogProgress(" get notificatons ");
                            NotificationQueue.Send(item);
                            // ImagePath may hold several '#'-separated parts; only the first names
                            // the crop image, e.g. "abc#x" gives "<forms path>/abcCrop.png".
                            oList.Add(WebsiteConfig.WorkflowHtmlFormsPhysicalPath + "/" + item.ImagePath.Split('#')[0] + "Crop.png"); sb.Append(item.ID);
                            // Reached only after Send returns without throwing, so a failed item
                            // is not dequeued and its image is not deleted.
                            lstNotification.Dequeue(item.ID);
                        }
                        catch (Exception ex)
                        {
                            ErrorLogHandler eh = new ErrorLogHandler();
                            eh.nInsertToLog(WebsiteConfig.ErrorLogPath + "ErrorLog.xml", "Send Notification(" + item.ID + ")", ex.Message, ex.StackTrace, "");
                            // An SMTP throttling reply is logged but not recorded through
                            // WriteError(item.ID, 2); every other failure is.
                            if (!ex.Message.Contains("4.7.0 Too many messages."))
                            {
                                DataSetExtensionMethod.WriteError(item.ID, 2);
                            }

                           
                        }
                    }

                    try
                    {
                        foreach (string item in oList)
                        {
                            sb.Append(item);
                            File.Delete(item);
                            sb.Append("After Delete");

                        }
                        // Skipped if any delete throws, since the catch below then handles the
                        // exception.
                        lstNotification.AcceptChanges();
                    }
                    catch (Exception ex)
                    {
                        ErrorLogHandler eh = new ErrorLogHandler();
                        eh.nInsertToLog(WebsiteConfig.ErrorLogPath + "ErrorLog.xml", "Send Notification", ex.Message, ex.StackTrace, "");
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogHandler eh = new ErrorLogHandler();
                    eh.nInsertToLog(WebsiteConfig.ErrorLogPath + "ErrorLog.xml", "Send Notification", ex.Message, ex.StackTrace, "");
                }
            }
            timer1.Enabled = true;
        }
        #endregion

        #region Create Image
        /// <summary>
        /// Blocks until IECapt exits, so the watcher event does not return until the image is
        /// written or the capture fails; start failures are logged rather than thrown.
        /// </summary>
        private void CreateImage(string url, string imagePath)
        {
            try
            {
                using (Process process = new Process())
                {
                vLogProgress(" open ie capture");
                process.StartInfo.UseShellExecute = false;
                    // IECapt.exe is expected in the same folder as the configured workflow
                    // compiler.
                    process.StartInfo.FileName = Path.GetDirectoryName(DesignerConfig.WFCompilerPath) + "/IECapt.exe";
                    process.StartInfo.Arguments = "--url=\"" + url + "\" --out=\"" + imagePath + "\"";
                    process.Start();
                    process.WaitForExit();//to give the process the time to create the image
                vLogProgress(" finish ie capture");

                }


            }
            catch
            {
                vLogProgress("Create Image -> error Start IECapt");
            }
        }
        #endregion
        #region change event : Convert Html file to image and put image in workflow forms location and create HTMLCONVERTOR
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            // The match is case-insensitive, and only files named like "X_email.html" are
            // converted.
            if (e.Name.ToLower().EndsWith("_email.html"))
            {
                vLogProgress(" file found");
                string url = "http://localhost/Workflow/web/UserForms/HTMLFILES/" + e.Name;
                // Strips "_email" and lowercases, e.g. "Form12_Email.html" becomes "form12.png" in
                // the HTML forms folder.
                string imagePath =WebsiteConfig.WorkflowHtmlFormsPhysicalPath + "/" + Path.GetFileNameWithoutExtension(e.Name).ToLower().Replace("_email", "") + ".png";
                vLogProgress(url  + "   " + imagePath + "\n" );
                CreateImage(url, imagePath);
            }
        }
        #endregion

        #region _Log_Progress
        /// <summary>
        /// Appends the message plus a "-----" separator to ServiceLog.txt, creating the file when
        /// absent; any I/O error is swallowed so logging never breaks the caller.
        /// </summary>
        public static void vLogProgress(string sMsg)
        {
            try
            {
              if (File.Exists(WatcherConfig.WorkflowFormsLocation + "ServiceLog.txt"))
                {
                    using (StreamWriter w = File.AppendText(WatcherConfig.WorkflowFormsLocation + "ServiceLog.txt"))
                    {
                        w.WriteLine(sMsg);
                        w.WriteLine("-----");
                    }
                }
                else
                {
                    using (StreamWriter w = File.CreateText(WatcherConfig.WorkflowFormsLocation + "ServiceLog.txt"))
                    {
                        w.WriteLine(sMsg);
                        w.WriteLine("-----");
                    }
                }
            }
            catch (Exception)
            { }
        }
        #endregion
        #region _DeleteHTMLiles
        private void vDeleteHTMLfiles()
        {
            string[] files = System.IO.Directory.GetFiles(WatcherConfig.WorkflowFormsLocation);
                foreach (string file in files)
                {
                    // Case-sensitive suffix check on the full path; any name ending in "html" is
                    // deleted.
                    if (file.EndsWith("html"))
                    {
                        System.IO.File.Delete(file);
                    }
                }
        }

        #endregion
        #region Dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        #region InitializeComponent
        /// <summary>
        /// Sets the timer interval to 5000 ms and wires its Elapsed handler; the timer stays
        /// disabled until OnStart enables it.
        /// </summary>
        private void InitializeComponent()
        {
            this.timer1 = new System.Timers.Timer();
         
            ((System.ComponentModel.ISupportInitialize)(this.timer1)).BeginInit();
          
            this.timer1.Interval = 5000D;
            this.timer1.Elapsed += new System.Timers.ElapsedEventHandler(this.timer1_Elapsed);
           
            // Service1
            this.ServiceName = "Service1";

            ((System.ComponentModel.ISupportInitialize)(this.timer1)).EndInit();
        }
        #endregion


    }
}
