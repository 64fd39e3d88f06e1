namespace Vellavia.Crm.CompanyInformation.BusinessInformationWS {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.example/businessinfo")]
    public partial class Mortgage {
        
        private string mortgageTypeField;
        
        private System.DateTime createdDateField;
        
        private System.DateTime registeredDateField;
        
        private System.Nullable<System.DateTime> satisfiedDateField;
        
        private string statusField;
        
        private string[] entitledPersonsField;
        
        private string amountSecuredField;
        
        private string detailsField;
        
        public string MortgageType {
            get {
                return this.mortgageTypeField;
            }
            set {
                this.mortgageTypeField = value;
            }
        }
        
        public System.DateTime CreatedDate {
            get {
                return this.createdDateField;
            }
            set {
                this.createdDateField = value;
            }
        }
        
        public System.DateTime RegisteredDate {
            get {
                return this.registeredDateField;
            }
            set {
                this.registeredDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> SatisfiedDate {
            get {
                return this.satisfiedDateField;
            }
            set {
                this.satisfiedDateField = value;
            }
        }
        
        public string Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        public string[] EntitledPersons {
            get {
                return this.entitledPersonsField;
            }
            set {
                this.entitledPersonsField = value;
            }
        }
        
        public string AmountSecured {
            get {
                return this.amountSecuredField;
            }
            set {
                this.amountSecuredField = value;
            }
        }
        
        public string Details {
            get {
                return this.detailsField;
            }
            set {
                this.detailsField = value;
            }
        }
    }
}
