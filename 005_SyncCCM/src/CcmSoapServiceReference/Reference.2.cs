namespace CcmSoapServiceReference {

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
