namespace CompanyEditor.IntegrationAgentServiceReference {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://integrationagent.sytafen.com/", ConfigurationName="IntegrationAgentServiceReference.IntegrationAgentSoap")]
    public interface IntegrationAgentSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://integrationagent.sytafen.com/IsProductRegistered", ReplyAction="*")]
        CompanyEditor.IntegrationAgentServiceReference.IsProductRegisteredResponse IsProductRegistered(CompanyEditor.IntegrationAgentServiceReference.IsProductRegisteredRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://integrationagent.sytafen.com/GetServiceAppUpdateInfo", ReplyAction="*")]
        CompanyEditor.IntegrationAgentServiceReference.GetServiceAppUpdateInfoResponse GetServiceAppUpdateInfo(CompanyEditor.IntegrationAgentServiceReference.GetServiceAppUpdateInfoRequest request);
    }
}
