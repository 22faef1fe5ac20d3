namespace Business.NiisSmsGateway
{
    using System;
    using Payment.Utility.Object.LoaderObject;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="NiisSmsGateway.IPaymentService")]
    public interface IPaymentService
    {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPaymentService/Topup2", ReplyAction="http://tempuri.org/IPaymentService/Topup2Response")]
        Payment.Utility.Object.LoaderObject.TopupLoaderResult Topup2(string MaTheCao, string Seri);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPaymentService/Topup2", ReplyAction="http://tempuri.org/IPaymentService/Topup2Response")]
        System.Threading.Tasks.Task<Payment.Utility.Object.LoaderObject.TopupLoaderResult> Topup2Async(string MaTheCao, string Seri);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPaymentService/Topup", ReplyAction="http://tempuri.org/IPaymentService/TopupResponse")]
        Payment.Utility.Object.LoaderObject.TopupLoaderResult Topup(string partnerID, string passPhase, string cardSerial, string pinCard, string transId, string provider, string serviceName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPaymentService/Topup", ReplyAction="http://tempuri.org/IPaymentService/TopupResponse")]
        System.Threading.Tasks.Task<Payment.Utility.Object.LoaderObject.TopupLoaderResult> TopupAsync(string partnerID, string passPhase, string cardSerial, string pinCard, string transId, string provider, string serviceName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPaymentService/QueryResultTransaction", ReplyAction="http://tempuri.org/IPaymentService/QueryResultTransactionResponse")]
        Payment.Utility.Object.LoaderObject.TopupLoaderResult QueryResultTransaction(string partnerID, string passPhase, string originTransId, string transId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPaymentService/QueryResultTransaction", ReplyAction="http://tempuri.org/IPaymentService/QueryResultTransactionResponse")]
        System.Threading.Tasks.Task<Payment.Utility.Object.LoaderObject.TopupLoaderResult> QueryResultTransactionAsync(string partnerID, string passPhase, string originTransId, string transId);
    }
}
