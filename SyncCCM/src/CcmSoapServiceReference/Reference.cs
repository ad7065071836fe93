#pragma warning disable 1591

namespace CcmSoapServiceReference {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CCM_Card", Namespace="http://monetplus.com/")]
    public class CCM_Card {
        
        private string CLNField;
        
        private string LabelField;

        private Container[] ContainersField;
        
        private DataObject[] DataObjectsField;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string CLN {
            get {
                return this.CLNField;
            }
            set {
                this.CLNField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string Label {
            get {
                return this.LabelField;
            }
            set {
                this.LabelField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public Container[] Containers {
            get {
                return this.ContainersField;
            }
            set {
                this.ContainersField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public DataObject[] DataObjects {
            get {
                return this.DataObjectsField;
            }
            set {
                this.DataObjectsField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Container", Namespace="http://monetplus.com/")]
    public class Container {
        
        private short ContainerNumberField;
        
        private string ContainerNameField;

        private string PrivateKeyLabelField;
        
        private string PublicKeyLabelField;
        
        private string CertificateLabelField;
        
        private byte[] CMSCertificateField;
        
        private byte[] PrivateKeyIDField;
        
        private byte[] PublicKeyIDField;
        
        private byte[] CertificateIDField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public short ContainerNumber {
            get {
                return this.ContainerNumberField;
            }
            set {
                this.ContainerNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string ContainerName {
            get {
                return this.ContainerNameField;
            }
            set {
                this.ContainerNameField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string PrivateKeyLabel {
            get {
                return this.PrivateKeyLabelField;
            }
            set {
                this.PrivateKeyLabelField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string PublicKeyLabel {
            get {
                return this.PublicKeyLabelField;
            }
            set {
                this.PublicKeyLabelField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string CertificateLabel {
            get {
                return this.CertificateLabelField;
            }
            set {
                this.CertificateLabelField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public byte[] CMSCertificate {
            get {
                return this.CMSCertificateField;
            }
            set {
                this.CMSCertificateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=6)]
        public byte[] PrivateKeyID {
            get {
                return this.PrivateKeyIDField;
            }
            set {
                this.PrivateKeyIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=7)]
        public byte[] PublicKeyID {
            get {
                return this.PublicKeyIDField;
            }
            set {
                this.PublicKeyIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=8)]
        public byte[] CertificateID {
            get {
                return this.CertificateIDField;
            }
            set {
                this.CertificateIDField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name="DataObject", Namespace="http://monetplus.com/")]
    public class DataObject {
        
        private short ObjectNumberField;
        
        private short IsProtectedField;
        
        private int SizeField;
        
        private string ApplicationNameField;
        
        private string LabelField;
        
        private byte[] ObjectValueField;
        
        private byte[] PKCS11IDValueField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public short ObjectNumber {
            get {
                return this.ObjectNumberField;
            }
            set {
                this.ObjectNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=1)]
        public short IsProtected {
            get {
                return this.IsProtectedField;
            }
            set {
                this.IsProtectedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public int Size {
            get {
                return this.SizeField;
            }
            set {
                this.SizeField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string ApplicationName {
            get {
                return this.ApplicationNameField;
            }
            set {
                this.ApplicationNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string Label {
            get {
                return this.LabelField;
            }
            set {
                this.LabelField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public byte[] ObjectValue {
            get {
                return this.ObjectValueField;
            }
            set {
                this.ObjectValueField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=6)]
        public byte[] PKCS11IDValue {
            get {
                return this.PKCS11IDValueField;
            }
            set {
                this.PKCS11IDValueField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://monetplus.com/")]
    public class CardLabelChangedRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string CLN;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Label;
        
        public CardLabelChangedRequestBody() {
        }
        
        public CardLabelChangedRequestBody(string CLN, string Label) {
            this.CLN = CLN;
            this.Label = Label;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://monetplus.com/")]
    public class CardLabelChangedResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int Error;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Message;
        
        public CardLabelChangedResponseBody() {
        }
        
        public CardLabelChangedResponseBody(int Error, string Message) {
            this.Error = Error;
            this.Message = Message;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://monetplus.com/")]
    public class ContainerCreatedRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string CLN;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string ContainerName;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public int ContainerNumber;
        
        public ContainerCreatedRequestBody() {
        }
        
        public ContainerCreatedRequestBody(string CLN, string ContainerName, int ContainerNumber) {
            this.CLN = CLN;
            this.ContainerName = ContainerName;
            this.ContainerNumber = ContainerNumber;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://monetplus.com/")]
    public class ContainerCreatedResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int Error;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Message;
        
        public ContainerCreatedResponseBody() {
        }
        
        public ContainerCreatedResponseBody(int Error, string Message) {
            this.Error = Error;
            this.Message = Message;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://monetplus.com/")]
    public class CertificateImportedRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string CLN;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string ContainerName;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public int ContainerNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public byte[] Certificate;
        
        public CertificateImportedRequestBody() {
        }
        
        public CertificateImportedRequestBody(string CLN, string ContainerName, int ContainerNumber, byte[] Certificate) {
            this.CLN = CLN;
            this.ContainerName = ContainerName;
            this.ContainerNumber = ContainerNumber;
            this.Certificate = Certificate;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://monetplus.com/")]
    public class CertificateImportedResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int Error;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Message;
        
        public CertificateImportedResponseBody() {
        }
        
        public CertificateImportedResponseBody(int Error, string Message) {
            this.Error = Error;
            this.Message = Message;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://monetplus.com/")]
    public class CertificateDeletedRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string CLN;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string ContainerName;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public int ContainerNumber;
        
        public CertificateDeletedRequestBody() {
        }
        
        public CertificateDeletedRequestBody(string CLN, string ContainerName, int ContainerNumber) {
            this.CLN = CLN;
            this.ContainerName = ContainerName;
            this.ContainerNumber = ContainerNumber;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://monetplus.com/")]
    public class CertificateDeletedResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int Error;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Message;
        
        public CertificateDeletedResponseBody() {
        }
        
        public CertificateDeletedResponseBody(int Error, string Message) {
            this.Error = Error;
            this.Message = Message;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://monetplus.com/")]
    public class ContainerDeletedRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string CLN;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string ContainerName;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public int ContainerNumber;
        
        public ContainerDeletedRequestBody() {
        }
        
        public ContainerDeletedRequestBody(string CLN, string ContainerName, int ContainerNumber) {
            this.CLN = CLN;
            this.ContainerName = ContainerName;
            this.ContainerNumber = ContainerNumber;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://monetplus.com/")]
    public class ContainerDeletedResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int Error;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Message;
        
        public ContainerDeletedResponseBody() {
        }
        
        public ContainerDeletedResponseBody(int Error, string Message) {
            this.Error = Error;
            this.Message = Message;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://monetplus.com/")]
    public class KeyLabelChangedRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string CLN;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string ContainerName;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public int ContainerNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public int ObjectType;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string Label;
        
        public KeyLabelChangedRequestBody() {
        }
        
        public KeyLabelChangedRequestBody(string CLN, string ContainerName, int ContainerNumber, int ObjectType, string Label) {
            this.CLN = CLN;
            this.ContainerName = ContainerName;
            this.ContainerNumber = ContainerNumber;
            this.ObjectType = ObjectType;
            this.Label = Label;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://monetplus.com/")]
    public class KeyLabelChangedResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int Error;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Message;
        
        public KeyLabelChangedResponseBody() {
        }
        
        public KeyLabelChangedResponseBody(int Error, string Message) {
            this.Error = Error;
            this.Message = Message;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://monetplus.com/")]
    public class KeyIDChangedRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string CLN;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string ContainerName;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public int ContainerNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public int ObjectType;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public byte[] ID;
        
        public KeyIDChangedRequestBody() {
        }
        
        public KeyIDChangedRequestBody(string CLN, string ContainerName, int ContainerNumber, int ObjectType, byte[] ID) {
            this.CLN = CLN;
            this.ContainerName = ContainerName;
            this.ContainerNumber = ContainerNumber;
            this.ObjectType = ObjectType;
            this.ID = ID;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://monetplus.com/")]
    public class KeyIDChangedResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int Error;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Message;
        
        public KeyIDChangedResponseBody() {
        }
        
        public KeyIDChangedResponseBody(int Error, string Message) {
            this.Error = Error;
            this.Message = Message;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://monetplus.com/")]
    public class DataObjectImportedRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string CLN;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int DataObjectNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public int DataObjectType;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public int Size;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public byte[] Value;
        
        public DataObjectImportedRequestBody() {
        }
        
        public DataObjectImportedRequestBody(string CLN, int DataObjectNumber, int DataObjectType, int Size, byte[] Value) {
            this.CLN = CLN;
            this.DataObjectNumber = DataObjectNumber;
            this.DataObjectType = DataObjectType;
            this.Size = Size;
            this.Value = Value;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://monetplus.com/")]
    public class DataObjectImportedResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int Error;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Message;
        
        public DataObjectImportedResponseBody() {
        }
        
        public DataObjectImportedResponseBody(int Error, string Message) {
            this.Error = Error;
            this.Message = Message;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://monetplus.com/")]
    public class DataObjectDeletedRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string CLN;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int DataObjectNumber;
        
        public DataObjectDeletedRequestBody() {
        }
        
        public DataObjectDeletedRequestBody(string CLN, int DataObjectNumber) {
            this.CLN = CLN;
            this.DataObjectNumber = DataObjectNumber;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="DataObjectDeletedResponseBody", Namespace="http://syvavex.com/")]
    public class DataObjectDeletedResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int Error;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Message;
        
        public DataObjectDeletedResponseBody() {
        }
        
        public DataObjectDeletedResponseBody(int Error, string Message) {
            this.Error = Error;
            this.Message = Message;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="DataObjectLabelChangedRequestBody", Namespace="http://syvavex.com/")]
    public class DataObjectLabelChangedRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string CLN;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int DataObjectNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public int LabelType;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Label;
        
        public DataObjectLabelChangedRequestBody() {
        }
        
        public DataObjectLabelChangedRequestBody(string CLN, int DataObjectNumber, int LabelType, string Label) {
            this.CLN = CLN;
            this.DataObjectNumber = DataObjectNumber;
            this.LabelType = LabelType;
            this.Label = Label;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="DataObjectLabelChangedResponseBody", Namespace="http://syvavex.com/")]
    public class DataObjectLabelChangedResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int Error;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Message;
        
        public DataObjectLabelChangedResponseBody() {
        }
        
        public DataObjectLabelChangedResponseBody(int Error, string Message) {
            this.Error = Error;
            this.Message = Message;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="DataObjectIDChangedRequestBody", Namespace="http://syvavex.com/")]
    public class DataObjectIDChangedRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string CLN;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int DataObjectNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public byte[] ID;
        
        public DataObjectIDChangedRequestBody() {
        }
        
        public DataObjectIDChangedRequestBody(string CLN, int DataObjectNumber, byte[] ID) {
            this.CLN = CLN;
            this.DataObjectNumber = DataObjectNumber;
            this.ID = ID;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="DataObjectIDChangedResponseBody", Namespace="http://syvavex.com/")]
    public class DataObjectIDChangedResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int Error;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Message;
        
        public DataObjectIDChangedResponseBody() {
        }
        
        public DataObjectIDChangedResponseBody(int Error, string Message) {
            this.Error = Error;
            this.Message = Message;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="CardSynchronizedRequestBody", Namespace="http://syvavex.com/")]
    public class CardSynchronizedRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public CCM_Card Card;
        
        public CardSynchronizedRequestBody() {
        }
        
        public CardSynchronizedRequestBody(CCM_Card Card) {
            this.Card = Card;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="CardSynchronizedResponseBody", Namespace="http://syvavex.com/")]
    public class CardSynchronizedResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int Error;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Message;
        
        public CardSynchronizedResponseBody() {
        }
        
        public CardSynchronizedResponseBody(int Error, string Message) {
            this.Error = Error;
            this.Message = Message;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="CardRecycledRequestBody", Namespace="http://syvavex.com/")]
    public class CardRecycledRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string CLN;
        
        public CardRecycledRequestBody() {
        }
        
        public CardRecycledRequestBody(string CLN) {
            this.CLN = CLN;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="CardRecycledResponseBody", Namespace="http://syvavex.com/")]
    public class CardRecycledResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int Error;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Message;
        
        public CardRecycledResponseBody() {
        }
        
        public CardRecycledResponseBody(int Error, string Message) {
            this.Error = Error;
            this.Message = Message;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="CCMTestRequestBody", Namespace="http://syvavex.com/")]
    public class CCMTestRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string CLN;
        
        public CCMTestRequestBody() {
        }
        
        public CCMTestRequestBody(string CLN) {
            this.CLN = CLN;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="CCMTestResponseBody", Namespace="http://syvavex.com/")]
    public class CCMTestResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int Error;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Message;
        
        public CCMTestResponseBody() {
        }
        
        public CCMTestResponseBody(int Error, string Message) {
            this.Error = Error;
            this.Message = Message;
        }
    }
}

#pragma warning restore 1591
