namespace Vellavia.Crm.CompanyInformation.BusinessInformationWS {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.example/businessinfo")]
    public partial class MortgageSummary {
        
        private int outstandingField;
        
        private int satisfiedField;
        
        public int Outstanding {
            get {
                return this.outstandingField;
            }
            set {
                this.outstandingField = value;
            }
        }
        
        public int Satisfied {
            get {
                return this.satisfiedField;
            }
            set {
                this.satisfiedField = value;
            }
        }
    }
}
