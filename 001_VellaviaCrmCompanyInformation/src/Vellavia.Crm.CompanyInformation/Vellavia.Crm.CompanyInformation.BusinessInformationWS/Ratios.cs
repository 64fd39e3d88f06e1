namespace Vellavia.Crm.CompanyInformation.BusinessInformationWS {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.example/businessinfo")]
    public partial class Ratios {
        
        private System.Nullable<decimal> preTaxMarginField;
        
        private System.Nullable<decimal> netWorkingCapitalField;
        
        private System.Nullable<decimal> gearingRatioField;
        
        private System.Nullable<decimal> equityField;
        
        private System.Nullable<decimal> creditorDaysField;
        
        private System.Nullable<decimal> debtorDaysField;
        
        private System.Nullable<decimal> liquidityField;
        
        private System.Nullable<decimal> returnOnCapitalEmployedField;
        
        private System.Nullable<decimal> returnOnAssetsEmployedField;
        
        private System.Nullable<decimal> currentRatioField;
        
        private System.Nullable<decimal> totalDebtRatioField;
        
        private System.Nullable<decimal> stockTurnoverRatioField;
        
        private System.Nullable<decimal> returnOnNetAssetsEmployedField;
        
        private System.Nullable<decimal> currentDebtRatioField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> PreTaxMargin {
            get {
                return this.preTaxMarginField;
            }
            set {
                this.preTaxMarginField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> NetWorkingCapital {
            get {
                return this.netWorkingCapitalField;
            }
            set {
                this.netWorkingCapitalField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> GearingRatio {
            get {
                return this.gearingRatioField;
            }
            set {
                this.gearingRatioField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> Equity {
            get {
                return this.equityField;
            }
            set {
                this.equityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> CreditorDays {
            get {
                return this.creditorDaysField;
            }
            set {
                this.creditorDaysField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> DebtorDays {
            get {
                return this.debtorDaysField;
            }
            set {
                this.debtorDaysField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> Liquidity {
            get {
                return this.liquidityField;
            }
            set {
                this.liquidityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> ReturnOnCapitalEmployed {
            get {
                return this.returnOnCapitalEmployedField;
            }
            set {
                this.returnOnCapitalEmployedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> ReturnOnAssetsEmployed {
            get {
                return this.returnOnAssetsEmployedField;
            }
            set {
                this.returnOnAssetsEmployedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> CurrentRatio {
            get {
                return this.currentRatioField;
            }
            set {
                this.currentRatioField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> TotalDebtRatio {
            get {
                return this.totalDebtRatioField;
            }
            set {
                this.totalDebtRatioField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> StockTurnoverRatio {
            get {
                return this.stockTurnoverRatioField;
            }
            set {
                this.stockTurnoverRatioField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> ReturnOnNetAssetsEmployed {
            get {
                return this.returnOnNetAssetsEmployedField;
            }
            set {
                this.returnOnNetAssetsEmployedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> CurrentDebtRatio {
            get {
                return this.currentDebtRatioField;
            }
            set {
                this.currentDebtRatioField = value;
            }
        }
    }
}
