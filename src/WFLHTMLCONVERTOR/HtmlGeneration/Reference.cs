namespace WFLHTMLCONVERTOR.HtmlGeneration {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class HtmlGenerationSoapClient : System.ServiceModel.ClientBase<WFLHTMLCONVERTOR.HtmlGeneration.HtmlGenerationSoap>, WFLHTMLCONVERTOR.HtmlGeneration.HtmlGenerationSoap {
        
        public HtmlGenerationSoapClient() {
        }
        
        public HtmlGenerationSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public HtmlGenerationSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public HtmlGenerationSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public HtmlGenerationSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public bool TransferHTMLFile(string innerHTML, string HtmlFileName, object[] Keys, object[] Values) {
            return base.Channel.TransferHTMLFile(innerHTML, HtmlFileName, Keys, Values);
        }
        
        public System.Threading.Tasks.Task<bool> TransferHTMLFileAsync(string innerHTML, string HtmlFileName, object[] Keys, object[] Values) {
            return base.Channel.TransferHTMLFileAsync(innerHTML, HtmlFileName, Keys, Values);
        }
        
        public string CheckOnFileExists(string FileName, bool bOriginal, string sDirection) {
            return base.Channel.CheckOnFileExists(FileName, bOriginal, sDirection);
        }
        
        public System.Threading.Tasks.Task<string> CheckOnFileExistsAsync(string FileName, bool bOriginal, string sDirection) {
            return base.Channel.CheckOnFileExistsAsync(FileName, bOriginal, sDirection);
        }
    }
}
