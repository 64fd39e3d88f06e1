namespace Vellavia.Crm.CompanyInformation.BusinessInformationWS {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.example/businessinfo")]
    public partial class Director {
        
        private Name nameField;
        
        private FormattedAddress addressField;
        
        private System.Nullable<System.DateTime> birthDateField;
        
        private string nationalityField;
        
        private string honoursField;
        
        private Directorship[] directorshipsField;
        
        public Name Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public FormattedAddress Address {
            get {
                return this.addressField;
            }
            set {
                this.addressField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> BirthDate {
            get {
                return this.birthDateField;
            }
            set {
                this.birthDateField = value;
            }
        }
        
        public string Nationality {
            get {
                return this.nationalityField;
            }
            set {
                this.nationalityField = value;
            }
        }
        
        public string Honours {
            get {
                return this.honoursField;
            }
            set {
                this.honoursField = value;
            }
        }
        
        public Directorship[] Directorships {
            get {
                return this.directorshipsField;
            }
            set {
                this.directorshipsField = value;
            }
        }
    }
}
