namespace NiisCore.SmsBrandname {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.ServiceModel;
    using System.ComponentModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1038.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://impl.bulkSms.ws/")]
    public class reportHourBO : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string cpAliasField;

        private string cpCodeField;

        private long cpIdField;

        private bool cpIdFieldSpecified;

        private string messageField;

        private long mtErrorField;

        private bool mtErrorFieldSpecified;

        private long mtErrorAliasField;

        private bool mtErrorAliasFieldSpecified;

        private long mtFailureField;

        private bool mtFailureFieldSpecified;

        private long mtSentField;

        private bool mtSentFieldSpecified;

        private long mtSentOutField;

        private bool mtSentOutFieldSpecified;

        private long mtSentVtField;

        private bool mtSentVtFieldSpecified;

        private string reportHourField;

        private long reportHourIdField;

        private bool reportHourIdFieldSpecified;

        private long resultField;

        private bool resultFieldSpecified;

        private long smsSentField;

        private bool smsSentFieldSpecified;

        private long smsSentOutField;

        private bool smsSentOutFieldSpecified;

        private long smsSentVtField;

        private bool smsSentVtFieldSpecified;

        private long sumMTField;

        private bool sumMTFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public string cpAlias {
            get {
                return this.cpAliasField;
            }
            set {
                this.cpAliasField = value;
                this.RaisePropertyChanged("cpAlias");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public string cpCode {
            get {
                return this.cpCodeField;
            }
            set {
                this.cpCodeField = value;
                this.RaisePropertyChanged("cpCode");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=2)]
        public long cpId {
            get {
                return this.cpIdField;
            }
            set {
                this.cpIdField = value;
                this.RaisePropertyChanged("cpId");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool cpIdSpecified {
            get {
                return this.cpIdFieldSpecified;
            }
            set {
                this.cpIdFieldSpecified = value;
                this.RaisePropertyChanged("cpIdSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=3)]
        public string message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
                this.RaisePropertyChanged("message");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=4)]
        public long mtError {
            get {
                return this.mtErrorField;
            }
            set {
                this.mtErrorField = value;
                this.RaisePropertyChanged("mtError");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool mtErrorSpecified {
            get {
                return this.mtErrorFieldSpecified;
            }
            set {
                this.mtErrorFieldSpecified = value;
                this.RaisePropertyChanged("mtErrorSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=5)]
        public long mtErrorAlias {
            get {
                return this.mtErrorAliasField;
            }
            set {
                this.mtErrorAliasField = value;
                this.RaisePropertyChanged("mtErrorAlias");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool mtErrorAliasSpecified {
            get {
                return this.mtErrorAliasFieldSpecified;
            }
            set {
                this.mtErrorAliasFieldSpecified = value;
                this.RaisePropertyChanged("mtErrorAliasSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=6)]
        public long mtFailure {
            get {
                return this.mtFailureField;
            }
            set {
                this.mtFailureField = value;
                this.RaisePropertyChanged("mtFailure");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool mtFailureSpecified {
            get {
                return this.mtFailureFieldSpecified;
            }
            set {
                this.mtFailureFieldSpecified = value;
                this.RaisePropertyChanged("mtFailureSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=7)]
        public long mtSent {
            get {
                return this.mtSentField;
            }
            set {
                this.mtSentField = value;
                this.RaisePropertyChanged("mtSent");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool mtSentSpecified {
            get {
                return this.mtSentFieldSpecified;
            }
            set {
                this.mtSentFieldSpecified = value;
                this.RaisePropertyChanged("mtSentSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=8)]
        public long mtSentOut {
            get {
                return this.mtSentOutField;
            }
            set {
                this.mtSentOutField = value;
                this.RaisePropertyChanged("mtSentOut");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool mtSentOutSpecified {
            get {
                return this.mtSentOutFieldSpecified;
            }
            set {
                this.mtSentOutFieldSpecified = value;
                this.RaisePropertyChanged("mtSentOutSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=9)]
        public long mtSentVt {
            get {
                return this.mtSentVtField;
            }
            set {
                this.mtSentVtField = value;
                this.RaisePropertyChanged("mtSentVt");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool mtSentVtSpecified {
            get {
                return this.mtSentVtFieldSpecified;
            }
            set {
                this.mtSentVtFieldSpecified = value;
                this.RaisePropertyChanged("mtSentVtSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=10)]
        public string reportHour {
            get {
                return this.reportHourField;
            }
            set {
                this.reportHourField = value;
                this.RaisePropertyChanged("reportHour");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=11)]
        public long reportHourId {
            get {
                return this.reportHourIdField;
            }
            set {
                this.reportHourIdField = value;
                this.RaisePropertyChanged("reportHourId");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool reportHourIdSpecified {
            get {
                return this.reportHourIdFieldSpecified;
            }
            set {
                this.reportHourIdFieldSpecified = value;
                this.RaisePropertyChanged("reportHourIdSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=12)]
        public long result {
            get {
                return this.resultField;
            }
            set {
                this.resultField = value;
                this.RaisePropertyChanged("result");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool resultSpecified {
            get {
                return this.resultFieldSpecified;
            }
            set {
                this.resultFieldSpecified = value;
                this.RaisePropertyChanged("resultSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=13)]
        public long smsSent {
            get {
                return this.smsSentField;
            }
            set {
                this.smsSentField = value;
                this.RaisePropertyChanged("smsSent");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool smsSentSpecified {
            get {
                return this.smsSentFieldSpecified;
            }
            set {
                this.smsSentFieldSpecified = value;
                this.RaisePropertyChanged("smsSentSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=14)]
        public long smsSentOut {
            get {
                return this.smsSentOutField;
            }
            set {
                this.smsSentOutField = value;
                this.RaisePropertyChanged("smsSentOut");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool smsSentOutSpecified {
            get {
                return this.smsSentOutFieldSpecified;
            }
            set {
                this.smsSentOutFieldSpecified = value;
                this.RaisePropertyChanged("smsSentOutSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=15)]
        public long smsSentVt {
            get {
                return this.smsSentVtField;
            }
            set {
                this.smsSentVtField = value;
                this.RaisePropertyChanged("smsSentVt");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool smsSentVtSpecified {
            get {
                return this.smsSentVtFieldSpecified;
            }
            set {
                this.smsSentVtFieldSpecified = value;
                this.RaisePropertyChanged("smsSentVtSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=16)]
        public long sumMT {
            get {
                return this.sumMTField;
            }
            set {
                this.sumMTField = value;
                this.RaisePropertyChanged("sumMT");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool sumMTSpecified {
            get {
                return this.sumMTFieldSpecified;
            }
            set {
                this.sumMTFieldSpecified = value;
                this.RaisePropertyChanged("sumMTSpecified");
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <remarks/>
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1038.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://impl.bulkSms.ws/")]
    public class result : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string messageField;

        private long result1Field;

        private bool result1FieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public string message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
                this.RaisePropertyChanged("message");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("result", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public long result1 {
            get {
                return this.result1Field;
            }
            set {
                this.result1Field = value;
                this.RaisePropertyChanged("result1");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool result1Specified {
            get {
                return this.result1FieldSpecified;
            }
            set {
                this.result1FieldSpecified = value;
                this.RaisePropertyChanged("result1Specified");
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <remarks/>
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
