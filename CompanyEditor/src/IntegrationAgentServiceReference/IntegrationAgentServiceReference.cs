namespace CompanyEditor.IntegrationAgentServiceReference {
    using System.Runtime.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class IsProductRegisteredRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="IsProductRegistered", Namespace="http://integrationagent.sytafen.com/", Order=0)]
        public IsProductRegisteredRequestBody Body;
        
        public IsProductRegisteredRequest() {
        }
        
        public IsProductRegisteredRequest(IsProductRegisteredRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://integrationagent.sytafen.com/")]
    public class IsProductRegisteredRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string serialNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string productCode;
        
        public IsProductRegisteredRequestBody() {
        }
        
        public IsProductRegisteredRequestBody(string serialNumber, string productCode) {
            this.serialNumber = serialNumber;
            this.productCode = productCode;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class IsProductRegisteredResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="IsProductRegisteredResponse", Namespace="http://integrationagent.sytafen.com/", Order=0)]
        public IsProductRegisteredResponseBody Body;
        
        public IsProductRegisteredResponse() {
        }
        
        public IsProductRegisteredResponse(IsProductRegisteredResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://integrationagent.sytafen.com/")]
    public class IsProductRegisteredResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int IsProductRegisteredResult;
        
        public IsProductRegisteredResponseBody() {
        }
        
        public IsProductRegisteredResponseBody(int IsProductRegisteredResult) {
            this.IsProductRegisteredResult = IsProductRegisteredResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetServiceAppUpdateInfoRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetServiceAppUpdateInfo", Namespace="http://integrationagent.sytafen.com/", Order=0)]
        public GetServiceAppUpdateInfoRequestBody Body;
        
        public GetServiceAppUpdateInfoRequest() {
        }
        
        public GetServiceAppUpdateInfoRequest(GetServiceAppUpdateInfoRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://integrationagent.sytafen.com/")]
    public class GetServiceAppUpdateInfoRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string siteId;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string siteKeysXml;
        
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
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetServiceAppUpdateInfoResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetServiceAppUpdateInfoResponse", Namespace="http://integrationagent.sytafen.com/", Order=0)]
        public GetServiceAppUpdateInfoResponseBody Body;
        
        public GetServiceAppUpdateInfoResponse() {
        }
        
        public GetServiceAppUpdateInfoResponse(GetServiceAppUpdateInfoResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://integrationagent.sytafen.com/")]
    public class GetServiceAppUpdateInfoResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string GetServiceAppUpdateInfoResult;
        
        public GetServiceAppUpdateInfoResponseBody() {
        }
        
        public GetServiceAppUpdateInfoResponseBody(string GetServiceAppUpdateInfoResult) {
            this.GetServiceAppUpdateInfoResult = GetServiceAppUpdateInfoResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class IntegrationAgentSoapClient : System.ServiceModel.ClientBase<IntegrationAgentSoap>, IntegrationAgentSoap {
        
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
        IsProductRegisteredResponse IntegrationAgentSoap.IsProductRegistered(IsProductRegisteredRequest request) {
            return base.Channel.IsProductRegistered(request);
        }
        
        public int IsProductRegistered(string serialNumber, string productCode) {
            IsProductRegisteredRequest request = new IsProductRegisteredRequest(new IsProductRegisteredRequestBody(serialNumber, productCode));
            IsProductRegisteredResponse response = ((IntegrationAgentSoap)this).IsProductRegistered(request);
            return response.Body.IsProductRegisteredResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetServiceAppUpdateInfoResponse IntegrationAgentSoap.GetServiceAppUpdateInfo(GetServiceAppUpdateInfoRequest request) {
            return base.Channel.GetServiceAppUpdateInfo(request);
        }
        
        public string GetServiceAppUpdateInfo(string siteId, string siteKeysXml, string serviceAppInfoXml) {
            GetServiceAppUpdateInfoRequest request = new GetServiceAppUpdateInfoRequest(new GetServiceAppUpdateInfoRequestBody(siteId, siteKeysXml, serviceAppInfoXml));
            GetServiceAppUpdateInfoResponse response = ((IntegrationAgentSoap)this).GetServiceAppUpdateInfo(request);
            return response.Body.GetServiceAppUpdateInfoResult;
        }
    }
}
