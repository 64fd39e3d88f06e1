namespace Vellavia.Crm.CompanyInformation.BusinessInformationWS {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://services.example/businessinfo", ConfigurationName="BusinessInformationWS.BusinessInformationSoap")]
    public interface BusinessInformationSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/businessinfo/GetBusinessFinancials", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        BusinessFinancialsOutput GetBusinessFinancials(string username, string password, string number, Option[] options);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/businessinfo/GetAvailableImageReports", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ImageReportListOutput GetAvailableImageReports(string username, string password, string number, Option[] options);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/businessinfo/GetImageReport", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ImageReportOutput GetImageReport(string username, string password, string number, string name, string key, Option[] options);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    public partial class BusinessInformation : System.ServiceModel.ClientBase<BusinessInformationSoap>, BusinessInformationSoap {
        
        /// <summary>
        /// The service's address comes from the WebServiceUrl setting (Properties/Settings.Designer.cs).
        /// </summary>
        public BusinessInformation() : 
                base(GetBinding(Properties.Settings.Default.Vellavia_Crm_CompanyInformation_BusinessInformationWS_BusinessInformation), new System.ServiceModel.EndpointAddress(Properties.Settings.Default.Vellavia_Crm_CompanyInformation_BusinessInformationWS_BusinessInformation)) {
        }
        
        public BusinessFinancialsOutput GetBusinessFinancials(string username, string password, string number, Option[] options) {
            return base.Channel.GetBusinessFinancials(username, password, number, options);
        }
        
        public ImageReportListOutput GetAvailableImageReports(string username, string password, string number, Option[] options) {
            return base.Channel.GetAvailableImageReports(username, password, number, options);
        }
        
        public ImageReportOutput GetImageReport(string username, string password, string number, string name, string key, Option[] options) {
            return base.Channel.GetImageReport(username, password, number, name, key, options);
        }
        
        private static System.ServiceModel.Channels.Binding GetBinding(string url) {
            System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding(url.StartsWith("https:") ? System.ServiceModel.BasicHttpSecurityMode.Transport : System.ServiceModel.BasicHttpSecurityMode.None);
            result.MaxBufferSize = int.MaxValue;
            result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
            result.MaxReceivedMessageSize = int.MaxValue;
            result.AllowCookies = true;
            return result;
        }
    }
}
