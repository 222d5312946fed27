namespace Melbevia.Retail.IntegrationAgent.Runtime.IntegrationAgentWebService {
    using System.Xml.Serialization;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="https://integrationagent.example/", ConfigurationName="IntegrationAgentWebService.IntegrationAgentSoap")]
    public interface IntegrationAgentSoap {
        
        // CODEGEN: Generating message contract since the wrapper name (IsProductRegistered) of message IsProductRegisteredRequest does not match the default value (IsProductRegistered)
        [System.ServiceModel.OperationContractAttribute(Action="https://integrationagent.example/IsProductRegistered", ReplyAction="*")]
        Melbevia.Retail.IntegrationAgent.Runtime.IntegrationAgentWebService.IsProductRegisteredResponse IsProductRegistered(Melbevia.Retail.IntegrationAgent.Runtime.IntegrationAgentWebService.IsProductRegisteredRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (GetServiceAppUpdateInfo) of message GetServiceAppUpdateInfoRequest does not match the default value (GetServiceAppUpdateInfo)
        [System.ServiceModel.OperationContractAttribute(Action="https://integrationagent.example/GetServiceAppUpdateInfo", ReplyAction="*")]
        Melbevia.Retail.IntegrationAgent.Runtime.IntegrationAgentWebService.GetServiceAppUpdateInfoResponse GetServiceAppUpdateInfo(Melbevia.Retail.IntegrationAgent.Runtime.IntegrationAgentWebService.GetServiceAppUpdateInfoRequest request);
    }
}
