namespace Vellavia.Crm.CompanyInformation.BusinessInformationWS {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.example/businessinfo")]
    public partial class CapitalReserves {
        
        private System.Nullable<decimal> paidUpEquityField;
        
        private System.Nullable<decimal> profitLossReserveField;
        
        private System.Nullable<decimal> sundryReservesField;
        
        private System.Nullable<decimal> revaluationReserveField;
        
        private System.Nullable<decimal> reservesField;
        
        private System.Nullable<decimal> netWorthField;
        
        private System.Nullable<decimal> shareholderFundsField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> PaidUpEquity {
            get {
                return this.paidUpEquityField;
            }
            set {
                this.paidUpEquityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> ProfitLossReserve {
            get {
                return this.profitLossReserveField;
            }
            set {
                this.profitLossReserveField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> SundryReserves {
            get {
                return this.sundryReservesField;
            }
            set {
                this.sundryReservesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> RevaluationReserve {
            get {
                return this.revaluationReserveField;
            }
            set {
                this.revaluationReserveField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> Reserves {
            get {
                return this.reservesField;
            }
            set {
                this.reservesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> NetWorth {
            get {
                return this.netWorthField;
            }
            set {
                this.netWorthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> ShareholderFunds {
            get {
                return this.shareholderFundsField;
            }
            set {
                this.shareholderFundsField = value;
            }
        }
    }
}
