namespace Vellavia.Crm.CompanyInformation.BusinessInformationWS {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.example/businessinfo")]
    public partial class GroupCompany {
        
        private string companyNameField;
        
        private string companyNumberField;
        
        private System.Nullable<System.DateTime> latestAnnualAccountsField;
        
        private System.Nullable<int> ratingField;
        
        private System.Nullable<decimal> limitField;
        
        private GroupCompany[] ownedCompaniesField;
        
        public string CompanyName {
            get {
                return this.companyNameField;
            }
            set {
                this.companyNameField = value;
            }
        }
        
        public string CompanyNumber {
            get {
                return this.companyNumberField;
            }
            set {
                this.companyNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> LatestAnnualAccounts {
            get {
                return this.latestAnnualAccountsField;
            }
            set {
                this.latestAnnualAccountsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> Rating {
            get {
                return this.ratingField;
            }
            set {
                this.ratingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> Limit {
            get {
                return this.limitField;
            }
            set {
                this.limitField = value;
            }
        }
        
        public GroupCompany[] OwnedCompanies {
            get {
                return this.ownedCompaniesField;
            }
            set {
                this.ownedCompaniesField = value;
            }
        }
    }
}
