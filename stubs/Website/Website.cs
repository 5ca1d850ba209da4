// Stand-in for the workflow website (an ASP.NET site that can't be had here), on http://localhost/Workflow/web/:
// UserForms/Process2.aspx answers action=GetuUserAction from useractions.txt (WorkflowID,ActivityName,UserName,answer)
// and action=RetriveformContent from forms/<formName>.html, empty when none matches;
// UserForms/HTMLFILES/<file> serves the service's watched folder; HtmlGeneration.asmx hosts the HtmlGeneration service.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using ESKA.Workflow.Configuration;
using WFLHTMLCONVERTOR.HtmlGeneration;

namespace Website
{
    static class Program
    {
        private static readonly string sData = AppDomain.CurrentDomain.BaseDirectory;

        static void Main()
        {
            ServiceHost host = new ServiceHost(typeof(HtmlGenerationService), new Uri("http://localhost/Workflow/web/HtmlGeneration.asmx"));
            host.AddServiceEndpoint(typeof(HtmlGenerationSoap), new BasicHttpBinding(), "");
            host.Open();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://+:80/Workflow/web/");
            listener.Start();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try { Answer(context); }
                catch (Exception e) { Console.Error.WriteLine(e); context.Response.StatusCode = 500; }
                context.Response.Close();
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            NameValueCollection query = context.Request.QueryString;
            string file;
            byte[] answer = null;
            if (path.EndsWith("/UserForms/Process2.aspx"))
            {
                string text = "";
                file = sData + "forms/" + Path.GetFileName(query["formName"] ?? "") + ".html";
                if (query["action"] == "GetuUserAction")
                    text = File.ReadAllLines(sData + "useractions.txt").Select(line => line.Split(new[] { ',' }, 4))
                        .Where(f => f.Length == 4 && f[0] == query["WorkflowID"] && f[1] == query["ActivityName"] && f[2] == query["UserName"])
                        .Select(f => f[3]).FirstOrDefault() ?? "";
                else if (query["action"] == "RetriveformContent" && File.Exists(file))
                    text = File.ReadAllText(file);
                answer = Encoding.UTF8.GetBytes(text);
            }
            else if (path.Contains("/UserForms/HTMLFILES/") && File.Exists(file = WatcherConfig.WorkflowFormsLocation + Path.GetFileName(path)))
            {
                context.Response.ContentType = "text/html; charset=utf-8";
                answer = File.ReadAllBytes(file);
            }
            if (answer == null)
                context.Response.StatusCode = 404;
            else
                context.Response.OutputStream.Write(answer, 0, answer.Length);
        }
    }

    /// <summary>
    /// writes the HTML files into the HTMLFILES folder, the service's watched folder, and finds them there
    /// </summary>
    class HtmlGenerationService : HtmlGenerationSoap
    {
        public bool TransferHTMLFile(string innerHTML, string HtmlFileName, object[] Keys, object[] Values)
        {
            File.WriteAllText(WatcherConfig.WorkflowFormsLocation + Path.GetFileName(HtmlFileName), innerHTML);
            return true;
        }

        public Task<bool> TransferHTMLFileAsync(string innerHTML, string HtmlFileName, object[] Keys, object[] Values)
        {
            return Task.FromResult(TransferHTMLFile(innerHTML, HtmlFileName, Keys, Values));
        }

        public string CheckOnFileExists(string FileName, bool bOriginal, string sDirection)
        {
            return File.Exists(WatcherConfig.WorkflowFormsLocation + Path.GetFileName(FileName)) ? FileName : "";
        }

        public Task<string> CheckOnFileExistsAsync(string FileName, bool bOriginal, string sDirection)
        {
            return Task.FromResult(CheckOnFileExists(FileName, bOriginal, sDirection));
        }
    }
}
