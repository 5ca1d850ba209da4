/*
 * Checks the HtmlGeneration SOAP client end to end against the hosted service. A transferred HTML
 * file must land in the watched folder with its exact text, and CheckOnFileExists must answer the
 * file name when the file is present and an empty string when it is not.
 */
using System.IO;
using ESKA.Workflow.Configuration;
using WFLHTMLCONVERTOR.HtmlGeneration;
using Xunit;

namespace WFLHTMLCONVERTOR.Tests
{
    public class HtmlGenerationTests
    {
        [Fact]
        public void ClientTransfersHtmlFileAndFindsIt()
        {
            string sFile = WatcherConfig.WorkflowFormsLocation + "transferred.html";
            // Deleting the file first keeps a copy left by an earlier run from passing the checks.
            File.Delete(sFile);
            HtmlGenerationSoapClient client = new HtmlGenerationSoapClient();
            Assert.True(client.TransferHTMLFile("<p>Contract review</p>", "transferred.html", new object[] { "Supplier" }, new object[] { "Northwind" }));
            Assert.Equal("<p>Contract review</p>", File.ReadAllText(sFile));
            Assert.Equal("transferred.html", client.CheckOnFileExists("transferred.html", true, "ltr"));
            Assert.Equal("", client.CheckOnFileExists("missing.html", true, "ltr"));
        }
    }
}
