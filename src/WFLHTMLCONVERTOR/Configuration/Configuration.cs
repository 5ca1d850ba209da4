/*
 * Exposes the service's appSettings as static properties grouped by area: mail sending and
 * templates, website paths, the designer compiler, the database and the watched forms folder.
 * Nothing is cached, and every read goes back to ConfigurationManager, so values come from the
 * config file of the running process. This is how the tests vary settings for each service run.
 */
using System;
using System.Configuration;

namespace ESKA.Workflow.Configuration
{
    /// <summary>
    /// mail settings of the workflow notifications, read from appSettings
    /// </summary>
    public static class EskaMailMsg
    {
        /// <summary>
        /// Convert.ToBoolean gives false when the key is missing, and throws FormatException on any
        /// text other than true or false in any letter case.
        /// </summary>
        public static bool EnableSendMsg { get { return Convert.ToBoolean(ConfigurationManager.AppSettings["EnableSendMsg"]); } }
        public static string SmtpHost { get { return ConfigurationManager.AppSettings["SmtpHost"]; } }
        public static string Host { get { return ConfigurationManager.AppSettings["Host"]; } }
        /// <summary>
        /// A missing key gives port 0 and non-numeric text throws FormatException; the throttling
        /// test points this at a local listener's port.
        /// </summary>
        public static int SmtpPort { get { return Convert.ToInt32(ConfigurationManager.AppSettings["SmtpPort"]); } }
        public static bool IsExchange { get { return Convert.ToBoolean(ConfigurationManager.AppSettings["IsExchange"]); } }
        public static string EmailPassword { get { return ConfigurationManager.AppSettings["EmailPassword"]; } }
        public static bool EnableSsl { get { return Convert.ToBoolean(ConfigurationManager.AppSettings["EnableSsl"]); } }
        public static string DummyPageVPath { get { return ConfigurationManager.AppSettings["DummyPageVPath"]; } }
        public static string DummyPageVPathExternal { get { return ConfigurationManager.AppSettings["DummyPageVPathExternal"]; } }
        /// <summary>
        /// When true, the mail takes the split layout, which the tests check for the company name
        /// and a sending time.
        /// </summary>
        public static bool SplitMailBody { get { return Convert.ToBoolean(ConfigurationManager.AppSettings["SplitMailBody"]); } }
        public static string CompanyName { get { return ConfigurationManager.AppSettings["CompanyName"]; } }
        public static string ActionBodyTemplate { get { return ConfigurationManager.AppSettings["ActionBodyTemplate"]; } }
        public static string AssignBodyTemplate { get { return ConfigurationManager.AppSettings["AssignBodyTemplate"]; } }
        public static string NotifyBodyTemplate { get { return ConfigurationManager.AppSettings["NotifyBodyTemplate"]; } }
        public static string ApprovePath { get { return ConfigurationManager.AppSettings["ApprovePath"]; } }
        public static string RejectPath { get { return ConfigurationManager.AppSettings["RejectPath"]; } }
        public static string PanelEmailNotificationcolor { get { return ConfigurationManager.AppSettings["PanelEmailNotificationcolor"]; } }
    }

    public static class WebsiteConfig
    {
        public static string WorkflowHtmlFormsPhysicalPath { get { return ConfigurationManager.AppSettings["WorkflowHtmlFormsPhysicalPath"]; } }
        public static string WorkflowHtmlFormsVirtualPath { get { return ConfigurationManager.AppSettings["WorkflowHtmlFormsVirtualPath"]; } }
        /// <summary>
        /// Callers append the file name directly, as in ErrorLogPath + "ErrorLog.xml", so the value
        /// needs its trailing separator.
        /// </summary>
        public static string ErrorLogPath { get { return ConfigurationManager.AppSettings["ErrorLogPath"]; } }
    }

    public static class DesignerConfig
    {
        public static string WFCompilerPath { get { return ConfigurationManager.AppSettings["WFCompilerPath"]; } }
    }

    public static class DatabaseConfig
    {
        /// <summary>
        /// This is read from appSettings, not connectionStrings; OracleConnection and the test
        /// helper Stand.Sql both take it as their connection string.
        /// </summary>
        public static string WorkflowDBConnectionString { get { return ConfigurationManager.AppSettings["WorkflowDBConnectionString"]; } }
    }

    public static class WatcherConfig
    {
        /// <summary>
        /// This is the watched folder; callers join file names straight onto it, so it must end
        /// with a path separator.
        /// </summary>
        public static string WorkflowFormsLocation { get { return ConfigurationManager.AppSettings["WorkflowFormsLocation"]; } }
    }
}
