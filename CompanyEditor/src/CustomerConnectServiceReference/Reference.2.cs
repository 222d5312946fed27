namespace CompanyEditor.CustomerConnectServiceReference {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://membership.sytafen.com/", ConfigurationName="CustomerConnectServiceReference.RegisterMerchantServiceHttpGet")]
    public interface RegisterMerchantServiceHttpGet {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://membership.sytafen.com/RegisterMerchantServiceHttpGet/IsRegisteredReq" +
            "uest", ReplyAction="http://membership.sytafen.com/RegisterMerchantServiceHttpGet/IsRegisteredRe" +
            "sponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        CompanyEditor.CustomerConnectServiceReference.IsRegisteredResponse IsRegistered(CompanyEditor.CustomerConnectServiceReference.IsRegisteredRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://membership.sytafen.com/RegisterMerchantServiceHttpGet/IsProductRegister" +
            "edRequest", ReplyAction="http://membership.sytafen.com/RegisterMerchantServiceHttpGet/IsProduct" +
            "RegisteredResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        CompanyEditor.CustomerConnectServiceReference.IsProductRegisteredResponse IsProductRegistered(CompanyEditor.CustomerConnectServiceReference.IsProductRegisteredRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://membership.sytafen.com/RegisterMerchantServiceHttpGet/RegisterMerchantR" +
            "equest", ReplyAction="http://membership.sytafen.com/RegisterMerchantServiceHttpGet/RegisterMerc" +
            "hantResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        CompanyEditor.CustomerConnectServiceReference.RegisterMerchantResponse RegisterMerchant(CompanyEditor.CustomerConnectServiceReference.RegisterMerchantRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://membership.sytafen.com/RegisterMerchantServiceHttpGet/UpdateMerchantR" +
            "egistrationRequest", ReplyAction="http://membership.sytafen.com/RegisterMerchantServiceHttpGet/UpdateMer" +
            "chantRegistrationResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        CompanyEditor.CustomerConnectServiceReference.UpdateMerchantRegistrationResponse UpdateMerchantRegistration(CompanyEditor.CustomerConnectServiceReference.UpdateMerchantRegistrationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://membership.sytafen.com/RegisterMerchantServiceHttpGet/RegisterCompanie" +
            "sRequest", ReplyAction="http://membership.sytafen.com/RegisterMerchantServiceHttpGet/RegisterComp" +
            "aniesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        CompanyEditor.CustomerConnectServiceReference.RegisterCompaniesResponse RegisterCompanies(CompanyEditor.CustomerConnectServiceReference.RegisterCompaniesRequest request);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://membership.sytafen.com/", ConfigurationName="CustomerConnectServiceReference.RegisterMerchantServiceHttpPost")]
    public interface RegisterMerchantServiceHttpPost {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://membership.sytafen.com/RegisterMerchantServiceHttpPost/IsRegisteredRe" +
            "quest", ReplyAction="http://membership.sytafen.com/RegisterMerchantServiceHttpPost/IsRegistere" +
            "dResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        CompanyEditor.CustomerConnectServiceReference.IsRegisteredResponse1 IsRegistered(CompanyEditor.CustomerConnectServiceReference.IsRegisteredRequest1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://membership.sytafen.com/RegisterMerchantServiceHttpPost/IsProductRegist" +
            "eredRequest", ReplyAction="http://membership.sytafen.com/RegisterMerchantServiceHttpPost/IsProduc" +
            "tRegisteredResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        CompanyEditor.CustomerConnectServiceReference.IsProductRegisteredResponse1 IsProductRegistered(CompanyEditor.CustomerConnectServiceReference.IsProductRegisteredRequest1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://membership.sytafen.com/RegisterMerchantServiceHttpPost/RegisterMercha" +
            "ntRequest", ReplyAction="http://membership.sytafen.com/RegisterMerchantServiceHttpPost/Regis" +
            "terMerchantResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        CompanyEditor.CustomerConnectServiceReference.RegisterMerchantResponse1 RegisterMerchant(CompanyEditor.CustomerConnectServiceReference.RegisterMerchantRequest1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://membership.sytafen.com/RegisterMerchantServiceHttpPost/UpdateMerchant" +
            "RegistrationRequest", ReplyAction="http://membership.sytafen.com/RegisterMerchantServiceHttpPost/UpdateMe" +
            "rchantRegistrationResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        CompanyEditor.CustomerConnectServiceReference.UpdateMerchantRegistrationResponse1 UpdateMerchantRegistration(CompanyEditor.CustomerConnectServiceReference.UpdateMerchantRegistrationRequest1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://membership.sytafen.com/RegisterMerchantServiceHttpPost/RegisterCompan" +
            "iesRequest", ReplyAction="http://membership.sytafen.com/RegisterMerchantServiceHttpPost/Register" +
            "CompaniesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        CompanyEditor.CustomerConnectServiceReference.RegisterCompaniesResponse1 RegisterCompanies(CompanyEditor.CustomerConnectServiceReference.RegisterCompaniesRequest1 request);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://membership.sytafen.com/", ConfigurationName="CustomerConnectServiceReference.RegisterMerchantServiceSoap")]
    public interface RegisterMerchantServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://membership.sytafen.com/IsRegistered", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        int IsRegistered(string AccountId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://membership.sytafen.com/IsProductRegistered", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        int IsProductRegistered(string SerialNumber, string ProductCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://membership.sytafen.com/RegisterMerchant", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        int RegisterMerchant(string MerchantName, string AccountId, string EmailAddress, string Password, string SerialNumbers);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://membership.sytafen.com/UpdateMerchantRegistration", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        int UpdateMerchantRegistration(string AccountId, string NewAccountId, string NewSerialNumbers);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://membership.sytafen.com/RegisterCompanies", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        int RegisterCompanies(string CompaniesConfig);
    }
}
