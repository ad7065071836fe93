namespace CcmSoapServiceReference;

// Message contracts of the CCMSoap operations: each wraps its body data contract in the
// SOAP body element named after the operation (request) or the operation plus "Response".

#pragma warning disable 1591

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class CardLabelChangedRequest
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="CardLabelChanged", Namespace="http://syvavex.com/", Order=0)]
    public CardLabelChangedRequestBody Body;
    
    public CardLabelChangedRequest()
    {
    }
    
    public CardLabelChangedRequest(CardLabelChangedRequestBody Body)
    {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class CardLabelChangedResponse
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="CardLabelChangedResponse", Namespace="http://syvavex.com/", Order=0)]
    public CardLabelChangedResponseBody Body;
    
    public CardLabelChangedResponse()
    {
    }
    
    public CardLabelChangedResponse(CardLabelChangedResponseBody Body)
    {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class ContainerCreatedRequest
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="ContainerCreated", Namespace="http://syvavex.com/", Order=0)]
    public ContainerCreatedRequestBody Body;
    
    public ContainerCreatedRequest()
    {
    }
    
    public ContainerCreatedRequest(ContainerCreatedRequestBody Body)
    {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class ContainerCreatedResponse
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="ContainerCreatedResponse", Namespace="http://syvavex.com/", Order=0)]
    public ContainerCreatedResponseBody Body;
    
    public ContainerCreatedResponse()
    {
    }
    
    public ContainerCreatedResponse(ContainerCreatedResponseBody Body)
    {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class CertificateImportedRequest
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="CertificateImported", Namespace="http://syvavex.com/", Order=0)]
    public CertificateImportedRequestBody Body;
    
    public CertificateImportedRequest()
    {
    }
    
    public CertificateImportedRequest(CertificateImportedRequestBody Body)
    {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class CertificateImportedResponse
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="CertificateImportedResponse", Namespace="http://syvavex.com/", Order=0)]
    public CertificateImportedResponseBody Body;
    
    public CertificateImportedResponse()
    {
    }
    
    public CertificateImportedResponse(CertificateImportedResponseBody Body)
    {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class CertificateDeletedRequest
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="CertificateDeleted", Namespace="http://syvavex.com/", Order=0)]
    public CertificateDeletedRequestBody Body;
    
    public CertificateDeletedRequest()
    {
    }
    
    public CertificateDeletedRequest(CertificateDeletedRequestBody Body)
    {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class CertificateDeletedResponse
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="CertificateDeletedResponse", Namespace="http://syvavex.com/", Order=0)]
    public CertificateDeletedResponseBody Body;
    
    public CertificateDeletedResponse()
    {
    }
    
    public CertificateDeletedResponse(CertificateDeletedResponseBody Body)
    {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class ContainerDeletedRequest
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="ContainerDeleted", Namespace="http://syvavex.com/", Order=0)]
    public ContainerDeletedRequestBody Body;
    
    public ContainerDeletedRequest()
    {
    }
    
    public ContainerDeletedRequest(ContainerDeletedRequestBody Body)
    {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class ContainerDeletedResponse
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="ContainerDeletedResponse", Namespace="http://syvavex.com/", Order=0)]
    public ContainerDeletedResponseBody Body;
    
    public ContainerDeletedResponse()
    {
    }
    
    public ContainerDeletedResponse(ContainerDeletedResponseBody Body)
    {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class KeyLabelChangedRequest
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="KeyLabelChanged", Namespace="http://syvavex.com/", Order=0)]
    public KeyLabelChangedRequestBody Body;
    
    public KeyLabelChangedRequest()
    {
    }
    
    public KeyLabelChangedRequest(KeyLabelChangedRequestBody Body)
    {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class KeyLabelChangedResponse
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="KeyLabelChangedResponse", Namespace="http://syvavex.com/", Order=0)]
    public KeyLabelChangedResponseBody Body;
    
    public KeyLabelChangedResponse()
    {
    }
    
    public KeyLabelChangedResponse(KeyLabelChangedResponseBody Body)
    {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class KeyIDChangedRequest
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="KeyIDChanged", Namespace="http://syvavex.com/", Order=0)]
    public KeyIDChangedRequestBody Body;
    
    public KeyIDChangedRequest()
    {
    }
    
    public KeyIDChangedRequest(KeyIDChangedRequestBody Body)
    {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class KeyIDChangedResponse
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="KeyIDChangedResponse", Namespace="http://syvavex.com/", Order=0)]
    public KeyIDChangedResponseBody Body;
    
    public KeyIDChangedResponse()
    {
    }
    
    public KeyIDChangedResponse(KeyIDChangedResponseBody Body)
    {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class DataObjectImportedRequest
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="DataObjectImported", Namespace="http://syvavex.com/", Order=0)]
    public DataObjectImportedRequestBody Body;
    
    public DataObjectImportedRequest()
    {
    }
    
    public DataObjectImportedRequest(DataObjectImportedRequestBody Body)
    {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class DataObjectImportedResponse
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="DataObjectImportedResponse", Namespace="http://syvavex.com/", Order=0)]
    public DataObjectImportedResponseBody Body;
    
    public DataObjectImportedResponse()
    {
    }
    
    public DataObjectImportedResponse(DataObjectImportedResponseBody Body)
    {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class DataObjectDeletedRequest
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="DataObjectDeleted", Namespace="http://syvavex.com/", Order=0)]
    public DataObjectDeletedRequestBody Body;
    
    public DataObjectDeletedRequest()
    {
    }
    
    public DataObjectDeletedRequest(DataObjectDeletedRequestBody Body)
    {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class DataObjectDeletedResponse
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="DataObjectDeletedResponse", Namespace="http://syvavex.com/", Order=0)]
    public DataObjectDeletedResponseBody Body;
    
    public DataObjectDeletedResponse()
    {
    }
    
    public DataObjectDeletedResponse(DataObjectDeletedResponseBody Body)
    {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class DataObjectLabelChangedRequest
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="DataObjectLabelChanged", Namespace="http://syvavex.com/", Order=0)]
    public DataObjectLabelChangedRequestBody Body;
    
    public DataObjectLabelChangedRequest()
    {
    }
    
    public DataObjectLabelChangedRequest(DataObjectLabelChangedRequestBody Body)
    {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class DataObjectLabelChangedResponse
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="DataObjectLabelChangedResponse", Namespace="http://syvavex.com/", Order=0)]
    public DataObjectLabelChangedResponseBody Body;
    
    public DataObjectLabelChangedResponse()
    {
    }
    
    public DataObjectLabelChangedResponse(DataObjectLabelChangedResponseBody Body)
    {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class DataObjectIDChangedRequest
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="DataObjectIDChanged", Namespace="http://syvavex.com/", Order=0)]
    public DataObjectIDChangedRequestBody Body;
    
    public DataObjectIDChangedRequest()
    {
    }
    
    public DataObjectIDChangedRequest(DataObjectIDChangedRequestBody Body)
    {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class DataObjectIDChangedResponse
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="DataObjectIDChangedResponse", Namespace="http://syvavex.com/", Order=0)]
    public DataObjectIDChangedResponseBody Body;
    
    public DataObjectIDChangedResponse()
    {
    }
    
    public DataObjectIDChangedResponse(DataObjectIDChangedResponseBody Body)
    {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class CardSynchronizedRequest
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="CardSynchronized", Namespace="http://syvavex.com/", Order=0)]
    public CardSynchronizedRequestBody Body;
    
    public CardSynchronizedRequest()
    {
    }
    
    public CardSynchronizedRequest(CardSynchronizedRequestBody Body)
    {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class CardSynchronizedResponse
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="CardSynchronizedResponse", Namespace="http://syvavex.com/", Order=0)]
    public CardSynchronizedResponseBody Body;
    
    public CardSynchronizedResponse()
    {
    }
    
    public CardSynchronizedResponse(CardSynchronizedResponseBody Body)
    {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class CardRecycledRequest
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="CardRecycled", Namespace="http://syvavex.com/", Order=0)]
    public CardRecycledRequestBody Body;
    
    public CardRecycledRequest()
    {
    }
    
    public CardRecycledRequest(CardRecycledRequestBody Body)
    {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class CardRecycledResponse
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="CardRecycledResponse", Namespace="http://syvavex.com/", Order=0)]
    public CardRecycledResponseBody Body;
    
    public CardRecycledResponse()
    {
    }
    
    public CardRecycledResponse(CardRecycledResponseBody Body)
    {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class CCMTestRequest
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="CCMTest", Namespace="http://syvavex.com/", Order=0)]
    public CCMTestRequestBody Body;
    
    public CCMTestRequest()
    {
    }
    
    public CCMTestRequest(CCMTestRequestBody Body)
    {
        this.Body = Body;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public partial class CCMTestResponse
{
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="CCMTestResponse", Namespace="http://syvavex.com/", Order=0)]
    public CCMTestResponseBody Body;
    
    public CCMTestResponse()
    {
    }
    
    public CCMTestResponse(CCMTestResponseBody Body)
    {
        this.Body = Body;
    }
}

#pragma warning restore 1591
