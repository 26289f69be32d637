using System;

namespace RalreLin.Common.BorgWebService
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://telrovo.pl/wk.borg/")]
    public class ClientToken : Base
    {
        private string idField;
        private string licenceField;
        private long creationAllowedTimeDeviationTicksField;
        private string hardwareIdField;
        private string publicKeyField;
        private string signatureField;
        private string versionField;
        private System.DateTime creationDateUtcField;
        private System.DateTime expirationDateUtcField;

        [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
        public string Id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
                this.RaisePropertyChanged("Id");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
        public string Licence
        {
            get
            {
                return this.licenceField;
            }
            set
            {
                this.licenceField = value;
                this.RaisePropertyChanged("Licence");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 2)]
        public long CreationAllowedTimeDeviationTicks
        {
            get
            {
                return this.creationAllowedTimeDeviationTicksField;
            }
            set
            {
                this.creationAllowedTimeDeviationTicksField = value;
                this.RaisePropertyChanged("CreationAllowedTimeDeviationTicks");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 3)]
        public string HardwareId
        {
            get
            {
                return this.hardwareIdField;
            }
            set
            {
                this.hardwareIdField = value;
                this.RaisePropertyChanged("HardwareId");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 4)]
        public string PublicKey
        {
            get
            {
                return this.publicKeyField;
            }
            set
            {
                this.publicKeyField = value;
                this.RaisePropertyChanged("PublicKey");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 5)]
        public string Signature
        {
            get
            {
                return this.signatureField;
            }
            set
            {
                this.signatureField = value;
                this.RaisePropertyChanged("Signature");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 6)]
        public string Version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
                this.RaisePropertyChanged("Version");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 7)]
        public System.DateTime CreationDateUtc
        {
            get
            {
                return this.creationDateUtcField;
            }
            set
            {
                this.creationDateUtcField = value;
                this.RaisePropertyChanged("CreationDateUtc");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order = 8)]
        public System.DateTime ExpirationDateUtc
        {
            get
            {
                return this.expirationDateUtcField;
            }
            set
            {
                this.expirationDateUtcField = value;
                this.RaisePropertyChanged("ExpirationDateUtc");
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://telrovo.pl/wk.borg/")]
    public enum ClientTokenStatus
    {
        Valid = 0,
        InvalidSignature = 1,
        Expired = 2,
        PasswordHasChanged = 3,
        Invalid = 4,
        InvalidHardwareId = 5,
    }
}
