/*
 * A client for a remote payment service: each method passes its arguments unchanged to the channel
 * that ClientBase opens and returns the service's TopupLoaderResult. The channel comes from the
 * endpoint configuration, or from a binding and address given by the caller. The synchronous calls
 * block until the reply arrives, while the Async versions return a Task instead. No state is kept
 * beyond the channel itself.
 */
using Payment.Utility.Object.LoaderObject;
using System.Threading.Tasks;

namespace Business.NiisSmsGateway
{
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class PaymentServiceClient : System.ServiceModel.ClientBase<IPaymentService>, IPaymentService {
        
        /// <summary>
        /// Uses the default endpoint configured for IPaymentService in the application's
        /// configuration.
        /// </summary>
        public PaymentServiceClient() {
        }
        
        public PaymentServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public PaymentServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public PaymentServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// Does not read configuration, so the binding and the address must both be supplied in
        /// code.
        /// </summary>
        public PaymentServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        /// <summary>
        /// Sends only MaTheCao and Seri, unlike Topup, which also sends partner credentials and
        /// routing fields.
        /// </summary>
        public TopupLoaderResult Topup2(string MaTheCao, string Seri) {
            return base.Channel.Topup2(MaTheCao, Seri);
        }
        
        public System.Threading.Tasks.Task<TopupLoaderResult> Topup2Async(string MaTheCao, string Seri) {
            return base.Channel.Topup2Async(MaTheCao, Seri);
        }
        
        /// <summary>
        /// Faults from the service arrive as exceptions from Channel, and nothing here catches
        /// them.
        /// </summary>
        public TopupLoaderResult Topup(string partnerID, string passPhase, string cardSerial, string pinCard, string transId, string provider, string serviceName) {
            return base.Channel.Topup(partnerID, passPhase, cardSerial, pinCard, transId, provider, serviceName);
        }
        
        public System.Threading.Tasks.Task<TopupLoaderResult> TopupAsync(string partnerID, string passPhase, string cardSerial, string pinCard, string transId, string provider, string serviceName) {
            return base.Channel.TopupAsync(partnerID, passPhase, cardSerial, pinCard, transId, provider, serviceName);
        }
        
        public TopupLoaderResult QueryResultTransaction(string partnerID, string passPhase, string originTransId, string transId) {
            return base.Channel.QueryResultTransaction(partnerID, passPhase, originTransId, transId);
        }
        
        public System.Threading.Tasks.Task<TopupLoaderResult> QueryResultTransactionAsync(string partnerID, string passPhase, string originTransId, string transId) {
            return base.Channel.QueryResultTransactionAsync(partnerID, passPhase, originTransId, transId);
        }
    }
}
