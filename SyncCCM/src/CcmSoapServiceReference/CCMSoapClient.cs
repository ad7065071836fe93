namespace CcmSoapServiceReference
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    public partial class CCMSoapClient : System.ServiceModel.ClientBase<CCMSoap>, CCMSoap
    {
        
        /// <summary>
        /// Implement this partial method to configure the service endpoint.
        /// </summary>
        /// <param name="serviceEndpoint">The endpoint to configure</param>
        /// <param name="clientCredentials">The client credentials</param>
        static partial void ConfigureEndpoint(System.ServiceModel.Description.ServiceEndpoint serviceEndpoint, System.ServiceModel.Description.ClientCredentials clientCredentials);
        
        public CCMSoapClient(EndpointConfiguration endpointConfiguration) : 
                base(CCMSoapClient.GetBindingForEndpoint(endpointConfiguration), CCMSoapClient.GetEndpointAddress(endpointConfiguration))
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
            ConfigureEndpoint(this.Endpoint, this.ClientCredentials);
        }
        
        public CCMSoapClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(CCMSoapClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress))
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
            ConfigureEndpoint(this.Endpoint, this.ClientCredentials);
        }
        
        public CCMSoapClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(CCMSoapClient.GetBindingForEndpoint(endpointConfiguration), remoteAddress)
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
            ConfigureEndpoint(this.Endpoint, this.ClientCredentials);
        }
        
        public CCMSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CardLabelChangedResponse CCMSoap.CardLabelChanged(CardLabelChangedRequest request)
        {
            return base.Channel.CardLabelChanged(request);
        }
        
        public int CardLabelChanged(string CLN, string Label, out string Message)
        {
            CardLabelChangedRequest inValue = new CardLabelChangedRequest();
            inValue.Body = new CardLabelChangedRequestBody();
            inValue.Body.CLN = CLN;
            inValue.Body.Label = Label;
            CardLabelChangedResponse retVal = ((CCMSoap)(this)).CardLabelChanged(inValue);
            Message = retVal.Body.Message;
            return retVal.Body.Error;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CardLabelChangedResponse> CCMSoap.CardLabelChangedAsync(CardLabelChangedRequest request)
        {
            return base.Channel.CardLabelChangedAsync(request);
        }
        
        public System.Threading.Tasks.Task<CardLabelChangedResponse> CardLabelChangedAsync(string CLN, string Label)
        {
            CardLabelChangedRequest inValue = new CardLabelChangedRequest();
            inValue.Body = new CardLabelChangedRequestBody();
            inValue.Body.CLN = CLN;
            inValue.Body.Label = Label;
            return ((CCMSoap)(this)).CardLabelChangedAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ContainerCreatedResponse CCMSoap.ContainerCreated(ContainerCreatedRequest request)
        {
            return base.Channel.ContainerCreated(request);
        }
        
        public int ContainerCreated(string CLN, string ContainerName, int ContainerNumber, out string Message)
        {
            ContainerCreatedRequest inValue = new ContainerCreatedRequest();
            inValue.Body = new ContainerCreatedRequestBody();
            inValue.Body.CLN = CLN;
            inValue.Body.ContainerName = ContainerName;
            inValue.Body.ContainerNumber = ContainerNumber;
            ContainerCreatedResponse retVal = ((CCMSoap)(this)).ContainerCreated(inValue);
            Message = retVal.Body.Message;
            return retVal.Body.Error;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ContainerCreatedResponse> CCMSoap.ContainerCreatedAsync(ContainerCreatedRequest request)
        {
            return base.Channel.ContainerCreatedAsync(request);
        }
        
        public System.Threading.Tasks.Task<ContainerCreatedResponse> ContainerCreatedAsync(string CLN, string ContainerName, int ContainerNumber)
        {
            ContainerCreatedRequest inValue = new ContainerCreatedRequest();
            inValue.Body = new ContainerCreatedRequestBody();
            inValue.Body.CLN = CLN;
            inValue.Body.ContainerName = ContainerName;
            inValue.Body.ContainerNumber = ContainerNumber;
            return ((CCMSoap)(this)).ContainerCreatedAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CertificateImportedResponse CCMSoap.CertificateImported(CertificateImportedRequest request)
        {
            return base.Channel.CertificateImported(request);
        }
        
        public int CertificateImported(string CLN, string ContainerName, int ContainerNumber, byte[] Certificate, out string Message)
        {
            CertificateImportedRequest inValue = new CertificateImportedRequest();
            inValue.Body = new CertificateImportedRequestBody();
            inValue.Body.CLN = CLN;
            inValue.Body.ContainerName = ContainerName;
            inValue.Body.ContainerNumber = ContainerNumber;
            inValue.Body.Certificate = Certificate;
            CertificateImportedResponse retVal = ((CCMSoap)(this)).CertificateImported(inValue);
            Message = retVal.Body.Message;
            return retVal.Body.Error;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CertificateImportedResponse> CCMSoap.CertificateImportedAsync(CertificateImportedRequest request)
        {
            return base.Channel.CertificateImportedAsync(request);
        }
        
        public System.Threading.Tasks.Task<CertificateImportedResponse> CertificateImportedAsync(string CLN, string ContainerName, int ContainerNumber, byte[] Certificate)
        {
            CertificateImportedRequest inValue = new CertificateImportedRequest();
            inValue.Body = new CertificateImportedRequestBody();
            inValue.Body.CLN = CLN;
            inValue.Body.ContainerName = ContainerName;
            inValue.Body.ContainerNumber = ContainerNumber;
            inValue.Body.Certificate = Certificate;
            return ((CCMSoap)(this)).CertificateImportedAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CertificateDeletedResponse CCMSoap.CertificateDeleted(CertificateDeletedRequest request)
        {
            return base.Channel.CertificateDeleted(request);
        }
        
        public int CertificateDeleted(string CLN, string ContainerName, int ContainerNumber, out string Message)
        {
            CertificateDeletedRequest inValue = new CertificateDeletedRequest();
            inValue.Body = new CertificateDeletedRequestBody();
            inValue.Body.CLN = CLN;
            inValue.Body.ContainerName = ContainerName;
            inValue.Body.ContainerNumber = ContainerNumber;
            CertificateDeletedResponse retVal = ((CCMSoap)(this)).CertificateDeleted(inValue);
            Message = retVal.Body.Message;
            return retVal.Body.Error;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CertificateDeletedResponse> CCMSoap.CertificateDeletedAsync(CertificateDeletedRequest request)
        {
            return base.Channel.CertificateDeletedAsync(request);
        }
        
        public System.Threading.Tasks.Task<CertificateDeletedResponse> CertificateDeletedAsync(string CLN, string ContainerName, int ContainerNumber)
        {
            CertificateDeletedRequest inValue = new CertificateDeletedRequest();
            inValue.Body = new CertificateDeletedRequestBody();
            inValue.Body.CLN = CLN;
            inValue.Body.ContainerName = ContainerName;
            inValue.Body.ContainerNumber = ContainerNumber;
            return ((CCMSoap)(this)).CertificateDeletedAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ContainerDeletedResponse CCMSoap.ContainerDeleted(ContainerDeletedRequest request)
        {
            return base.Channel.ContainerDeleted(request);
        }
        
        public int ContainerDeleted(string CLN, string ContainerName, int ContainerNumber, out string Message)
        {
            ContainerDeletedRequest inValue = new ContainerDeletedRequest();
            inValue.Body = new ContainerDeletedRequestBody();
            inValue.Body.CLN = CLN;
            inValue.Body.ContainerName = ContainerName;
            inValue.Body.ContainerNumber = ContainerNumber;
            ContainerDeletedResponse retVal = ((CCMSoap)(this)).ContainerDeleted(inValue);
            Message = retVal.Body.Message;
            return retVal.Body.Error;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ContainerDeletedResponse> CCMSoap.ContainerDeletedAsync(ContainerDeletedRequest request)
        {
            return base.Channel.ContainerDeletedAsync(request);
        }
        
        public System.Threading.Tasks.Task<ContainerDeletedResponse> ContainerDeletedAsync(string CLN, string ContainerName, int ContainerNumber)
        {
            ContainerDeletedRequest inValue = new ContainerDeletedRequest();
            inValue.Body = new ContainerDeletedRequestBody();
            inValue.Body.CLN = CLN;
            inValue.Body.ContainerName = ContainerName;
            inValue.Body.ContainerNumber = ContainerNumber;
            return ((CCMSoap)(this)).ContainerDeletedAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        KeyLabelChangedResponse CCMSoap.KeyLabelChanged(KeyLabelChangedRequest request)
        {
            return base.Channel.KeyLabelChanged(request);
        }
        
        public int KeyLabelChanged(string CLN, string ContainerName, int ContainerNumber, int ObjectType, string Label, out string Message)
        {
            KeyLabelChangedRequest inValue = new KeyLabelChangedRequest();
            inValue.Body = new KeyLabelChangedRequestBody();
            inValue.Body.CLN = CLN;
            inValue.Body.ContainerName = ContainerName;
            inValue.Body.ContainerNumber = ContainerNumber;
            inValue.Body.ObjectType = ObjectType;
            inValue.Body.Label = Label;
            KeyLabelChangedResponse retVal = ((CCMSoap)(this)).KeyLabelChanged(inValue);
            Message = retVal.Body.Message;
            return retVal.Body.Error;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<KeyLabelChangedResponse> CCMSoap.KeyLabelChangedAsync(KeyLabelChangedRequest request)
        {
            return base.Channel.KeyLabelChangedAsync(request);
        }
        
        public System.Threading.Tasks.Task<KeyLabelChangedResponse> KeyLabelChangedAsync(string CLN, string ContainerName, int ContainerNumber, int ObjectType, string Label)
        {
            KeyLabelChangedRequest inValue = new KeyLabelChangedRequest();
            inValue.Body = new KeyLabelChangedRequestBody();
            inValue.Body.CLN = CLN;
            inValue.Body.ContainerName = ContainerName;
            inValue.Body.ContainerNumber = ContainerNumber;
            inValue.Body.ObjectType = ObjectType;
            inValue.Body.Label = Label;
            return ((CCMSoap)(this)).KeyLabelChangedAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        KeyIDChangedResponse CCMSoap.KeyIDChanged(KeyIDChangedRequest request)
        {
            return base.Channel.KeyIDChanged(request);
        }
        
        public int KeyIDChanged(string CLN, string ContainerName, int ContainerNumber, int ObjectType, byte[] ID, out string Message)
        {
            KeyIDChangedRequest inValue = new KeyIDChangedRequest();
            inValue.Body = new KeyIDChangedRequestBody();
            inValue.Body.CLN = CLN;
            inValue.Body.ContainerName = ContainerName;
            inValue.Body.ContainerNumber = ContainerNumber;
            inValue.Body.ObjectType = ObjectType;
            inValue.Body.ID = ID;
            KeyIDChangedResponse retVal = ((CCMSoap)(this)).KeyIDChanged(inValue);
            Message = retVal.Body.Message;
            return retVal.Body.Error;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<KeyIDChangedResponse> CCMSoap.KeyIDChangedAsync(KeyIDChangedRequest request)
        {
            return base.Channel.KeyIDChangedAsync(request);
        }
        
        public System.Threading.Tasks.Task<KeyIDChangedResponse> KeyIDChangedAsync(string CLN, string ContainerName, int ContainerNumber, int ObjectType, byte[] ID)
        {
            KeyIDChangedRequest inValue = new KeyIDChangedRequest();
            inValue.Body = new KeyIDChangedRequestBody();
            inValue.Body.CLN = CLN;
            inValue.Body.ContainerName = ContainerName;
            inValue.Body.ContainerNumber = ContainerNumber;
            inValue.Body.ObjectType = ObjectType;
            inValue.Body.ID = ID;
            return ((CCMSoap)(this)).KeyIDChangedAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DataObjectImportedResponse CCMSoap.DataObjectImported(DataObjectImportedRequest request)
        {
            return base.Channel.DataObjectImported(request);
        }
        
        public int DataObjectImported(string CLN, int DataObjectNumber, int DataObjectType, int Size, byte[] Value, out string Message)
        {
            DataObjectImportedRequest inValue = new DataObjectImportedRequest();
            inValue.Body = new DataObjectImportedRequestBody();
            inValue.Body.CLN = CLN;
            inValue.Body.DataObjectNumber = DataObjectNumber;
            inValue.Body.DataObjectType = DataObjectType;
            inValue.Body.Size = Size;
            inValue.Body.Value = Value;
            DataObjectImportedResponse retVal = ((CCMSoap)(this)).DataObjectImported(inValue);
            Message = retVal.Body.Message;
            return retVal.Body.Error;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DataObjectImportedResponse> CCMSoap.DataObjectImportedAsync(DataObjectImportedRequest request)
        {
            return base.Channel.DataObjectImportedAsync(request);
        }
        
        public System.Threading.Tasks.Task<DataObjectImportedResponse> DataObjectImportedAsync(string CLN, int DataObjectNumber, int DataObjectType, int Size, byte[] Value)
        {
            DataObjectImportedRequest inValue = new DataObjectImportedRequest();
            inValue.Body = new DataObjectImportedRequestBody();
            inValue.Body.CLN = CLN;
            inValue.Body.DataObjectNumber = DataObjectNumber;
            inValue.Body.DataObjectType = DataObjectType;
            inValue.Body.Size = Size;
            inValue.Body.Value = Value;
            return ((CCMSoap)(this)).DataObjectImportedAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DataObjectDeletedResponse CCMSoap.DataObjectDeleted(DataObjectDeletedRequest request)
        {
            return base.Channel.DataObjectDeleted(request);
        }
        
        public int DataObjectDeleted(string CLN, int DataObjectNumber, out string Message)
        {
            DataObjectDeletedRequest inValue = new DataObjectDeletedRequest();
            inValue.Body = new DataObjectDeletedRequestBody();
            inValue.Body.CLN = CLN;
            inValue.Body.DataObjectNumber = DataObjectNumber;
            DataObjectDeletedResponse retVal = ((CCMSoap)(this)).DataObjectDeleted(inValue);
            Message = retVal.Body.Message;
            return retVal.Body.Error;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DataObjectDeletedResponse> CCMSoap.DataObjectDeletedAsync(DataObjectDeletedRequest request)
        {
            return base.Channel.DataObjectDeletedAsync(request);
        }
        
        public System.Threading.Tasks.Task<DataObjectDeletedResponse> DataObjectDeletedAsync(string CLN, int DataObjectNumber)
        {
            DataObjectDeletedRequest inValue = new DataObjectDeletedRequest();
            inValue.Body = new DataObjectDeletedRequestBody();
            inValue.Body.CLN = CLN;
            inValue.Body.DataObjectNumber = DataObjectNumber;
            return ((CCMSoap)(this)).DataObjectDeletedAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DataObjectLabelChangedResponse CCMSoap.DataObjectLabelChanged(DataObjectLabelChangedRequest request)
        {
            return base.Channel.DataObjectLabelChanged(request);
        }
        
        public int DataObjectLabelChanged(string CLN, int DataObjectNumber, int LabelType, string Label, out string Message)
        {
            DataObjectLabelChangedRequest inValue = new DataObjectLabelChangedRequest();
            inValue.Body = new DataObjectLabelChangedRequestBody();
            inValue.Body.CLN = CLN;
            inValue.Body.DataObjectNumber = DataObjectNumber;
            inValue.Body.LabelType = LabelType;
            inValue.Body.Label = Label;
            DataObjectLabelChangedResponse retVal = ((CCMSoap)(this)).DataObjectLabelChanged(inValue);
            Message = retVal.Body.Message;
            return retVal.Body.Error;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DataObjectLabelChangedResponse> CCMSoap.DataObjectLabelChangedAsync(DataObjectLabelChangedRequest request)
        {
            return base.Channel.DataObjectLabelChangedAsync(request);
        }
        
        public System.Threading.Tasks.Task<DataObjectLabelChangedResponse> DataObjectLabelChangedAsync(string CLN, int DataObjectNumber, int LabelType, string Label)
        {
            DataObjectLabelChangedRequest inValue = new DataObjectLabelChangedRequest();
            inValue.Body = new DataObjectLabelChangedRequestBody();
            inValue.Body.CLN = CLN;
            inValue.Body.DataObjectNumber = DataObjectNumber;
            inValue.Body.LabelType = LabelType;
            inValue.Body.Label = Label;
            return ((CCMSoap)(this)).DataObjectLabelChangedAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DataObjectIDChangedResponse CCMSoap.DataObjectIDChanged(DataObjectIDChangedRequest request)
        {
            return base.Channel.DataObjectIDChanged(request);
        }
        
        public int DataObjectIDChanged(string CLN, int DataObjectNumber, byte[] ID, out string Message)
        {
            DataObjectIDChangedRequest inValue = new DataObjectIDChangedRequest();
            inValue.Body = new DataObjectIDChangedRequestBody();
            inValue.Body.CLN = CLN;
            inValue.Body.DataObjectNumber = DataObjectNumber;
            inValue.Body.ID = ID;
            DataObjectIDChangedResponse retVal = ((CCMSoap)(this)).DataObjectIDChanged(inValue);
            Message = retVal.Body.Message;
            return retVal.Body.Error;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DataObjectIDChangedResponse> CCMSoap.DataObjectIDChangedAsync(DataObjectIDChangedRequest request)
        {
            return base.Channel.DataObjectIDChangedAsync(request);
        }
        
        public System.Threading.Tasks.Task<DataObjectIDChangedResponse> DataObjectIDChangedAsync(string CLN, int DataObjectNumber, byte[] ID)
        {
            DataObjectIDChangedRequest inValue = new DataObjectIDChangedRequest();
            inValue.Body = new DataObjectIDChangedRequestBody();
            inValue.Body.CLN = CLN;
            inValue.Body.DataObjectNumber = DataObjectNumber;
            inValue.Body.ID = ID;
            return ((CCMSoap)(this)).DataObjectIDChangedAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CardSynchronizedResponse CCMSoap.CardSynchronized(CardSynchronizedRequest request)
        {
            return base.Channel.CardSynchronized(request);
        }
        
        public int CardSynchronized(CCM_Card Card, out string Message)
        {
            CardSynchronizedRequest inValue = new CardSynchronizedRequest();
            inValue.Body = new CardSynchronizedRequestBody();
            inValue.Body.Card = Card;
            CardSynchronizedResponse retVal = ((CCMSoap)(this)).CardSynchronized(inValue);
            Message = retVal.Body.Message;
            return retVal.Body.Error;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CardSynchronizedResponse> CCMSoap.CardSynchronizedAsync(CardSynchronizedRequest request)
        {
            return base.Channel.CardSynchronizedAsync(request);
        }
        
        public System.Threading.Tasks.Task<CardSynchronizedResponse> CardSynchronizedAsync(CCM_Card Card)
        {
            CardSynchronizedRequest inValue = new CardSynchronizedRequest();
            inValue.Body = new CardSynchronizedRequestBody();
            inValue.Body.Card = Card;
            return ((CCMSoap)(this)).CardSynchronizedAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CardRecycledResponse CCMSoap.CardRecycled(CardRecycledRequest request)
        {
            return base.Channel.CardRecycled(request);
        }
        
        public int CardRecycled(string CLN, out string Message)
        {
            CardRecycledRequest inValue = new CardRecycledRequest();
            inValue.Body = new CardRecycledRequestBody();
            inValue.Body.CLN = CLN;
            CardRecycledResponse retVal = ((CCMSoap)(this)).CardRecycled(inValue);
            Message = retVal.Body.Message;
            return retVal.Body.Error;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CardRecycledResponse> CCMSoap.CardRecycledAsync(CardRecycledRequest request)
        {
            return base.Channel.CardRecycledAsync(request);
        }
        
        public System.Threading.Tasks.Task<CardRecycledResponse> CardRecycledAsync(string CLN)
        {
            CardRecycledRequest inValue = new CardRecycledRequest();
            inValue.Body = new CardRecycledRequestBody();
            inValue.Body.CLN = CLN;
            return ((CCMSoap)(this)).CardRecycledAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CCMTestResponse CCMSoap.CCMTest(CCMTestRequest request)
        {
            return base.Channel.CCMTest(request);
        }
        
        public int CCMTest(string CLN, out string Message)
        {
            CCMTestRequest inValue = new CCMTestRequest();
            inValue.Body = new CCMTestRequestBody();
            inValue.Body.CLN = CLN;
            CCMTestResponse retVal = ((CCMSoap)(this)).CCMTest(inValue);
            Message = retVal.Body.Message;
            return retVal.Body.Error;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CCMTestResponse> CCMSoap.CCMTestAsync(CCMTestRequest request)
        {
            return base.Channel.CCMTestAsync(request);
        }
        
        public System.Threading.Tasks.Task<CCMTestResponse> CCMTestAsync(string CLN)
        {
            CCMTestRequest inValue = new CCMTestRequest();
            inValue.Body = new CCMTestRequestBody();
            inValue.Body.CLN = CLN;
            return ((CCMSoap)(this)).CCMTestAsync(inValue);
        }
        
        public virtual System.Threading.Tasks.Task OpenAsync()
        {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        
        public virtual System.Threading.Tasks.Task CloseAsync()
        {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginClose(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndClose));
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration)
        {
            if ((endpointConfiguration == EndpointConfiguration.CCMSoap))
            {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647;
                result.AllowCookies = true;
                result.Security.Mode = System.ServiceModel.BasicHttpSecurityMode.Transport;
                return result;
            }
            if ((endpointConfiguration == EndpointConfiguration.CCMSoap12))
            {
                System.ServiceModel.Channels.CustomBinding result = new System.ServiceModel.Channels.CustomBinding();
                System.ServiceModel.Channels.TextMessageEncodingBindingElement textBindingElement = new System.ServiceModel.Channels.TextMessageEncodingBindingElement();
                textBindingElement.MessageVersion = System.ServiceModel.Channels.MessageVersion.CreateVersion(System.ServiceModel.EnvelopeVersion.Soap12, System.ServiceModel.Channels.AddressingVersion.None);
                result.Elements.Add(textBindingElement);
                System.ServiceModel.Channels.HttpsTransportBindingElement httpsBindingElement = new System.ServiceModel.Channels.HttpsTransportBindingElement();
                httpsBindingElement.AllowCookies = true;
                httpsBindingElement.MaxBufferSize = int.MaxValue;
                httpsBindingElement.MaxReceivedMessageSize = 2147483647;
                result.Elements.Add(httpsBindingElement);
                return result;
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration)
        {
            if ((endpointConfiguration == EndpointConfiguration.CCMSoap))
            {
                return new System.ServiceModel.EndpointAddress("https://cms.example/ccm/ccm.asmx");
            }
            if ((endpointConfiguration == EndpointConfiguration.CCMSoap12))
            {
                return new System.ServiceModel.EndpointAddress("https://cms.example/ccm/ccm.asmx");
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        public enum EndpointConfiguration
        {
            
            CCMSoap,
            
            CCMSoap12,
        }
    }
}
