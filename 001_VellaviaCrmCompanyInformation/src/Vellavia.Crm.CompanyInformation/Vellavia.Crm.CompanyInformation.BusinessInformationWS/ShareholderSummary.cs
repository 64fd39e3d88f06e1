namespace Vellavia.Crm.CompanyInformation.BusinessInformationWS {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.example/businessinfo")]
    public partial class ShareholderSummary {
        
        private decimal shareCapitalField;
        
        public decimal ShareCapital {
            get {
                return this.shareCapitalField;
            }
            set {
                this.shareCapitalField = value;
            }
        }
    }
}
