namespace NiisCore.SmsVasService
{
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.ServiceModel;
    using System.ComponentModel;
    using System.Threading.Tasks;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="smsRequest", WrapperNamespace="http://smsws/xsd", IsWrapped=true)]
    public class smsRequestRequest
    {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://smsws/xsd", Order=0)]
        public string username;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://smsws/xsd", Order=1)]
        public string password;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://smsws/xsd", Order=2)]
        public string msisdn;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://smsws/xsd", Order=3)]
        public string content;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://smsws/xsd", Order=4)]
        public string shortcode;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://smsws/xsd", Order=5)]
        public string alias;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://smsws/xsd", Order=6)]
        public string @params;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://smsws/xsd", Order=7)]
        public string moid;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://smsws/xsd", Order=8)]
        public string serviceid;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://smsws/xsd", Order=9)]
        public string transid;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://smsws/xsd", Order=10)]
        public string datetime;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://smsws/xsd", Order=11)]
        public string datasign;
        
        public smsRequestRequest()
        {
        }
        
        public smsRequestRequest(string username, string password, string msisdn, string content, string shortcode, string alias, string @params, string moid, string serviceid, string transid, string datetime, string datasign)
        {
            this.username = username;
            this.password = password;
            this.msisdn = msisdn;
            this.content = content;
            this.shortcode = shortcode;
            this.alias = alias;
            this.@params = @params;
            this.moid = moid;
            this.serviceid = serviceid;
            this.transid = transid;
            this.datetime = datetime;
            this.datasign = datasign;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="smsRequestResponse", WrapperNamespace="http://smsws/xsd", IsWrapped=true)]
    public class smsRequestResponse
    {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://smsws/xsd", Order=0)]
        public string @return;
        
        public smsRequestResponse()
        {
        }
        
        public smsRequestResponse(string @return)
        {
            this.@return = @return;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://smsws/xsd", ConfigurationName="SmsVasService.smswsPortType")]
    public interface smswsPortType
    {
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Literal)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        smsRequestResponse smsRequest(smsRequestRequest request);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Literal)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        System.Threading.Tasks.Task<smsRequestResponse> smsRequestAsync(smsRequestRequest request);
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class smswsPortTypeClient : System.ServiceModel.ClientBase<smswsPortType>, smswsPortType
    {
        
        public smswsPortTypeClient()
        {
        }
        
        public smswsPortTypeClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }
        
        public smswsPortTypeClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public smswsPortTypeClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public smswsPortTypeClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        smsRequestResponse smswsPortType.smsRequest(smsRequestRequest request)
        {
            return base.Channel.smsRequest(request);
        }
        
        public string smsRequest(string username, string password, string msisdn, string content, string shortcode, string alias, string @params, string moid, string serviceid, string transid, string datetime, string datasign)
        {
            smsRequestRequest inValue = new smsRequestRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.msisdn = msisdn;
            inValue.content = content;
            inValue.shortcode = shortcode;
            inValue.alias = alias;
            inValue.@params = @params;
            inValue.moid = moid;
            inValue.serviceid = serviceid;
            inValue.transid = transid;
            inValue.datetime = datetime;
            inValue.datasign = datasign;
            smsRequestResponse retVal = ((smswsPortType)(this)).smsRequest(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<smsRequestResponse> smswsPortType.smsRequestAsync(smsRequestRequest request)
        {
            return base.Channel.smsRequestAsync(request);
        }
        
        public System.Threading.Tasks.Task<smsRequestResponse> smsRequestAsync(string username, string password, string msisdn, string content, string shortcode, string alias, string @params, string moid, string serviceid, string transid, string datetime, string datasign)
        {
            smsRequestRequest inValue = new smsRequestRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.msisdn = msisdn;
            inValue.content = content;
            inValue.shortcode = shortcode;
            inValue.alias = alias;
            inValue.@params = @params;
            inValue.moid = moid;
            inValue.serviceid = serviceid;
            inValue.transid = transid;
            inValue.datetime = datetime;
            inValue.datasign = datasign;
            return ((smswsPortType)(this)).smsRequestAsync(inValue);
        }
    }
}
