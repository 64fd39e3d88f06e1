namespace Vellavia.DuplicateDetectionPlus.UserAdminWS {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://services.example/useradmin", ConfigurationName="UserAdminWS.UserAdminSoap")]
    public interface UserAdminSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/useradmin/GetAjaxKey", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        AjaxKeyOutput GetAjaxKey(string username, string password);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    public partial class UserAdmin : System.ServiceModel.ClientBase<UserAdminSoap>, UserAdminSoap {
        
        /// <summary>
        /// The service's address comes from the WebServiceUrl setting (Properties/Settings.Designer.cs).
        /// </summary>
        public UserAdmin() : 
                base(GetBinding(Properties.Settings.Default.Vellavia_DuplicateDetectionPlus_UserAdminWS_UserAdmin), new System.ServiceModel.EndpointAddress(Properties.Settings.Default.Vellavia_DuplicateDetectionPlus_UserAdminWS_UserAdmin)) {
        }
        
        public AjaxKeyOutput GetAjaxKey(string username, string password) {
            return base.Channel.GetAjaxKey(username, password);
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.example/useradmin")]
    public partial class AjaxKeyOutput {
        
        public Status Status { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.example/useradmin")]
    public partial class Status {
        
        public bool Success { get; set; }
        
        public string ErrorMessage { get; set; }
    }
}
