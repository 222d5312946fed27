namespace Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://integrationagent.example/", ConfigurationName="IntegrationAgentServiceReference.IntegrationAgentSoap")]
    public interface IntegrationAgentSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://integrationagent.example/IsProductRegistered", ReplyAction="*")]
        Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.IsProductRegisteredResponse IsProductRegistered(Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.IsProductRegisteredRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://integrationagent.example/GetServiceAppUpdateInfo", ReplyAction="*")]
        Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.GetServiceAppUpdateInfoResponse GetServiceAppUpdateInfo(Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.GetServiceAppUpdateInfoRequest request);
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class IsProductRegisteredRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="IsProductRegistered", Namespace="http://integrationagent.example/", Order=0)]
        public Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.IsProductRegisteredRequestBody Body;
        
        public IsProductRegisteredRequest() {
        }
        
        public IsProductRegisteredRequest(Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.IsProductRegisteredRequestBody Body) {
            this.Body = Body;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://integrationagent.example/")]
    public partial class IsProductRegisteredRequestBody {
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string serialNumber;
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string productCode;
        
        public IsProductRegisteredRequestBody() {
        }
        
        public IsProductRegisteredRequestBody(string serialNumber, string productCode) {
            this.serialNumber = serialNumber;
            this.productCode = productCode;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class IsProductRegisteredResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="IsProductRegisteredResponse", Namespace="http://integrationagent.example/", Order=0)]
        public Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.IsProductRegisteredResponseBody Body;
        
        public IsProductRegisteredResponse() {
        }
        
        public IsProductRegisteredResponse(Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.IsProductRegisteredResponseBody Body) {
            this.Body = Body;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://integrationagent.example/")]
    public partial class IsProductRegisteredResponseBody {
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int IsProductRegisteredResult;
        
        public IsProductRegisteredResponseBody() {
        }
        
        public IsProductRegisteredResponseBody(int IsProductRegisteredResult) {
            this.IsProductRegisteredResult = IsProductRegisteredResult;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetServiceAppUpdateInfoRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetServiceAppUpdateInfo", Namespace="http://integrationagent.example/", Order=0)]
        public Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.GetServiceAppUpdateInfoRequestBody Body;
        
        public GetServiceAppUpdateInfoRequest() {
        }
        
        public GetServiceAppUpdateInfoRequest(Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.GetServiceAppUpdateInfoRequestBody Body) {
            this.Body = Body;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://integrationagent.example/")]
    public partial class GetServiceAppUpdateInfoRequestBody {
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string siteId;
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string siteKeysXml;

        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string serviceAppInfoXml;
        
        public GetServiceAppUpdateInfoRequestBody() {
        }
        
        public GetServiceAppUpdateInfoRequestBody(string siteId, string siteKeysXml, string serviceAppInfoXml) {
            this.siteId = siteId;
            this.siteKeysXml = siteKeysXml;
            this.serviceAppInfoXml = serviceAppInfoXml;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetServiceAppUpdateInfoResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetServiceAppUpdateInfoResponse", Namespace="http://integrationagent.example/", Order=0)]
        public Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.GetServiceAppUpdateInfoResponseBody Body;
        
        public GetServiceAppUpdateInfoResponse() {
        }
        
        public GetServiceAppUpdateInfoResponse(Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.GetServiceAppUpdateInfoResponseBody Body) {
            this.Body = Body;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://integrationagent.example/")]
    public partial class GetServiceAppUpdateInfoResponseBody {
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string GetServiceAppUpdateInfoResult;
        
        public GetServiceAppUpdateInfoResponseBody() {
        }
        
        public GetServiceAppUpdateInfoResponseBody(string GetServiceAppUpdateInfoResult) {
            this.GetServiceAppUpdateInfoResult = GetServiceAppUpdateInfoResult;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class IntegrationAgentSoapClient : System.ServiceModel.ClientBase<Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.IntegrationAgentSoap>, Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.IntegrationAgentSoap {
        
        public IntegrationAgentSoapClient() {
        }
        
        public IntegrationAgentSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public IntegrationAgentSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public IntegrationAgentSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public IntegrationAgentSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.IsProductRegisteredResponse Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.IntegrationAgentSoap.IsProductRegistered(Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.IsProductRegisteredRequest request) {
            return base.Channel.IsProductRegistered(request);
        }
        
        public int IsProductRegistered(string serialNumber, string productCode) {
            Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.IsProductRegisteredRequest inValue = new Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.IsProductRegisteredRequest();
            inValue.Body = new Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.IsProductRegisteredRequestBody();
            inValue.Body.serialNumber = serialNumber;
            inValue.Body.productCode = productCode;
            Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.IsProductRegisteredResponse retVal = ((Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.IntegrationAgentSoap)(this)).IsProductRegistered(inValue);
            return retVal.Body.IsProductRegisteredResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.GetServiceAppUpdateInfoResponse Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.IntegrationAgentSoap.GetServiceAppUpdateInfo(Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.GetServiceAppUpdateInfoRequest request) {
            return base.Channel.GetServiceAppUpdateInfo(request);
        }
        
        public string GetServiceAppUpdateInfo(string siteId, string siteKeysXml, string serviceAppInfoXml) {
            Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.GetServiceAppUpdateInfoRequest inValue = new Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.GetServiceAppUpdateInfoRequest();
            inValue.Body = new Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.GetServiceAppUpdateInfoRequestBody();
            inValue.Body.siteId = siteId;
            inValue.Body.siteKeysXml = siteKeysXml;
            inValue.Body.serviceAppInfoXml = serviceAppInfoXml;
            Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.GetServiceAppUpdateInfoResponse retVal = ((Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference.IntegrationAgentSoap)(this)).GetServiceAppUpdateInfo(inValue);
            return retVal.Body.GetServiceAppUpdateInfoResult;
        }
    }
}
