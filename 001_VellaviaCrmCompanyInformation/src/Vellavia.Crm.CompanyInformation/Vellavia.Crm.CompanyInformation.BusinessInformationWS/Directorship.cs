namespace Vellavia.Crm.CompanyInformation.BusinessInformationWS {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.example/businessinfo")]
    public partial class Directorship {
        
        private string companyNumberField;
        
        private string companyNameField;
        
        private string companyStatusField;
        
        private string functionField;
        
        private System.Nullable<System.DateTime> appointedDateField;
        
        public string CompanyNumber {
            get {
                return this.companyNumberField;
            }
            set {
                this.companyNumberField = value;
            }
        }
        
        public string CompanyName {
            get {
                return this.companyNameField;
            }
            set {
                this.companyNameField = value;
            }
        }
        
        public string CompanyStatus {
            get {
                return this.companyStatusField;
            }
            set {
                this.companyStatusField = value;
            }
        }
        
        public string Function {
            get {
                return this.functionField;
            }
            set {
                this.functionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> AppointedDate {
            get {
                return this.appointedDateField;
            }
            set {
                this.appointedDateField = value;
            }
        }
    }
}
