namespace Vellavia.Crm.CompanyInformation.BusinessInformationWS {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.example/businessinfo")]
    public partial class BalanceSheet {
        
        private System.Nullable<decimal> tangibleAssetsField;
        
        private System.Nullable<decimal> intangibleAssetsField;
        
        private System.Nullable<decimal> fixedAssetsField;
        
        private System.Nullable<decimal> currentAssetsField;
        
        private System.Nullable<decimal> tradeDebtorsField;
        
        private System.Nullable<decimal> stockField;
        
        private System.Nullable<decimal> cashField;
        
        private System.Nullable<decimal> otherCurrentAssetsField;
        
        private System.Nullable<decimal> increaseInCashField;
        
        private System.Nullable<decimal> miscellaneousCurrentAssetsField;
        
        private System.Nullable<decimal> totalAssetsField;
        
        private System.Nullable<decimal> currentLiabilitiesField;
        
        private System.Nullable<decimal> tradeCreditorsField;
        
        private System.Nullable<decimal> overdraftField;
        
        private System.Nullable<decimal> otherShortTermFinanceField;
        
        private System.Nullable<decimal> miscellaneousCurrentLiabilitiesField;
        
        private System.Nullable<decimal> otherLongTermFinanceField;
        
        private System.Nullable<decimal> longTermLiabilitiesField;
        
        private System.Nullable<decimal> overdraftLongTermLiabilitiesField;
        
        private System.Nullable<decimal> liabilitiesField;
        
        private System.Nullable<decimal> netAssetsField;
        
        private System.Nullable<decimal> workingCapitalField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> TangibleAssets {
            get {
                return this.tangibleAssetsField;
            }
            set {
                this.tangibleAssetsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> IntangibleAssets {
            get {
                return this.intangibleAssetsField;
            }
            set {
                this.intangibleAssetsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> FixedAssets {
            get {
                return this.fixedAssetsField;
            }
            set {
                this.fixedAssetsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> CurrentAssets {
            get {
                return this.currentAssetsField;
            }
            set {
                this.currentAssetsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> TradeDebtors {
            get {
                return this.tradeDebtorsField;
            }
            set {
                this.tradeDebtorsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> Stock {
            get {
                return this.stockField;
            }
            set {
                this.stockField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> Cash {
            get {
                return this.cashField;
            }
            set {
                this.cashField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> OtherCurrentAssets {
            get {
                return this.otherCurrentAssetsField;
            }
            set {
                this.otherCurrentAssetsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> IncreaseInCash {
            get {
                return this.increaseInCashField;
            }
            set {
                this.increaseInCashField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> MiscellaneousCurrentAssets {
            get {
                return this.miscellaneousCurrentAssetsField;
            }
            set {
                this.miscellaneousCurrentAssetsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> TotalAssets {
            get {
                return this.totalAssetsField;
            }
            set {
                this.totalAssetsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> CurrentLiabilities {
            get {
                return this.currentLiabilitiesField;
            }
            set {
                this.currentLiabilitiesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> TradeCreditors {
            get {
                return this.tradeCreditorsField;
            }
            set {
                this.tradeCreditorsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> Overdraft {
            get {
                return this.overdraftField;
            }
            set {
                this.overdraftField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> OtherShortTermFinance {
            get {
                return this.otherShortTermFinanceField;
            }
            set {
                this.otherShortTermFinanceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> MiscellaneousCurrentLiabilities {
            get {
                return this.miscellaneousCurrentLiabilitiesField;
            }
            set {
                this.miscellaneousCurrentLiabilitiesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> OtherLongTermFinance {
            get {
                return this.otherLongTermFinanceField;
            }
            set {
                this.otherLongTermFinanceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> LongTermLiabilities {
            get {
                return this.longTermLiabilitiesField;
            }
            set {
                this.longTermLiabilitiesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> OverdraftLongTermLiabilities {
            get {
                return this.overdraftLongTermLiabilitiesField;
            }
            set {
                this.overdraftLongTermLiabilitiesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> Liabilities {
            get {
                return this.liabilitiesField;
            }
            set {
                this.liabilitiesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> NetAssets {
            get {
                return this.netAssetsField;
            }
            set {
                this.netAssetsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> WorkingCapital {
            get {
                return this.workingCapitalField;
            }
            set {
                this.workingCapitalField = value;
            }
        }
    }
}
