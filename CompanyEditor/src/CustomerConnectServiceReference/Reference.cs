namespace CompanyEditor.CustomerConnectServiceReference {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://membership.sytafen.com/", ConfigurationName="CustomerConnectServiceReference.RegisterMerchantServiceSoap")]
    public interface RegisterMerchantServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://membership.sytafen.com/IsRegistered", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="IsRegisteredResult")]
        int IsRegistered(string AccountId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://membership.sytafen.com/IsProductRegistered", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="IsProductRegisteredResult")]
        int IsProductRegistered(string SerialNumber, string ProductCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://membership.sytafen.com/RegisterMerchant", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="RegisterMerchantResult")]
        int RegisterMerchant(string MerchantName, string AccountId, string EmailAddress, string Password, string SerialNumbers);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://membership.sytafen.com/UpdateMerchantRegistration", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(UpdateMerchantRegistrationRequest))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="UpdateMerchantRegistrationResult")]
        int UpdateMerchantRegistration(string AccountId, string NewAccountId, string NewSerialNumbers);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://membership.sytafen.com/RegisterCompanies", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="RegisterCompaniesResult")]
        int RegisterCompanies(string CompaniesConfig);
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class RegisterCompaniesResponse {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://membership.sytafen.com/", Order=0)]
        public int @int;
        
        public RegisterCompaniesResponse() {
        }
        
        public RegisterCompaniesResponse(int @int) {
            this.@int = @int;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class RegisterMerchantServiceSoapClient : System.ServiceModel.ClientBase<RegisterMerchantServiceSoap>, RegisterMerchantServiceSoap {
        
        public RegisterMerchantServiceSoapClient() {
        }
        
        public RegisterMerchantServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public RegisterMerchantServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public RegisterMerchantServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public RegisterMerchantServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public int IsRegistered(string AccountId) {
            return base.Channel.IsRegistered(AccountId);
        }
        
        public int IsProductRegistered(string SerialNumber, string ProductCode) {
            return base.Channel.IsProductRegistered(SerialNumber, ProductCode);
        }
        
        public int RegisterMerchant(string MerchantName, string AccountId, string EmailAddress, string Password, string SerialNumbers) {
            return base.Channel.RegisterMerchant(MerchantName, AccountId, EmailAddress, Password, SerialNumbers);
        }
        
        public int UpdateMerchantRegistration(string AccountId, string NewAccountId, string NewSerialNumbers) {
            return base.Channel.UpdateMerchantRegistration(AccountId, NewAccountId, NewSerialNumbers);
        }

        public int RegisterCompanies(string CompaniesConfig) {
            return base.Channel.RegisterCompanies(CompaniesConfig);
        }
    }
}
namespace CompanyEditor.CustomerConnectServiceReference {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class IsRegisteredRequest {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string AccountId;
        
        public IsRegisteredRequest() {
        }
        
        public IsRegisteredRequest(string AccountId) {
            this.AccountId = AccountId;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class RegisterMerchantRequest {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string MerchantName;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string AccountId;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public string EmailAddress;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=3)]
        public string Password;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=4)]
        public string SerialNumbers;
        
        public RegisterMerchantRequest() {
        }
        
        public RegisterMerchantRequest(string MerchantName, string AccountId, string EmailAddress, string Password, string SerialNumbers) {
            this.MerchantName = MerchantName;
            this.AccountId = AccountId;
            this.EmailAddress = EmailAddress;
            this.Password = Password;
            this.SerialNumbers = SerialNumbers;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class UpdateMerchantRegistrationRequest {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string AccountId;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string NewAccountId;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public string NewSerialNumbers;
        
        public UpdateMerchantRegistrationRequest() {
        }
        
        public UpdateMerchantRegistrationRequest(string AccountId, string NewAccountId, string NewSerialNumbers) {
            this.AccountId = AccountId;
            this.NewAccountId = NewAccountId;
            this.NewSerialNumbers = NewSerialNumbers;
        }
    }
}
