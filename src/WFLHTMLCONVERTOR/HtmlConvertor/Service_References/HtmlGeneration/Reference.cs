namespace WFLHTMLCONVERTOR.HtmlGeneration {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="HtmlGeneration.HtmlGenerationSoap")]
    public interface HtmlGenerationSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/TransferHTMLFile", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        bool TransferHTMLFile(string innerHTML, string HtmlFileName, object[] Keys, object[] Values);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/TransferHTMLFile", ReplyAction="*")]
        System.Threading.Tasks.Task<bool> TransferHTMLFileAsync(string innerHTML, string HtmlFileName, object[] Keys, object[] Values);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/CheckOnFileExists", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string CheckOnFileExists(string FileName, bool bOriginal, string sDirection);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/CheckOnFileExists", ReplyAction="*")]
        System.Threading.Tasks.Task<string> CheckOnFileExistsAsync(string FileName, bool bOriginal, string sDirection);
    }
}
