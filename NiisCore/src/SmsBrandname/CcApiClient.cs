namespace NiisCore.SmsBrandname {
    // The service contract and client of the SMS brandname gateway, beside the data types of
    // Reference.cs; written from BulkSms, its only caller. The endpoint comes from the
    // configuration (system.serviceModel/client, contract "SmsBrandname.CcApi").
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://impl.bulkSms.ws/", ConfigurationName="SmsBrandname.CcApi")]
    public interface CcApi {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        result wsCpMt(string User, string Password, string CPCode, string RequestID, string UserID, string ReceiverID, string ServiceID, string CommandCode, string Content, string ContentType);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class CcApiClient : System.ServiceModel.ClientBase<CcApi>, CcApi {
        
        public CcApiClient() {
        }
        
        public CcApiClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public result wsCpMt(string User, string Password, string CPCode, string RequestID, string UserID, string ReceiverID, string ServiceID, string CommandCode, string Content, string ContentType) {
            return base.Channel.wsCpMt(User, Password, CPCode, RequestID, UserID, ReceiverID, ServiceID, CommandCode, Content, ContentType);
        }
    }
}
