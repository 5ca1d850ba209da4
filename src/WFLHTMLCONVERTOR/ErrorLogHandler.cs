/*
 * Appends one Error entry to an XML log, holding a local timestamp (dd/MM/yyyy HH:mm:ss), the
 * source, message, stack trace and extra text; an ErrorLog root is created when the file is
 * absent.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace WFLHTMLCONVERTOR
{
    /// <summary>
    /// appends errors to an XML log file
    /// </summary>
    public class ErrorLogHandler
    {
        public void nInsertToLog(string sLogPath, string sSource, string sMessage, string sStackTrace, string sExtra)
        {
            XDocument oLog = File.Exists(sLogPath) ? XDocument.Load(sLogPath) : new XDocument(new XElement("ErrorLog"));
            oLog.Root.Add(new XElement("Error",
                new XElement("Date", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")),
                new XElement("Source", sSource),
                new XElement("Message", sMessage),
                new XElement("StackTrace", sStackTrace),
                new XElement("Extra", sExtra)));
            // The whole document is loaded and written back on each call, so the file grows by one
            // entry per call.
            oLog.Save(sLogPath);
        }
    }
}
