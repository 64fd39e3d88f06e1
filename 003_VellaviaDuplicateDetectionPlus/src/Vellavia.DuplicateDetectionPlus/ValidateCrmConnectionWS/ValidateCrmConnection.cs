namespace Vellavia.DuplicateDetectionPlus.ValidateCrmConnectionWS {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://services.example/validatecrmconnection", ConfigurationName="ValidateCrmConnectionWS.ValidateCrmConnectionSoap")]
    public interface ValidateCrmConnectionSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/validatecrmconnection/AuthenticateCrmConnection", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        AuthenticationResult AuthenticateCrmConnection(string organizationId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/validatecrmconnection/ValidateConnection", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Status ValidateConnection(string organizationId, string token, bool isCreate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/validatecrmconnection/PostBatchAction", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Status PostBatchAction(string organizationId, string messageName, string entityName, string entityId);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    public partial class ValidateCrmConnection : System.ServiceModel.ClientBase<ValidateCrmConnectionSoap>, ValidateCrmConnectionSoap {
        
        /// <summary>
        /// The service's address comes from the WebServiceUrl setting (Properties/Settings.Designer.cs).
        /// </summary>
        public ValidateCrmConnection() : 
                base(GetBinding(Properties.Settings.Default.Vellavia_DuplicateDetectionPlus_ValidateCrmConnectionWS_ValidateCrmConnection), new System.ServiceModel.EndpointAddress(Properties.Settings.Default.Vellavia_DuplicateDetectionPlus_ValidateCrmConnectionWS_ValidateCrmConnection)) {
        }
        
        public AuthenticationResult AuthenticateCrmConnection(string organizationId) {
            return base.Channel.AuthenticateCrmConnection(organizationId);
        }
        
        public Status ValidateConnection(string organizationId, string token, bool isCreate) {
            return base.Channel.ValidateConnection(organizationId, token, isCreate);
        }
        
        public Status PostBatchAction(string organizationId, string messageName, string entityName, string entityId) {
            return base.Channel.PostBatchAction(organizationId, messageName, entityName, entityId);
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.example/validatecrmconnection")]
    public partial class AuthenticationResult {
        
        public Status Status { get; set; }
        
        public string AuthenticationString { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.example/validatecrmconnection")]
    public partial class Status {
        
        public bool Success { get; set; }
        
        public string ErrorMessage { get; set; }
    }
}
