namespace Vellavia.Crm.CompanyInformation.BusinessInformationWS {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.example/businessinfo")]
    public partial class BusinessFinancialsOutput {
        
        private Status statusField;
        
        private global::Vellavia.Crm.CompanyInformation.LeadCaptureWS.CompanyInformation reportField;
        
        public Status Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        public global::Vellavia.Crm.CompanyInformation.LeadCaptureWS.CompanyInformation Report {
            get {
                return this.reportField;
            }
            set {
                this.reportField = value;
            }
        }
    }
}
