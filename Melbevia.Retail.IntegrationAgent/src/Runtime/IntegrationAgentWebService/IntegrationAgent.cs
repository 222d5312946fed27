namespace Melbevia.Retail.IntegrationAgent.Runtime.IntegrationAgentWebService {
    using System.Runtime.Serialization;
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="https://integrationagent.sytafen.com/")]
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
    [System.Runtime.Serialization.DataContractAttribute(Namespace="https://integrationagent.sytafen.com/")]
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
    public class IntegrationAgentSoapClient : System.ServiceModel.ClientBase<Melbevia.Retail.IntegrationAgent.Runtime.IntegrationAgentWebService.IntegrationAgentSoap>, Melbevia.Retail.IntegrationAgent.Runtime.IntegrationAgentWebService.IntegrationAgentSoap {
        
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
        Melbevia.Retail.IntegrationAgent.Runtime.IntegrationAgentWebService.IsProductRegisteredResponse Melbevia.Retail.IntegrationAgent.Runtime.IntegrationAgentWebService.IntegrationAgentSoap.IsProductRegistered(Melbevia.Retail.IntegrationAgent.Runtime.IntegrationAgentWebService.IsProductRegisteredRequest request) {
            return base.Channel.IsProductRegistered(request);
        }
        
        public int IsProductRegistered(string serialNumber, string productCode) {
            Melbevia.Retail.IntegrationAgent.Runtime.IntegrationAgentWebService.IsProductRegisteredRequest inValue = new Melbevia.Retail.IntegrationAgent.Runtime.IntegrationAgentWebService.IsProductRegisteredRequest();
            inValue.Body = new Melbevia.Retail.IntegrationAgent.Runtime.IntegrationAgentWebService.IsProductRegisteredRequestBody();
            inValue.Body.serialNumber = serialNumber;
            inValue.Body.productCode = productCode;
            Melbevia.Retail.IntegrationAgent.Runtime.IntegrationAgentWebService.IsProductRegisteredResponse retVal = ((Melbevia.Retail.IntegrationAgent.Runtime.IntegrationAgentWebService.IntegrationAgentSoap)(this)).IsProductRegistered(inValue);
            return retVal.Body.IsProductRegisteredResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Melbevia.Retail.IntegrationAgent.Runtime.IntegrationAgentWebService.GetServiceAppUpdateInfoResponse Melbevia.Retail.IntegrationAgent.Runtime.IntegrationAgentWebService.IntegrationAgentSoap.GetServiceAppUpdateInfo(Melbevia.Retail.IntegrationAgent.Runtime.IntegrationAgentWebService.GetServiceAppUpdateInfoRequest request) {
            return base.Channel.GetServiceAppUpdateInfo(request);
        }
        
        public string GetServiceAppUpdateInfo(string siteId, string siteKeysXml, string serviceAppInfoXml) {
            Melbevia.Retail.IntegrationAgent.Runtime.IntegrationAgentWebService.GetServiceAppUpdateInfoRequest inValue = new Melbevia.Retail.IntegrationAgent.Runtime.IntegrationAgentWebService.GetServiceAppUpdateInfoRequest();
            inValue.Body = new Melbevia.Retail.IntegrationAgent.Runtime.IntegrationAgentWebService.GetServiceAppUpdateInfoRequestBody();
            inValue.Body.siteId = siteId;
            inValue.Body.siteKeysXml = siteKeysXml;
            inValue.Body.serviceAppInfoXml = serviceAppInfoXml;
            Melbevia.Retail.IntegrationAgent.Runtime.IntegrationAgentWebService.GetServiceAppUpdateInfoResponse retVal = ((Melbevia.Retail.IntegrationAgent.Runtime.IntegrationAgentWebService.IntegrationAgentSoap)(this)).GetServiceAppUpdateInfo(inValue);
            return retVal.Body.GetServiceAppUpdateInfoResult;
        }
    }
}
