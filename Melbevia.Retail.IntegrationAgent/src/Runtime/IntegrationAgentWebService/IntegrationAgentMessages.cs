namespace Melbevia.Retail.IntegrationAgent.Runtime.IntegrationAgentWebService {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class IsProductRegisteredRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="IsProductRegistered", Namespace="https://integrationagent.example/", Order=0)]
        public IsProductRegisteredRequestBody Body;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class IsProductRegisteredResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="IsProductRegisteredResponse", Namespace="https://integrationagent.example/", Order=0)]
        public IsProductRegisteredResponseBody Body;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="https://integrationagent.sytafen.com/")]
    public class IsProductRegisteredResponseBody {
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int IsProductRegisteredResult;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetServiceAppUpdateInfoRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetServiceAppUpdateInfo", Namespace="https://integrationagent.example/", Order=0)]
        public GetServiceAppUpdateInfoRequestBody Body;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetServiceAppUpdateInfoResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetServiceAppUpdateInfoResponse", Namespace="https://integrationagent.example/", Order=0)]
        public GetServiceAppUpdateInfoResponseBody Body;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="https://integrationagent.sytafen.com/")]
    public class GetServiceAppUpdateInfoResponseBody {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string GetServiceAppUpdateInfoResult;
    }
}
