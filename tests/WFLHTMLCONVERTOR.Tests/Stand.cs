/*
 * Test helpers. Service runs the built service as a separate mono-service process from a temporary
 * copy of the test output, with chosen appSettings rewritten in its config, and stops it on
 * Dispose. Stand writes and reads the PostgreSQL notification tables and finds sent mails in the
 * local Maildir. Tests run one at a time because they share the database, the folders and the
 * website port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using ESKA.Workflow.Configuration;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WFLHTMLCONVERTOR.Tests
{
    /// <summary>
    /// the service run by mono-service from a copy of the build, with some settings changed, until disposed
    /// (not in the test's app domain: there Mono's System.Web, once HttpUtility is called, hides the appSettings)
    /// </summary>
    sealed class Service : IDisposable
    {
        /// <summary>
        /// Each instance gets a fresh folder, so runs do not share files.
        /// </summary>
        private readonly string sDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly Process oProcess;
        /// <summary>
        /// The watch starts at construction; Dispose uses it to keep the process running for at
        /// least three seconds from start.
        /// </summary>
        private readonly Stopwatch oWatch = Stopwatch.StartNew();

        public Service(params string[] settings)
        {
            Directory.CreateDirectory(sDirectory);
            // Copies only the top-level files of the test output, which hold the service build and
            // its config, not subfolders.
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                File.Copy(file, Path.Combine(sDirectory, Path.GetFileName(file)));
            string sConfig = Path.Combine(sDirectory, "WFLHTMLCONVERTOR.exe.config");
            XDocument config = XDocument.Load(sConfig);
            // Settings come as key, value pairs: ("SmtpPort", "2525") sets that key's value.
            // Single throws if the key is absent or repeated, and an odd count reads past the
            // array.
            for (int i = 0; i < settings.Length; i += 2)
                config.Descendants("add").Single(e => (string)e.Attribute("key") == settings[i]).SetAttributeValue("value", settings[i + 1]);
            config.Save(sConfig);
            // --no-daemon keeps mono-service in the foreground, so this process's Id is the one
            // signalled later; the lock file and working directory lie in the copy.
            oProcess = Process.Start(new ProcessStartInfo("mono-service",
                "--no-daemon -l:" + sDirectory + "/service.lock -d:" + sDirectory + " WFLHTMLCONVERTOR.exe") { UseShellExecute = false });
        }

        public void Dispose()
        {
            // mono-service listens for SIGTERM only once OnStart has returned
            Thread.Sleep(Math.Max(0, 3000 - (int)oWatch.ElapsedMilliseconds));
            Process.Start("kill", "-TERM " + oProcess.Id).WaitForExit();
            // Waits up to 20 s for the service to finish stopping, since tests then read what it
            // wrote on stop.
            oProcess.WaitForExit(20000);
            Directory.Delete(sDirectory, true);
        }
    }

    /// <summary>
    /// the stand-in database as the tests fill and read it
    /// </summary>
    static class Stand
    {
        /// <summary>
        /// Opens a new connection per call. ExecuteScalar answers the first column of the first
        /// row, or null when there is none, and every ;-separated statement is run.
        /// </summary>
        public static object Sql(string sql)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(DatabaseConfig.WorkflowDBConnectionString))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>queues one notification and answers its ID</summary>
        public static int Queue(string to, int bodyTemplate, string body, string workflowID = "WF1", string activity = "Review", string user = "jdoe", string form = "contract", int documentID = 7)
        {
            // imagepath is stored as form#user and the subject as 'Task ' plus the workflow ID;
            // the values go into the SQL text as given, and RETURNING id makes ExecuteScalar
            // answer the new ID.
            return (int)Sql(string.Format("INSERT INTO notifications (email_from, email_to, subject, body, imagepath, workflowid, activityname, documentid, username, bodytemplate) "
                + "VALUES ('workflow@example.com', '{0}', 'Task {1}', '{2}', '{3}#{4}', '{1}', '{5}', {6}, '{4}', {7}) RETURNING id", to, workflowID, body, form, user, activity, documentID, bodyTemplate));
        }

        /// <summary>
        /// The cast expects is_send to be an integer column and the row to exist.
        /// </summary>
        public static int IsSend(int id) { return (int)Sql("SELECT is_send FROM notifications WHERE id = " + id); }

        /// <summary>waits for the mail sent to that address in the mail stand-in's Maildir and answers its parts: headers, decoded content</summary>
        public static List<KeyValuePair<string, byte[]>> Mail(string to)
        {
            string file = null;
            // Matches a whole To line, so an address that only shares a prefix does not match; the
            // Assert fails the test if nothing arrives within WaitFor's 60 s.
            Assert.True(WaitFor(() => (file = Directory.GetFiles("/srv/wfl/mail/new").FirstOrDefault(f => File.ReadAllText(f).Contains("\nTo: " + to + "\n"))) != null));
            string raw = File.ReadAllText(file).Replace("\r\n", "\n");
            // Takes the first boundary= value in the mail.
            string boundary = Regex.Match(raw, "boundary=(\\S+)").Groups[1].Value;
            // Splitting on '--' plus the boundary leaves the preamble first, which Skip drops.
            // Headers end at the first blank line, pieces without one, such as the closing tail,
            // are dropped, and every kept body is decoded as Base64.
            return raw.Split(new[] { "--" + boundary }, StringSplitOptions.None).Skip(1)
                .Select(part => part.Split(new[] { "\n\n" }, 2, StringSplitOptions.None)).Where(part => part.Length == 2)
                .Select(part => new KeyValuePair<string, byte[]>(part[0], Convert.FromBase64String(part[1].Trim()))).ToList();
        }

        /// <summary>
        /// Checks the condition first and then every 200 ms, and returns false once more than the
        /// given seconds have passed; a condition met on the last check still counts.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 60)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds) return false;
                Thread.Sleep(200);
            }
            return true;
        }
    }
}
