namespace Vellavia.DuplicateDetectionPlus.PostcoderWS {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://services.example/postcoder", ConfigurationName="PostcoderWS.PostcoderSoap")]
    public interface PostcoderSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/postcoder/CleanAddress", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        CleanAddressOutput CleanAddress(string username, string password, Address address, Option[] options);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    public partial class Postcoder : System.ServiceModel.ClientBase<PostcoderSoap>, PostcoderSoap {
        
        /// <summary>
        /// The service's address comes from the WebServiceUrl setting (Properties/Settings.Designer.cs).
        /// </summary>
        public Postcoder() : 
                base(GetBinding(Properties.Settings.Default.Vellavia_DuplicateDetectionPlus_PostcoderWS_Postcoder), new System.ServiceModel.EndpointAddress(Properties.Settings.Default.Vellavia_DuplicateDetectionPlus_PostcoderWS_Postcoder)) {
        }
        
        public CleanAddressOutput CleanAddress(string username, string password, Address address, Option[] options) {
            return base.Channel.CleanAddress(username, password, address, options);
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
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.example/postcoder")]
    public partial class Address {
        
        private string[] linesField;
        
        public string[] Lines {
            get {
                return this.linesField;
            }
            set {
                this.linesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.example/postcoder")]
    public partial class Option {
        
        private string nameField;
        
        private string valueField;
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.example/postcoder")]
    public partial class CleanAddressOutput {
        
        private Status statusField;
        
        private FormattedAddress resultField;
        
        public Status Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        public FormattedAddress Result {
            get {
                return this.resultField;
            }
            set {
                this.resultField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.example/postcoder")]
    public partial class Status {
        
        private bool successField;
        
        private string errorMessageField;
        
        public bool Success {
            get {
                return this.successField;
            }
            set {
                this.successField = value;
            }
        }
        
        public string ErrorMessage {
            get {
                return this.errorMessageField;
            }
            set {
                this.errorMessageField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.example/postcoder")]
    public partial class FormattedAddress {
        
        private RawPAFAddress rawAddressField;
        
        public RawPAFAddress RawAddress {
            get {
                return this.rawAddressField;
            }
            set {
                this.rawAddressField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.example/postcoder")]
    public partial class RawPAFAddress {
        
        private string organisationField;
        
        private string departmentField;
        
        private uint buildingNumberField;
        
        private string buildingNameField;
        
        private string subBuildingNameField;
        
        private string poBoxField;
        
        private string dependentThoroughfareNameField;
        
        private string thoroughfareNameField;
        
        private string doubleDependentLocalityField;
        
        private string dependentLocalityField;
        
        private string localityField;
        
        private string postalCountyField;
        
        private string postcodeField;
        
        private string dpsField;
        
        private string countryISO2Field;
        
        public string Organisation {
            get {
                return this.organisationField;
            }
            set {
                this.organisationField = value;
            }
        }
        
        public string Department {
            get {
                return this.departmentField;
            }
            set {
                this.departmentField = value;
            }
        }
        
        public uint BuildingNumber {
            get {
                return this.buildingNumberField;
            }
            set {
                this.buildingNumberField = value;
            }
        }
        
        public string BuildingName {
            get {
                return this.buildingNameField;
            }
            set {
                this.buildingNameField = value;
            }
        }
        
        public string SubBuildingName {
            get {
                return this.subBuildingNameField;
            }
            set {
                this.subBuildingNameField = value;
            }
        }
        
        public string PoBox {
            get {
                return this.poBoxField;
            }
            set {
                this.poBoxField = value;
            }
        }
        
        public string DependentThoroughfareName {
            get {
                return this.dependentThoroughfareNameField;
            }
            set {
                this.dependentThoroughfareNameField = value;
            }
        }
        
        public string ThoroughfareName {
            get {
                return this.thoroughfareNameField;
            }
            set {
                this.thoroughfareNameField = value;
            }
        }
        
        public string DoubleDependentLocality {
            get {
                return this.doubleDependentLocalityField;
            }
            set {
                this.doubleDependentLocalityField = value;
            }
        }
        
        public string DependentLocality {
            get {
                return this.dependentLocalityField;
            }
            set {
                this.dependentLocalityField = value;
            }
        }
        
        public string Locality {
            get {
                return this.localityField;
            }
            set {
                this.localityField = value;
            }
        }
        
        public string PostalCounty {
            get {
                return this.postalCountyField;
            }
            set {
                this.postalCountyField = value;
            }
        }
        
        public string Postcode {
            get {
                return this.postcodeField;
            }
            set {
                this.postcodeField = value;
            }
        }
        
        public string Dps {
            get {
                return this.dpsField;
            }
            set {
                this.dpsField = value;
            }
        }
        
        public string CountryISO2 {
            get {
                return this.countryISO2Field;
            }
            set {
                this.countryISO2Field = value;
            }
        }
    }
}
