namespace Vellavia.Crm.CompanyInformation.BusinessInformationWS {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.example/businessinfo")]
    public partial class Miscellaneous {
        
        private System.Nullable<decimal> netCashFlowFromOperationsField;
        
        private System.Nullable<decimal> netCashFlowBeforeFinancingField;
        
        private System.Nullable<decimal> netCashFlowFromFinancingField;
        
        private System.Nullable<bool> contingentLiabilityField;
        
        private System.Nullable<decimal> capitalEmployedField;
        
        private System.Nullable<int> employeesField;
        
        private string auditorsField;
        
        private string auditQualificationField;
        
        private string bankersField;
        
        private string bankBranchCodeField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> NetCashFlowFromOperations {
            get {
                return this.netCashFlowFromOperationsField;
            }
            set {
                this.netCashFlowFromOperationsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> NetCashFlowBeforeFinancing {
            get {
                return this.netCashFlowBeforeFinancingField;
            }
            set {
                this.netCashFlowBeforeFinancingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> NetCashFlowFromFinancing {
            get {
                return this.netCashFlowFromFinancingField;
            }
            set {
                this.netCashFlowFromFinancingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> ContingentLiability {
            get {
                return this.contingentLiabilityField;
            }
            set {
                this.contingentLiabilityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> CapitalEmployed {
            get {
                return this.capitalEmployedField;
            }
            set {
                this.capitalEmployedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> Employees {
            get {
                return this.employeesField;
            }
            set {
                this.employeesField = value;
            }
        }
        
        public string Auditors {
            get {
                return this.auditorsField;
            }
            set {
                this.auditorsField = value;
            }
        }
        
        public string AuditQualification {
            get {
                return this.auditQualificationField;
            }
            set {
                this.auditQualificationField = value;
            }
        }
        
        public string Bankers {
            get {
                return this.bankersField;
            }
            set {
                this.bankersField = value;
            }
        }
        
        public string BankBranchCode {
            get {
                return this.bankBranchCodeField;
            }
            set {
                this.bankBranchCodeField = value;
            }
        }
    }
}
