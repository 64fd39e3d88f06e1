using Vellavia.Crm.CompanyInformation.BusinessInformationWS;
namespace Vellavia.Crm.CompanyInformation.LeadCaptureWS {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.leadcapture.example/integr8")]
    public partial class Miscellaneous {
        
        private decimal? netCashFlowFromOperationsField;
        
        private decimal? netCashFlowBeforeFinancingField;
        
        private decimal? netCashFlowFromFinancingField;
        
        private bool? contingentLiabilityField;
        
        private decimal? capitalEmployedField;
        
        private int? employeesField;
        
        private string auditorsField;

        private string auditQualificationField;

        private string bankersField;

        private string bankBranchCodeField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? NetCashFlowFromOperations {
            get {
                return this.netCashFlowFromOperationsField;
            }
            set {
                this.netCashFlowFromOperationsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? NetCashFlowBeforeFinancing {
            get {
                return this.netCashFlowBeforeFinancingField;
            }
            set {
                this.netCashFlowBeforeFinancingField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? NetCashFlowFromFinancing {
            get {
                return this.netCashFlowFromFinancingField;
            }
            set {
                this.netCashFlowFromFinancingField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public bool? ContingentLiability {
            get {
                return this.contingentLiabilityField;
            }
            set {
                this.contingentLiabilityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? CapitalEmployed {
            get {
                return this.capitalEmployedField;
            }
            set {
                this.capitalEmployedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public int? Employees {
            get {
                return this.employeesField;
            }
            set {
                this.employeesField = value;
            }
        }

        /// <remarks/>
        public string Auditors {
            get {
                return this.auditorsField;
            }
            set {
                this.auditorsField = value;
            }
        }
        
        /// <remarks/>
        public string AuditQualification {
            get {
                return this.auditQualificationField;
            }
            set {
                this.auditQualificationField = value;
            }
        }
        
        /// <remarks/>
        public string Bankers {
            get {
                return this.bankersField;
            }
            set {
                this.bankersField = value;
            }
        }
        
        /// <remarks/>
        public string BankBranchCode {
            get {
                return this.bankBranchCodeField;
            }
            set {
                this.bankBranchCodeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.leadcapture.example/integr8")]
    public partial class CapitalReserves {
        
        private decimal? paidUpEquityField;
        
        private decimal? profitLossReserveField;
        
        private decimal? sundryReservesField;
        
        private decimal? revaluationReserveField;
        
        private decimal? reservesField;
        
        private decimal? netWorthField;
        
        private decimal? shareholderFundsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? PaidUpEquity {
            get {
                return this.paidUpEquityField;
            }
            set {
                this.paidUpEquityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? ProfitLossReserve {
            get {
                return this.profitLossReserveField;
            }
            set {
                this.profitLossReserveField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? SundryReserves {
            get {
                return this.sundryReservesField;
            }
            set {
                this.sundryReservesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? RevaluationReserve {
            get {
                return this.revaluationReserveField;
            }
            set {
                this.revaluationReserveField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? Reserves {
            get {
                return this.reservesField;
            }
            set {
                this.reservesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? NetWorth {
            get {
                return this.netWorthField;
            }
            set {
                this.netWorthField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? ShareholderFunds {
            get {
                return this.shareholderFundsField;
            }
            set {
                this.shareholderFundsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.leadcapture.example/integr8")]
    public partial class BalanceSheet {
        
        private decimal? tangibleAssetsField;
        
        private decimal? intangibleAssetsField;
        
        private decimal? fixedAssetsField;
        
        private decimal? currentAssetsField;
        
        private decimal? tradeDebtorsField;
        
        private decimal? stockField;
        
        private decimal? cashField;
        
        private decimal? otherCurrentAssetsField;
        
        private decimal? increaseInCashField;
        
        private decimal? miscellaneousCurrentAssetsField;
        
        private decimal? totalAssetsField;
        
        private decimal? currentLiabilitiesField;
        
        private decimal? tradeCreditorsField;
        
        private decimal? overdraftField;
        
        private decimal? otherShortTermFinanceField;
        
        private decimal? miscellaneousCurrentLiabilitiesField;
        
        private decimal? otherLongTermFinanceField;
        
        private decimal? longTermLiabilitiesField;
        
        private decimal? overdraftLongTermLiabilitiesField;
        
        private decimal? liabilitiesField;
        
        private decimal? netAssetsField;
        
        private decimal? workingCapitalField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? TangibleAssets {
            get {
                return this.tangibleAssetsField;
            }
            set {
                this.tangibleAssetsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? IntangibleAssets {
            get {
                return this.intangibleAssetsField;
            }
            set {
                this.intangibleAssetsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? FixedAssets {
            get {
                return this.fixedAssetsField;
            }
            set {
                this.fixedAssetsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? CurrentAssets {
            get {
                return this.currentAssetsField;
            }
            set {
                this.currentAssetsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? TradeDebtors {
            get {
                return this.tradeDebtorsField;
            }
            set {
                this.tradeDebtorsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? Stock {
            get {
                return this.stockField;
            }
            set {
                this.stockField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? Cash {
            get {
                return this.cashField;
            }
            set {
                this.cashField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? OtherCurrentAssets {
            get {
                return this.otherCurrentAssetsField;
            }
            set {
                this.otherCurrentAssetsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? IncreaseInCash {
            get {
                return this.increaseInCashField;
            }
            set {
                this.increaseInCashField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? MiscellaneousCurrentAssets {
            get {
                return this.miscellaneousCurrentAssetsField;
            }
            set {
                this.miscellaneousCurrentAssetsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? TotalAssets {
            get {
                return this.totalAssetsField;
            }
            set {
                this.totalAssetsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? CurrentLiabilities {
            get {
                return this.currentLiabilitiesField;
            }
            set {
                this.currentLiabilitiesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? TradeCreditors {
            get {
                return this.tradeCreditorsField;
            }
            set {
                this.tradeCreditorsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? Overdraft {
            get {
                return this.overdraftField;
            }
            set {
                this.overdraftField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? OtherShortTermFinance {
            get {
                return this.otherShortTermFinanceField;
            }
            set {
                this.otherShortTermFinanceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? MiscellaneousCurrentLiabilities {
            get {
                return this.miscellaneousCurrentLiabilitiesField;
            }
            set {
                this.miscellaneousCurrentLiabilitiesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? OtherLongTermFinance {
            get {
                return this.otherLongTermFinanceField;
            }
            set {
                this.otherLongTermFinanceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? LongTermLiabilities {
            get {
                return this.longTermLiabilitiesField;
            }
            set {
                this.longTermLiabilitiesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? OverdraftLongTermLiabilities {
            get {
                return this.overdraftLongTermLiabilitiesField;
            }
            set {
                this.overdraftLongTermLiabilitiesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? Liabilities {
            get {
                return this.liabilitiesField;
            }
            set {
                this.liabilitiesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? NetAssets {
            get {
                return this.netAssetsField;
            }
            set {
                this.netAssetsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? WorkingCapital {
            get {
                return this.workingCapitalField;
            }
            set {
                this.workingCapitalField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.leadcapture.example/integr8")]
    public partial class ProfitAndLoss {
        
        private bool consolidatedAccountsField;
        
        private decimal? turnoverField;
        
        private decimal? exportField;
        
        private decimal? costOfSalesField;
        
        private decimal? grossProfitField;
        
        private decimal? directorsEmolumentsField;
        
        private decimal? operatingProfitsField;
        
        private decimal? depreciationField;
        
        private decimal? auditFeesField;
        
        private decimal? interestPaymentsField;
        
        private decimal? preTaxField;
        
        private decimal? taxationField;
        
        private decimal? postTaxField;
        
        private decimal? dividendsPayableField;
        
        private decimal? retainedProfitsField;
        
        private decimal? wagesSalariesField;
        
        /// <remarks/>
        public bool ConsolidatedAccounts {
            get {
                return this.consolidatedAccountsField;
            }
            set {
                this.consolidatedAccountsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? Turnover {
            get {
                return this.turnoverField;
            }
            set {
                this.turnoverField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? Export {
            get {
                return this.exportField;
            }
            set {
                this.exportField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? CostOfSales {
            get {
                return this.costOfSalesField;
            }
            set {
                this.costOfSalesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? GrossProfit {
            get {
                return this.grossProfitField;
            }
            set {
                this.grossProfitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? DirectorsEmoluments {
            get {
                return this.directorsEmolumentsField;
            }
            set {
                this.directorsEmolumentsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? OperatingProfits {
            get {
                return this.operatingProfitsField;
            }
            set {
                this.operatingProfitsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? Depreciation {
            get {
                return this.depreciationField;
            }
            set {
                this.depreciationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? AuditFees {
            get {
                return this.auditFeesField;
            }
            set {
                this.auditFeesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? InterestPayments {
            get {
                return this.interestPaymentsField;
            }
            set {
                this.interestPaymentsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? PreTax {
            get {
                return this.preTaxField;
            }
            set {
                this.preTaxField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? Taxation {
            get {
                return this.taxationField;
            }
            set {
                this.taxationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? PostTax {
            get {
                return this.postTaxField;
            }
            set {
                this.postTaxField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? DividendsPayable {
            get {
                return this.dividendsPayableField;
            }
            set {
                this.dividendsPayableField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? RetainedProfits {
            get {
                return this.retainedProfitsField;
            }
            set {
                this.retainedProfitsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public decimal? WagesSalaries {
            get {
                return this.wagesSalariesField;
            }
            set {
                this.wagesSalariesField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.leadcapture.example/integr8")]
    public partial class Period {
        
        private System.DateTime fromDateField;
        
        private System.DateTime toDateField;
        
        private int monthsField;
        
        private string currencyField;

        /// <remarks/>
        public System.DateTime FromDate {
            get {
                return this.fromDateField;
            }
            set {
                this.fromDateField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime ToDate {
            get {
                return this.toDateField;
            }
            set {
                this.toDateField = value;
            }
        }
        
        /// <remarks/>
        public int Months {
            get {
                return this.monthsField;
            }
            set {
                this.monthsField = value;
            }
        }

        /// <remarks/>
        public string Currency {
            get {
                return this.currencyField;
            }
            set {
                this.currencyField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.leadcapture.example/integr8")]
    public partial class FinancialDetails {
        
        private Period periodField;
        
        private ProfitAndLoss profitAndLossField;
        
        private BalanceSheet balanceSheetField;
        
        private CapitalReserves capitalReservesField;
        
        private Miscellaneous miscellaneousField;
        
        private Ratios ratiosField;
        
        /// <remarks/>
        public Period Period {
            get {
                return this.periodField;
            }
            set {
                this.periodField = value;
            }
        }
        
        /// <remarks/>
        public ProfitAndLoss ProfitAndLoss {
            get {
                return this.profitAndLossField;
            }
            set {
                this.profitAndLossField = value;
            }
        }
        
        /// <remarks/>
        public BalanceSheet BalanceSheet {
            get {
                return this.balanceSheetField;
            }
            set {
                this.balanceSheetField = value;
            }
        }
        
        /// <remarks/>
        public CapitalReserves CapitalReserves {
            get {
                return this.capitalReservesField;
            }
            set {
                this.capitalReservesField = value;
            }
        }
        
        /// <remarks/>
        public Miscellaneous Miscellaneous {
            get {
                return this.miscellaneousField;
            }
            set {
                this.miscellaneousField = value;
            }
        }
        
        /// <remarks/>
        public Ratios Ratios {
            get {
                return this.ratiosField;
            }
            set {
                this.ratiosField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.leadcapture.example/integr8")]
    public partial class StatusHistory {
        
        private System.DateTime dateField;
        
        private string textField;
        
        /// <remarks/>
        public System.DateTime Date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
            }
        }

        /// <remarks/>
        public string Text {
            get {
                return this.textField;
            }
            set {
                this.textField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.leadcapture.example/integr8")]
    public partial class CcjSummary {
        
        private decimal valueField;
        
        private int numberField;
        
        private System.DateTime fromDateField;
        
        private System.DateTime toDateField;
        
        private int numberOfWritsField;
        
        /// <remarks/>
        public decimal Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        /// <remarks/>
        public int Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime FromDate {
            get {
                return this.fromDateField;
            }
            set {
                this.fromDateField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime ToDate {
            get {
                return this.toDateField;
            }
            set {
                this.toDateField = value;
            }
        }
        
        /// <remarks/>
        public int NumberOfWrits {
            get {
                return this.numberOfWritsField;
            }
            set {
                this.numberOfWritsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.leadcapture.example/integr8")]
    public partial class RecordOfPayment {
        
        private string caseNumberField;
        
        private System.DateTime dateField;
        
        private System.Nullable<System.DateTime> paidDateField;
        
        private string courtField;
        
        private string statusField;
        
        private System.Nullable<decimal> amountField;
        
        private string incomingRecordDetailsField;
        
        private bool exactField;
        
        private string ccjTypeField;

        /// <remarks/>
        public string CaseNumber {
            get {
                return this.caseNumberField;
            }
            set {
                this.caseNumberField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime Date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> PaidDate {
            get {
                return this.paidDateField;
            }
            set {
                this.paidDateField = value;
            }
        }
        
        /// <remarks/>
        public string Court {
            get {
                return this.courtField;
            }
            set {
                this.courtField = value;
            }
        }
        
        /// <remarks/>
        public string Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<decimal> Amount {
            get {
                return this.amountField;
            }
            set {
                this.amountField = value;
            }
        }
        
        /// <remarks/>
        public string IncomingRecordDetails {
            get {
                return this.incomingRecordDetailsField;
            }
            set {
                this.incomingRecordDetailsField = value;
            }
        }
        
        /// <remarks/>
        public bool Exact {
            get {
                return this.exactField;
            }
            set {
                this.exactField = value;
            }
        }
        
        /// <remarks/>
        public string CcjType {
            get {
                return this.ccjTypeField;
            }
            set {
                this.ccjTypeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.leadcapture.example/integr8")]
    public partial class PreviousName {
        
        private System.DateTime dateField;
        
        private string nameField;
        
        /// <remarks/>
        public System.DateTime Date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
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
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.leadcapture.example/integr8")]
    public partial class Limit {
        
        private System.DateTime dateField;
        
        private decimal monthlyLimitField;
        
        /// <remarks/>
        public System.DateTime Date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
            }
        }
        
        /// <remarks/>
        public decimal MonthlyLimit {
            get {
                return this.monthlyLimitField;
            }
            set {
                this.monthlyLimitField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.leadcapture.example/integr8")]
    public partial class Rating {
        
        private System.DateTime dateField;
        
        private int scoreField;
        
        private string descriptionField;
        
        /// <remarks/>
        public System.DateTime Date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
            }
        }
        
        /// <remarks/>
        public int Score {
            get {
                return this.scoreField;
            }
            set {
                this.scoreField = value;
            }
        }

        /// <remarks/>
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
    }
}
