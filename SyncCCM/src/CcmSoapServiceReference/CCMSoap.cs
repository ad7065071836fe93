namespace CcmSoapServiceReference;

#pragma warning disable 1591

[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://syvavex.com/", ConfigurationName="CcmSoapServiceReference.CCMSoap")]
public interface CCMSoap
{
    
    // CODEGEN: Generating message contract since the wrapper name (CardLabelChangedRequest) of message CardLabelChangedRequest does not match the default value (CardLabelChanged)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/CardLabelChanged", ReplyAction="*")]
    CardLabelChangedResponse CardLabelChanged(CardLabelChangedRequest request);
    
    // CODEGEN: Generating message contract since the wrapper name (CardLabelChangedRequest) of message CardLabelChangedRequest does not match the default value (CardLabelChanged)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/CardLabelChanged", ReplyAction="*")]
    System.Threading.Tasks.Task<CardLabelChangedResponse> CardLabelChangedAsync(CardLabelChangedRequest request);
    
    // CODEGEN: Generating message contract since the wrapper name (ContainerCreatedRequest) of message ContainerCreatedRequest does not match the default value (ContainerCreated)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/ContainerCreated", ReplyAction="*")]
    ContainerCreatedResponse ContainerCreated(ContainerCreatedRequest request);
    
    // CODEGEN: Generating message contract since the wrapper name (ContainerCreatedRequest) of message ContainerCreatedRequest does not match the default value (ContainerCreated)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/ContainerCreated", ReplyAction="*")]
    System.Threading.Tasks.Task<ContainerCreatedResponse> ContainerCreatedAsync(ContainerCreatedRequest request);

    // CODEGEN: Generating message contract since the wrapper name (CertificateImportedRequest) of message CertificateImportedRequest does not match the default value (CertificateImported)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/CertificateImported", ReplyAction="*")]
    CertificateImportedResponse CertificateImported(CertificateImportedRequest request);

    // CODEGEN: Generating message contract since the wrapper name (CertificateImportedRequest) of message CertificateImportedRequest does not match the default value (CertificateImported)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/CertificateImported", ReplyAction="*")]
    System.Threading.Tasks.Task<CertificateImportedResponse> CertificateImportedAsync(CertificateImportedRequest request);

    // CODEGEN: Generating message contract since the wrapper name (CertificateDeletedRequest) of message CertificateDeletedRequest does not match the default value (CertificateDeleted)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/CertificateDeleted", ReplyAction="*")]
    CertificateDeletedResponse CertificateDeleted(CertificateDeletedRequest request);

    // CODEGEN: Generating message contract since the wrapper name (CertificateDeletedRequest) of message CertificateDeletedRequest does not match the default value (CertificateDeleted)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/CertificateDeleted", ReplyAction="*")]
    System.Threading.Tasks.Task<CertificateDeletedResponse> CertificateDeletedAsync(CertificateDeletedRequest request);

    // CODEGEN: Generating message contract since the wrapper name (ContainerDeletedRequest) of message ContainerDeletedRequest does not match the default value (ContainerDeleted)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/ContainerDeleted", ReplyAction="*")]
    ContainerDeletedResponse ContainerDeleted(ContainerDeletedRequest request);
    
    // CODEGEN: Generating message contract since the wrapper name (ContainerDeletedRequest) of message ContainerDeletedRequest does not match the default value (ContainerDeleted)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/ContainerDeleted", ReplyAction="*")]
    System.Threading.Tasks.Task<ContainerDeletedResponse> ContainerDeletedAsync(ContainerDeletedRequest request);
    
    // CODEGEN: Generating message contract since the wrapper name (KeyLabelChangedRequest) of message KeyLabelChangedRequest does not match the default value (KeyLabelChanged)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/KeyLabelChanged", ReplyAction="*")]
    KeyLabelChangedResponse KeyLabelChanged(KeyLabelChangedRequest request);
    
    // CODEGEN: Generating message contract since the wrapper name (KeyLabelChangedRequest) of message KeyLabelChangedRequest does not match the default value (KeyLabelChanged)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/KeyLabelChanged", ReplyAction="*")]
    System.Threading.Tasks.Task<KeyLabelChangedResponse> KeyLabelChangedAsync(KeyLabelChangedRequest request);
    
    // CODEGEN: Generating message contract since the wrapper name (KeyIDChangedRequest) of message KeyIDChangedRequest does not match the default value (KeyIDChanged)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/KeyIDChanged", ReplyAction="*")]
    KeyIDChangedResponse KeyIDChanged(KeyIDChangedRequest request);
    
    // CODEGEN: Generating message contract since the wrapper name (KeyIDChangedRequest) of message KeyIDChangedRequest does not match the default value (KeyIDChanged)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/KeyIDChanged", ReplyAction="*")]
    System.Threading.Tasks.Task<KeyIDChangedResponse> KeyIDChangedAsync(KeyIDChangedRequest request);

    // CODEGEN: Generating message contract since the wrapper name (DataObjectImportedRequest) of message DataObjectImportedRequest does not match the default value (DataObjectImported)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/DataObjectImported", ReplyAction="*")]
    DataObjectImportedResponse DataObjectImported(DataObjectImportedRequest request);

    // CODEGEN: Generating message contract since the wrapper name (DataObjectImportedRequest) of message DataObjectImportedRequest does not match the default value (DataObjectImported)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/DataObjectImported", ReplyAction="*")]
    System.Threading.Tasks.Task<DataObjectImportedResponse> DataObjectImportedAsync(DataObjectImportedRequest request);

    // CODEGEN: Generating message contract since the wrapper name (DataObjectDeletedRequest) of message DataObjectDeletedRequest does not match the default value (DataObjectDeleted)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/DataObjectDeleted", ReplyAction="*")]
    DataObjectDeletedResponse DataObjectDeleted(DataObjectDeletedRequest request);

    // CODEGEN: Generating message contract since the wrapper name (DataObjectDeletedRequest) of message DataObjectDeletedRequest does not match the default value (DataObjectDeleted)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/DataObjectDeleted", ReplyAction="*")]
    System.Threading.Tasks.Task<DataObjectDeletedResponse> DataObjectDeletedAsync(DataObjectDeletedRequest request);
    
    // CODEGEN: Generating message contract since the wrapper name (DataObjectLabelChangedRequest) of message DataObjectLabelChangedRequest does not match the default value (DataObjectLabelChanged)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/DataObjectLabelChanged", ReplyAction="*")]
    DataObjectLabelChangedResponse DataObjectLabelChanged(DataObjectLabelChangedRequest request);
    
    // CODEGEN: Generating message contract since the wrapper name (DataObjectLabelChangedRequest) of message DataObjectLabelChangedRequest does not match the default value (DataObjectLabelChanged)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/DataObjectLabelChanged", ReplyAction="*")]
    System.Threading.Tasks.Task<DataObjectLabelChangedResponse> DataObjectLabelChangedAsync(DataObjectLabelChangedRequest request);
    
    // CODEGEN: Generating message contract since the wrapper name (DataObjectIDChangedRequest) of message DataObjectIDChangedRequest does not match the default value (DataObjectIDChanged)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/DataObjectIDChanged", ReplyAction="*")]
    DataObjectIDChangedResponse DataObjectIDChanged(DataObjectIDChangedRequest request);
    
    // CODEGEN: Generating message contract since the wrapper name (DataObjectIDChangedRequest) of message DataObjectIDChangedRequest does not match the default value (DataObjectIDChanged)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/DataObjectIDChanged", ReplyAction="*")]
    System.Threading.Tasks.Task<DataObjectIDChangedResponse> DataObjectIDChangedAsync(DataObjectIDChangedRequest request);

    // CODEGEN: Generating message contract since the wrapper name (CardSynchronizedRequest) of message CardSynchronizedRequest does not match the default value (CardSynchronized)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/CardSynchronized", ReplyAction="*")]
    CardSynchronizedResponse CardSynchronized(CardSynchronizedRequest request);
    
    // CODEGEN: Generating message contract since the wrapper name (CardSynchronizedRequest) of message CardSynchronizedRequest does not match the default value (CardSynchronized)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/CardSynchronized", ReplyAction="*")]
    System.Threading.Tasks.Task<CardSynchronizedResponse> CardSynchronizedAsync(CardSynchronizedRequest request);

    // CODEGEN: Generating message contract since the wrapper name (CardRecycledRequest) of message CardRecycledRequest does not match the default value (CardRecycled)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/CardRecycled", ReplyAction="*")]
    CardRecycledResponse CardRecycled(CardRecycledRequest request);
    
    // CODEGEN: Generating message contract since the wrapper name (CardRecycledRequest) of message CardRecycledRequest does not match the default value (CardRecycled)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/CardRecycled", ReplyAction="*")]
    System.Threading.Tasks.Task<CardRecycledResponse> CardRecycledAsync(CardRecycledRequest request);
    
    // CODEGEN: Generating message contract since the wrapper name (CCMTestRequest) of message CCMTestRequest does not match the default value (CCMTest)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/CCMTest", ReplyAction="*")]
    CCMTestResponse CCMTest(CCMTestRequest request);
    
    // CODEGEN: Generating message contract since the wrapper name (CCMTestRequest) of message CCMTestRequest does not match the default value (CCMTest)
    [System.ServiceModel.OperationContractAttribute(Action="http://syvavex.com/CCMTest", ReplyAction="*")]
    System.Threading.Tasks.Task<CCMTestResponse> CCMTestAsync(CCMTestRequest request);
}
