namespace Vellavia.Crm.CompanyInformation.BusinessInformationWS {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.example/businessinfo")]
    public partial class RawPAFAddress {
        
        private string organisationField;
        
        private string departmentField;
        
        private uint addressKeyField;
        
        private uint organisationKeyField;
        
        private string postcodeTypeField;
        
        private uint buildingNumberField;
        
        private string subBuildingNameField;
        
        private string buildingNameField;
        
        private string dependentThoroughfareNameField;
        
        private string dependentThoroughfareDescField;
        
        private string thoroughfareNameField;
        
        private string thoroughfareDescField;
        
        private string doubleDependentLocalityField;
        
        private string dependentLocalityField;
        
        private string localityField;
        
        private string postcodeField;
        
        private string dpsField;
        
        private string poBoxField;
        
        private string postalCountyField;
        
        private string traditionalCountyField;
        
        private string administrativeCountyField;
        
        public string Organisation {
            get {
                return this.organisationField;
            }
            set {
                this.organisationField = value;
            }
        }
        
        public string Department {
            get {
                return this.departmentField;
            }
            set {
                this.departmentField = value;
            }
        }
        
        public uint AddressKey {
            get {
                return this.addressKeyField;
            }
            set {
                this.addressKeyField = value;
            }
        }
        
        public uint OrganisationKey {
            get {
                return this.organisationKeyField;
            }
            set {
                this.organisationKeyField = value;
            }
        }
        
        public string PostcodeType {
            get {
                return this.postcodeTypeField;
            }
            set {
                this.postcodeTypeField = value;
            }
        }
        
        public uint BuildingNumber {
            get {
                return this.buildingNumberField;
            }
            set {
                this.buildingNumberField = value;
            }
        }
        
        public string SubBuildingName {
            get {
                return this.subBuildingNameField;
            }
            set {
                this.subBuildingNameField = value;
            }
        }
        
        public string BuildingName {
            get {
                return this.buildingNameField;
            }
            set {
                this.buildingNameField = value;
            }
        }
        
        public string DependentThoroughfareName {
            get {
                return this.dependentThoroughfareNameField;
            }
            set {
                this.dependentThoroughfareNameField = value;
            }
        }
        
        public string DependentThoroughfareDesc {
            get {
                return this.dependentThoroughfareDescField;
            }
            set {
                this.dependentThoroughfareDescField = value;
            }
        }
        
        public string ThoroughfareName {
            get {
                return this.thoroughfareNameField;
            }
            set {
                this.thoroughfareNameField = value;
            }
        }
        
        public string ThoroughfareDesc {
            get {
                return this.thoroughfareDescField;
            }
            set {
                this.thoroughfareDescField = value;
            }
        }
        
        public string DoubleDependentLocality {
            get {
                return this.doubleDependentLocalityField;
            }
            set {
                this.doubleDependentLocalityField = value;
            }
        }
        
        public string DependentLocality {
            get {
                return this.dependentLocalityField;
            }
            set {
                this.dependentLocalityField = value;
            }
        }
        
        public string Locality {
            get {
                return this.localityField;
            }
            set {
                this.localityField = value;
            }
        }
        
        public string Postcode {
            get {
                return this.postcodeField;
            }
            set {
                this.postcodeField = value;
            }
        }
        
        public string Dps {
            get {
                return this.dpsField;
            }
            set {
                this.dpsField = value;
            }
        }
        
        public string PoBox {
            get {
                return this.poBoxField;
            }
            set {
                this.poBoxField = value;
            }
        }
        
        public string PostalCounty {
            get {
                return this.postalCountyField;
            }
            set {
                this.postalCountyField = value;
            }
        }
        
        public string TraditionalCounty {
            get {
                return this.traditionalCountyField;
            }
            set {
                this.traditionalCountyField = value;
            }
        }
        
        public string AdministrativeCounty {
            get {
                return this.administrativeCountyField;
            }
            set {
                this.administrativeCountyField = value;
            }
        }
    }
}
