using Vellavia.Crm.CompanyInformation.BusinessInformationWS;
namespace Vellavia.Crm.CompanyInformation.LeadCaptureWS {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.vendor.example/integration")]
    public partial class BaseInformation {
        
        private string numberField;
        
        private string nameField;
        
        private string telephoneField;
        
        private string websiteField;
        
        private FormattedAddress addressField;
        
        private string sicCodeField;
        
        private string sicDescriptionField;
        
        private string companyTypeField;
        
        private string accountsTypeField;
        
        private System.Nullable<System.DateTime> annualReturnDateField;
        
        private System.Nullable<System.DateTime> incorporationDateField;
        
        private System.Nullable<System.DateTime> accountsFilingDateField;
        
        private System.Nullable<System.DateTime> latestAccountsDateField;
        
        private string companyStatusField;
        
        /// <remarks/>
        public string Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
        
        /// <remarks/>
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        public string Telephone {
            get {
                return this.telephoneField;
            }
            set {
                this.telephoneField = value;
            }
        }
        
        /// <remarks/>
        public string Website {
            get {
                return this.websiteField;
            }
            set {
                this.websiteField = value;
            }
        }
        
        /// <remarks/>
        public FormattedAddress Address {
            get {
                return this.addressField;
            }
            set {
                this.addressField = value;
            }
        }
        
        /// <remarks/>
        public string SicCode {
            get {
                return this.sicCodeField;
            }
            set {
                this.sicCodeField = value;
            }
        }
        
        /// <remarks/>
        public string SicDescription {
            get {
                return this.sicDescriptionField;
            }
            set {
                this.sicDescriptionField = value;
            }
        }
        
        /// <remarks/>
        public string CompanyType {
            get {
                return this.companyTypeField;
            }
            set {
                this.companyTypeField = value;
            }
        }
        
        /// <remarks/>
        public string AccountsType {
            get {
                return this.accountsTypeField;
            }
            set {
                this.accountsTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> AnnualReturnDate {
            get {
                return this.annualReturnDateField;
            }
            set {
                this.annualReturnDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> IncorporationDate {
            get {
                return this.incorporationDateField;
            }
            set {
                this.incorporationDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> AccountsFilingDate {
            get {
                return this.accountsFilingDateField;
            }
            set {
                this.accountsFilingDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> LatestAccountsDate {
            get {
                return this.latestAccountsDateField;
            }
            set {
                this.latestAccountsDateField = value;
            }
        }
        
        /// <remarks/>
        public string CompanyStatus {
            get {
                return this.companyStatusField;
            }
            set {
                this.companyStatusField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.vendor.example/integration")]
    public partial class CompanyInformation {
        
        private BaseInformation baseInformationField;
        
        private Rating[] ratingsField;
        
        private Limit[] limitsField;
        
        private PreviousName[] previousNamesField;
        
        private RecordOfPayment[] recordOfPaymentsField;
        
        private CcjSummary ccjSummaryField;
        
        private StatusHistory[] statusHistoryField;
        
        private FinancialDetails[] financialsField;
        
        private Director[] directorsField;
        
        private TradingAddress[] tradingAddressesField;
        
        private Mortgage[] mortgagesField;
        
        private MortgageSummary mortgageSummaryField;
        
        private Shareholder[] shareholdersField;
        
        private ShareholderSummary shareholderSummaryField;
        
        private GroupCompany groupStructureField;
        
        private EstimatedInformation estimatedInformationField;
        
        /// <remarks/>
        public BaseInformation BaseInformation {
            get {
                return this.baseInformationField;
            }
            set {
                this.baseInformationField = value;
            }
        }
        
        /// <remarks/>
        public Rating[] Ratings {
            get {
                return this.ratingsField;
            }
            set {
                this.ratingsField = value;
            }
        }
        
        /// <remarks/>
        public Limit[] Limits {
            get {
                return this.limitsField;
            }
            set {
                this.limitsField = value;
            }
        }
        
        /// <remarks/>
        public PreviousName[] PreviousNames {
            get {
                return this.previousNamesField;
            }
            set {
                this.previousNamesField = value;
            }
        }
        
        /// <remarks/>
        public RecordOfPayment[] RecordOfPayments {
            get {
                return this.recordOfPaymentsField;
            }
            set {
                this.recordOfPaymentsField = value;
            }
        }
        
        /// <remarks/>
        public CcjSummary CcjSummary {
            get {
                return this.ccjSummaryField;
            }
            set {
                this.ccjSummaryField = value;
            }
        }
        
        /// <remarks/>
        public StatusHistory[] StatusHistory {
            get {
                return this.statusHistoryField;
            }
            set {
                this.statusHistoryField = value;
            }
        }
        
        /// <remarks/>
        public FinancialDetails[] Financials {
            get {
                return this.financialsField;
            }
            set {
                this.financialsField = value;
            }
        }
        
        /// <remarks/>
        public Director[] Directors {
            get {
                return this.directorsField;
            }
            set {
                this.directorsField = value;
            }
        }
        
        /// <remarks/>
        public TradingAddress[] TradingAddresses {
            get {
                return this.tradingAddressesField;
            }
            set {
                this.tradingAddressesField = value;
            }
        }
        
        /// <remarks/>
        public Mortgage[] Mortgages {
            get {
                return this.mortgagesField;
            }
            set {
                this.mortgagesField = value;
            }
        }
        
        /// <remarks/>
        public MortgageSummary MortgageSummary {
            get {
                return this.mortgageSummaryField;
            }
            set {
                this.mortgageSummaryField = value;
            }
        }
        
        /// <remarks/>
        public Shareholder[] Shareholders {
            get {
                return this.shareholdersField;
            }
            set {
                this.shareholdersField = value;
            }
        }
        
        /// <remarks/>
        public ShareholderSummary ShareholderSummary {
            get {
                return this.shareholderSummaryField;
            }
            set {
                this.shareholderSummaryField = value;
            }
        }
        
        /// <remarks/>
        public GroupCompany GroupStructure {
            get {
                return this.groupStructureField;
            }
            set {
                this.groupStructureField = value;
            }
        }
        
        /// <remarks/>
        public EstimatedInformation EstimatedInformation {
            get {
                return this.estimatedInformationField;
            }
            set {
                this.estimatedInformationField = value;
            }
        }
    }
}
