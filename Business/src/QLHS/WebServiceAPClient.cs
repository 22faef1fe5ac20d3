namespace QLHS
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class WebServiceAPClient : System.ServiceModel.ClientBase<WebServiceAP>, WebServiceAP
    {
        
        public WebServiceAPClient()
        {
        }
        
        public WebServiceAPClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }
        
        public WebServiceAPClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public WebServiceAPClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public WebServiceAPClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getRecordByIsdnAndDateResponse1 WebServiceAP.getRecordByIsdnAndDate(getRecordByIsdnAndDateRequest request)
        {
            return base.Channel.getRecordByIsdnAndDate(request);
        }
        
        public recordResult getRecordByIsdnAndDate(string isdnAcount, string recordCode, string receiveDate)
        {
            getRecordByIsdnAndDateRequest inValue = new getRecordByIsdnAndDateRequest();
            inValue.isdnAcount = isdnAcount;
            inValue.recordCode = recordCode;
            inValue.receiveDate = receiveDate;
            getRecordByIsdnAndDateResponse1 retVal = ((WebServiceAP)(this)).getRecordByIsdnAndDate(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getRecordByIsdnAndDateResponse1> WebServiceAP.getRecordByIsdnAndDateAsync(getRecordByIsdnAndDateRequest request)
        {
            return base.Channel.getRecordByIsdnAndDateAsync(request);
        }
        
        public System.Threading.Tasks.Task<getRecordByIsdnAndDateResponse1> getRecordByIsdnAndDateAsync(string isdnAcount, string recordCode, string receiveDate)
        {
            getRecordByIsdnAndDateRequest inValue = new getRecordByIsdnAndDateRequest();
            inValue.isdnAcount = isdnAcount;
            inValue.recordCode = recordCode;
            inValue.receiveDate = receiveDate;
            return ((WebServiceAP)(this)).getRecordByIsdnAndDateAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        checkUserCAResponse1 WebServiceAP.checkUserCA(checkUserCARequest request)
        {
            return base.Channel.checkUserCA(request);
        }
        
        public int checkUserCA(string listActionCode, string staffCode, string serviceType)
        {
            checkUserCARequest inValue = new checkUserCARequest();
            inValue.listActionCode = listActionCode;
            inValue.staffCode = staffCode;
            inValue.serviceType = serviceType;
            checkUserCAResponse1 retVal = ((WebServiceAP)(this)).checkUserCA(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<checkUserCAResponse1> WebServiceAP.checkUserCAAsync(checkUserCARequest request)
        {
            return base.Channel.checkUserCAAsync(request);
        }
        
        public System.Threading.Tasks.Task<checkUserCAResponse1> checkUserCAAsync(string listActionCode, string staffCode, string serviceType)
        {
            checkUserCARequest inValue = new checkUserCARequest();
            inValue.listActionCode = listActionCode;
            inValue.staffCode = staffCode;
            inValue.serviceType = serviceType;
            return ((WebServiceAP)(this)).checkUserCAAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        checkUserBankplusResponse1 WebServiceAP.checkUserBankplus(checkUserBankplusRequest request)
        {
            return base.Channel.checkUserBankplus(request);
        }
        
        public int checkUserBankplus(string listActionCode, string staffCode, string serviceType, string limitDay)
        {
            checkUserBankplusRequest inValue = new checkUserBankplusRequest();
            inValue.listActionCode = listActionCode;
            inValue.staffCode = staffCode;
            inValue.serviceType = serviceType;
            inValue.limitDay = limitDay;
            checkUserBankplusResponse1 retVal = ((WebServiceAP)(this)).checkUserBankplus(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<checkUserBankplusResponse1> WebServiceAP.checkUserBankplusAsync(checkUserBankplusRequest request)
        {
            return base.Channel.checkUserBankplusAsync(request);
        }
        
        public System.Threading.Tasks.Task<checkUserBankplusResponse1> checkUserBankplusAsync(string listActionCode, string staffCode, string serviceType, string limitDay)
        {
            checkUserBankplusRequest inValue = new checkUserBankplusRequest();
            inValue.listActionCode = listActionCode;
            inValue.staffCode = staffCode;
            inValue.serviceType = serviceType;
            inValue.limitDay = limitDay;
            return ((WebServiceAP)(this)).checkUserBankplusAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getListActionRecordByRegTypeAndCusTypeResponse1 WebServiceAP.getListActionRecordByRegTypeAndCusType(getListActionRecordByRegTypeAndCusTypeRequest request)
        {
            return base.Channel.getListActionRecordByRegTypeAndCusType(request);
        }
        
        public actionRecordResult getListActionRecordByRegTypeAndCusType(string username, string password, string requestType, string cusType)
        {
            getListActionRecordByRegTypeAndCusTypeRequest inValue = new getListActionRecordByRegTypeAndCusTypeRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.requestType = requestType;
            inValue.cusType = cusType;
            getListActionRecordByRegTypeAndCusTypeResponse1 retVal = ((WebServiceAP)(this)).getListActionRecordByRegTypeAndCusType(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getListActionRecordByRegTypeAndCusTypeResponse1> WebServiceAP.getListActionRecordByRegTypeAndCusTypeAsync(getListActionRecordByRegTypeAndCusTypeRequest request)
        {
            return base.Channel.getListActionRecordByRegTypeAndCusTypeAsync(request);
        }
        
        public System.Threading.Tasks.Task<getListActionRecordByRegTypeAndCusTypeResponse1> getListActionRecordByRegTypeAndCusTypeAsync(string username, string password, string requestType, string cusType)
        {
            getListActionRecordByRegTypeAndCusTypeRequest inValue = new getListActionRecordByRegTypeAndCusTypeRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.requestType = requestType;
            inValue.cusType = cusType;
            return ((WebServiceAP)(this)).getListActionRecordByRegTypeAndCusTypeAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        insertRecordProfileWithNotScanResponse1 WebServiceAP.insertRecordProfileWithNotScan(insertRecordProfileWithNotScanRequest request)
        {
            return base.Channel.insertRecordProfileWithNotScan(request);
        }
        
        public recordResult insertRecordProfileWithNotScan(actionProfile actionProfile, long recordTypeId, string recordPath, long staffId, string staffScan, string recordNameScan, long serverId)
        {
            insertRecordProfileWithNotScanRequest inValue = new insertRecordProfileWithNotScanRequest();
            inValue.actionProfile = actionProfile;
            inValue.recordTypeId = recordTypeId;
            inValue.recordPath = recordPath;
            inValue.staffId = staffId;
            inValue.staffScan = staffScan;
            inValue.recordNameScan = recordNameScan;
            inValue.serverId = serverId;
            insertRecordProfileWithNotScanResponse1 retVal = ((WebServiceAP)(this)).insertRecordProfileWithNotScan(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<insertRecordProfileWithNotScanResponse1> WebServiceAP.insertRecordProfileWithNotScanAsync(insertRecordProfileWithNotScanRequest request)
        {
            return base.Channel.insertRecordProfileWithNotScanAsync(request);
        }
        
        public System.Threading.Tasks.Task<insertRecordProfileWithNotScanResponse1> insertRecordProfileWithNotScanAsync(actionProfile actionProfile, long recordTypeId, string recordPath, long staffId, string staffScan, string recordNameScan, long serverId)
        {
            insertRecordProfileWithNotScanRequest inValue = new insertRecordProfileWithNotScanRequest();
            inValue.actionProfile = actionProfile;
            inValue.recordTypeId = recordTypeId;
            inValue.recordPath = recordPath;
            inValue.staffId = staffId;
            inValue.staffScan = staffScan;
            inValue.recordNameScan = recordNameScan;
            inValue.serverId = serverId;
            return ((WebServiceAP)(this)).insertRecordProfileWithNotScanAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getRecordByIsdnAndDateAndRequestTypeResponse1 WebServiceAP.getRecordByIsdnAndDateAndRequestType(getRecordByIsdnAndDateAndRequestTypeRequest request)
        {
            return base.Channel.getRecordByIsdnAndDateAndRequestType(request);
        }
        
        public recordResult getRecordByIsdnAndDateAndRequestType(string isdnAcount, string requestType, string receiveDate)
        {
            getRecordByIsdnAndDateAndRequestTypeRequest inValue = new getRecordByIsdnAndDateAndRequestTypeRequest();
            inValue.isdnAcount = isdnAcount;
            inValue.requestType = requestType;
            inValue.receiveDate = receiveDate;
            getRecordByIsdnAndDateAndRequestTypeResponse1 retVal = ((WebServiceAP)(this)).getRecordByIsdnAndDateAndRequestType(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getRecordByIsdnAndDateAndRequestTypeResponse1> WebServiceAP.getRecordByIsdnAndDateAndRequestTypeAsync(getRecordByIsdnAndDateAndRequestTypeRequest request)
        {
            return base.Channel.getRecordByIsdnAndDateAndRequestTypeAsync(request);
        }
        
        public System.Threading.Tasks.Task<getRecordByIsdnAndDateAndRequestTypeResponse1> getRecordByIsdnAndDateAndRequestTypeAsync(string isdnAcount, string requestType, string receiveDate)
        {
            getRecordByIsdnAndDateAndRequestTypeRequest inValue = new getRecordByIsdnAndDateAndRequestTypeRequest();
            inValue.isdnAcount = isdnAcount;
            inValue.requestType = requestType;
            inValue.receiveDate = receiveDate;
            return ((WebServiceAP)(this)).getRecordByIsdnAndDateAndRequestTypeAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getRecordByIsdnAndServiceTypeResponse1 WebServiceAP.getRecordByIsdnAndServiceType(getRecordByIsdnAndServiceTypeRequest request)
        {
            return base.Channel.getRecordByIsdnAndServiceType(request);
        }
        
        public recordResult getRecordByIsdnAndServiceType(string isdnAcount, string serviceType, string prepaid)
        {
            getRecordByIsdnAndServiceTypeRequest inValue = new getRecordByIsdnAndServiceTypeRequest();
            inValue.isdnAcount = isdnAcount;
            inValue.serviceType = serviceType;
            inValue.prepaid = prepaid;
            getRecordByIsdnAndServiceTypeResponse1 retVal = ((WebServiceAP)(this)).getRecordByIsdnAndServiceType(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getRecordByIsdnAndServiceTypeResponse1> WebServiceAP.getRecordByIsdnAndServiceTypeAsync(getRecordByIsdnAndServiceTypeRequest request)
        {
            return base.Channel.getRecordByIsdnAndServiceTypeAsync(request);
        }
        
        public System.Threading.Tasks.Task<getRecordByIsdnAndServiceTypeResponse1> getRecordByIsdnAndServiceTypeAsync(string isdnAcount, string serviceType, string prepaid)
        {
            getRecordByIsdnAndServiceTypeRequest inValue = new getRecordByIsdnAndServiceTypeRequest();
            inValue.isdnAcount = isdnAcount;
            inValue.serviceType = serviceType;
            inValue.prepaid = prepaid;
            return ((WebServiceAP)(this)).getRecordByIsdnAndServiceTypeAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getActionProfileResponse1 WebServiceAP.getActionProfile(getActionProfileRequest request)
        {
            return base.Channel.getActionProfile(request);
        }
        
        public actionProfileResult getActionProfile(string username, string password, string[] lstIsdnAccount, string serviceType, string actionCode, string staffCode, string fromDate, string toDate)
        {
            getActionProfileRequest inValue = new getActionProfileRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.lstIsdnAccount = lstIsdnAccount;
            inValue.serviceType = serviceType;
            inValue.actionCode = actionCode;
            inValue.staffCode = staffCode;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            getActionProfileResponse1 retVal = ((WebServiceAP)(this)).getActionProfile(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getActionProfileResponse1> WebServiceAP.getActionProfileAsync(getActionProfileRequest request)
        {
            return base.Channel.getActionProfileAsync(request);
        }
        
        public System.Threading.Tasks.Task<getActionProfileResponse1> getActionProfileAsync(string username, string password, string[] lstIsdnAccount, string serviceType, string actionCode, string staffCode, string fromDate, string toDate)
        {
            getActionProfileRequest inValue = new getActionProfileRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.lstIsdnAccount = lstIsdnAccount;
            inValue.serviceType = serviceType;
            inValue.actionCode = actionCode;
            inValue.staffCode = staffCode;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            return ((WebServiceAP)(this)).getActionProfileAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getListActionRecordByActionProfileIdResponse1 WebServiceAP.getListActionRecordByActionProfileId(getListActionRecordByActionProfileIdRequest request)
        {
            return base.Channel.getListActionRecordByActionProfileId(request);
        }
        
        public actionRecordResult getListActionRecordByActionProfileId(string username, string password, string actionProfileId)
        {
            getListActionRecordByActionProfileIdRequest inValue = new getListActionRecordByActionProfileIdRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionProfileId = actionProfileId;
            getListActionRecordByActionProfileIdResponse1 retVal = ((WebServiceAP)(this)).getListActionRecordByActionProfileId(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getListActionRecordByActionProfileIdResponse1> WebServiceAP.getListActionRecordByActionProfileIdAsync(getListActionRecordByActionProfileIdRequest request)
        {
            return base.Channel.getListActionRecordByActionProfileIdAsync(request);
        }
        
        public System.Threading.Tasks.Task<getListActionRecordByActionProfileIdResponse1> getListActionRecordByActionProfileIdAsync(string username, string password, string actionProfileId)
        {
            getListActionRecordByActionProfileIdRequest inValue = new getListActionRecordByActionProfileIdRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionProfileId = actionProfileId;
            return ((WebServiceAP)(this)).getListActionRecordByActionProfileIdAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        updateActionProfileResponse1 WebServiceAP.updateActionProfile(updateActionProfileRequest request)
        {
            return base.Channel.updateActionProfile(request);
        }
        
        public actionProfileResult updateActionProfile(string username, string password, string actionProfileId, string staffCode, string scanDatetime)
        {
            updateActionProfileRequest inValue = new updateActionProfileRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionProfileId = actionProfileId;
            inValue.staffCode = staffCode;
            inValue.scanDatetime = scanDatetime;
            updateActionProfileResponse1 retVal = ((WebServiceAP)(this)).updateActionProfile(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<updateActionProfileResponse1> WebServiceAP.updateActionProfileAsync(updateActionProfileRequest request)
        {
            return base.Channel.updateActionProfileAsync(request);
        }
        
        public System.Threading.Tasks.Task<updateActionProfileResponse1> updateActionProfileAsync(string username, string password, string actionProfileId, string staffCode, string scanDatetime)
        {
            updateActionProfileRequest inValue = new updateActionProfileRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionProfileId = actionProfileId;
            inValue.staffCode = staffCode;
            inValue.scanDatetime = scanDatetime;
            return ((WebServiceAP)(this)).updateActionProfileAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getRecordByIsdnAndActionCodeAndDateResponse1 WebServiceAP.getRecordByIsdnAndActionCodeAndDate(getRecordByIsdnAndActionCodeAndDateRequest request)
        {
            return base.Channel.getRecordByIsdnAndActionCodeAndDate(request);
        }
        
        public recordResult getRecordByIsdnAndActionCodeAndDate(string username, string password, string isdnOld, string isdnNew, string type, string actionDate)
        {
            getRecordByIsdnAndActionCodeAndDateRequest inValue = new getRecordByIsdnAndActionCodeAndDateRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.isdnOld = isdnOld;
            inValue.isdnNew = isdnNew;
            inValue.type = type;
            inValue.actionDate = actionDate;
            getRecordByIsdnAndActionCodeAndDateResponse1 retVal = ((WebServiceAP)(this)).getRecordByIsdnAndActionCodeAndDate(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getRecordByIsdnAndActionCodeAndDateResponse1> WebServiceAP.getRecordByIsdnAndActionCodeAndDateAsync(getRecordByIsdnAndActionCodeAndDateRequest request)
        {
            return base.Channel.getRecordByIsdnAndActionCodeAndDateAsync(request);
        }
        
        public System.Threading.Tasks.Task<getRecordByIsdnAndActionCodeAndDateResponse1> getRecordByIsdnAndActionCodeAndDateAsync(string username, string password, string isdnOld, string isdnNew, string type, string actionDate)
        {
            getRecordByIsdnAndActionCodeAndDateRequest inValue = new getRecordByIsdnAndActionCodeAndDateRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.isdnOld = isdnOld;
            inValue.isdnNew = isdnNew;
            inValue.type = type;
            inValue.actionDate = actionDate;
            return ((WebServiceAP)(this)).getRecordByIsdnAndActionCodeAndDateAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getActionProfileForCMResponse1 WebServiceAP.getActionProfileForCM(getActionProfileForCMRequest request)
        {
            return base.Channel.getActionProfileForCM(request);
        }
        
        public actionProfileResult getActionProfileForCM(string username, string password, string isdnAccount, string idNo, string fromDate, string toDate, string type)
        {
            getActionProfileForCMRequest inValue = new getActionProfileForCMRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.isdnAccount = isdnAccount;
            inValue.idNo = idNo;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            inValue.type = type;
            getActionProfileForCMResponse1 retVal = ((WebServiceAP)(this)).getActionProfileForCM(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getActionProfileForCMResponse1> WebServiceAP.getActionProfileForCMAsync(getActionProfileForCMRequest request)
        {
            return base.Channel.getActionProfileForCMAsync(request);
        }
        
        public System.Threading.Tasks.Task<getActionProfileForCMResponse1> getActionProfileForCMAsync(string username, string password, string isdnAccount, string idNo, string fromDate, string toDate, string type)
        {
            getActionProfileForCMRequest inValue = new getActionProfileForCMRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.isdnAccount = isdnAccount;
            inValue.idNo = idNo;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            inValue.type = type;
            return ((WebServiceAP)(this)).getActionProfileForCMAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        viewFileVerificationContractResponse1 WebServiceAP.viewFileVerificationContract(viewFileVerificationContractRequest request)
        {
            return base.Channel.viewFileVerificationContract(request);
        }
        
        public actionVerificationResult viewFileVerificationContract(string contractId, string verifyDate)
        {
            viewFileVerificationContractRequest inValue = new viewFileVerificationContractRequest();
            inValue.contractId = contractId;
            inValue.verifyDate = verifyDate;
            viewFileVerificationContractResponse1 retVal = ((WebServiceAP)(this)).viewFileVerificationContract(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<viewFileVerificationContractResponse1> WebServiceAP.viewFileVerificationContractAsync(viewFileVerificationContractRequest request)
        {
            return base.Channel.viewFileVerificationContractAsync(request);
        }
        
        public System.Threading.Tasks.Task<viewFileVerificationContractResponse1> viewFileVerificationContractAsync(string contractId, string verifyDate)
        {
            viewFileVerificationContractRequest inValue = new viewFileVerificationContractRequest();
            inValue.contractId = contractId;
            inValue.verifyDate = verifyDate;
            return ((WebServiceAP)(this)).viewFileVerificationContractAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getListRecordPospaidResponse1 WebServiceAP.getListRecordPospaid(getListRecordPospaidRequest request)
        {
            return base.Channel.getListRecordPospaid(request);
        }
        
        public listRecordTypeResult getListRecordPospaid(string username, string password, string actionCode, long reasonId, string cusType, string serviceType, string subType)
        {
            getListRecordPospaidRequest inValue = new getListRecordPospaidRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionCode = actionCode;
            inValue.reasonId = reasonId;
            inValue.cusType = cusType;
            inValue.serviceType = serviceType;
            inValue.subType = subType;
            getListRecordPospaidResponse1 retVal = ((WebServiceAP)(this)).getListRecordPospaid(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getListRecordPospaidResponse1> WebServiceAP.getListRecordPospaidAsync(getListRecordPospaidRequest request)
        {
            return base.Channel.getListRecordPospaidAsync(request);
        }
        
        public System.Threading.Tasks.Task<getListRecordPospaidResponse1> getListRecordPospaidAsync(string username, string password, string actionCode, long reasonId, string cusType, string serviceType, string subType)
        {
            getListRecordPospaidRequest inValue = new getListRecordPospaidRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionCode = actionCode;
            inValue.reasonId = reasonId;
            inValue.cusType = cusType;
            inValue.serviceType = serviceType;
            inValue.subType = subType;
            return ((WebServiceAP)(this)).getListRecordPospaidAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getListRecordPrepaidResponse1 WebServiceAP.getListRecordPrepaid(getListRecordPrepaidRequest request)
        {
            return base.Channel.getListRecordPrepaid(request);
        }
        
        public listRecordTypeResult getListRecordPrepaid(string username, string password, string actionCode, long reasonId, string cusType, string productCode, string serviceTypes)
        {
            getListRecordPrepaidRequest inValue = new getListRecordPrepaidRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionCode = actionCode;
            inValue.reasonId = reasonId;
            inValue.cusType = cusType;
            inValue.productCode = productCode;
            inValue.serviceTypes = serviceTypes;
            getListRecordPrepaidResponse1 retVal = ((WebServiceAP)(this)).getListRecordPrepaid(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getListRecordPrepaidResponse1> WebServiceAP.getListRecordPrepaidAsync(getListRecordPrepaidRequest request)
        {
            return base.Channel.getListRecordPrepaidAsync(request);
        }
        
        public System.Threading.Tasks.Task<getListRecordPrepaidResponse1> getListRecordPrepaidAsync(string username, string password, string actionCode, long reasonId, string cusType, string productCode, string serviceTypes)
        {
            getListRecordPrepaidRequest inValue = new getListRecordPrepaidRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionCode = actionCode;
            inValue.reasonId = reasonId;
            inValue.cusType = cusType;
            inValue.productCode = productCode;
            inValue.serviceTypes = serviceTypes;
            return ((WebServiceAP)(this)).getListRecordPrepaidAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getListProfileStatusResponse1 WebServiceAP.getListProfileStatus(getListProfileStatusRequest request)
        {
            return base.Channel.getListProfileStatus(request);
        }
        
        public objectProfileResult getListProfileStatus(string username, string password, objectProfile[] objectProfile)
        {
            getListProfileStatusRequest inValue = new getListProfileStatusRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.objectProfile = objectProfile;
            getListProfileStatusResponse1 retVal = ((WebServiceAP)(this)).getListProfileStatus(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getListProfileStatusResponse1> WebServiceAP.getListProfileStatusAsync(getListProfileStatusRequest request)
        {
            return base.Channel.getListProfileStatusAsync(request);
        }
        
        public System.Threading.Tasks.Task<getListProfileStatusResponse1> getListProfileStatusAsync(string username, string password, objectProfile[] objectProfile)
        {
            getListProfileStatusRequest inValue = new getListProfileStatusRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.objectProfile = objectProfile;
            return ((WebServiceAP)(this)).getListProfileStatusAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getRecordBBNTByIsdnAndServiceTypeResponse1 WebServiceAP.getRecordBBNTByIsdnAndServiceType(getRecordBBNTByIsdnAndServiceTypeRequest request)
        {
            return base.Channel.getRecordBBNTByIsdnAndServiceType(request);
        }
        
        public recordResult getRecordBBNTByIsdnAndServiceType(string isdnAcount, string serviceType, string prepaid)
        {
            getRecordBBNTByIsdnAndServiceTypeRequest inValue = new getRecordBBNTByIsdnAndServiceTypeRequest();
            inValue.isdnAcount = isdnAcount;
            inValue.serviceType = serviceType;
            inValue.prepaid = prepaid;
            getRecordBBNTByIsdnAndServiceTypeResponse1 retVal = ((WebServiceAP)(this)).getRecordBBNTByIsdnAndServiceType(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getRecordBBNTByIsdnAndServiceTypeResponse1> WebServiceAP.getRecordBBNTByIsdnAndServiceTypeAsync(getRecordBBNTByIsdnAndServiceTypeRequest request)
        {
            return base.Channel.getRecordBBNTByIsdnAndServiceTypeAsync(request);
        }
        
        public System.Threading.Tasks.Task<getRecordBBNTByIsdnAndServiceTypeResponse1> getRecordBBNTByIsdnAndServiceTypeAsync(string isdnAcount, string serviceType, string prepaid)
        {
            getRecordBBNTByIsdnAndServiceTypeRequest inValue = new getRecordBBNTByIsdnAndServiceTypeRequest();
            inValue.isdnAcount = isdnAcount;
            inValue.serviceType = serviceType;
            inValue.prepaid = prepaid;
            return ((WebServiceAP)(this)).getRecordBBNTByIsdnAndServiceTypeAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getIncorectProfileFormBCCSResponse1 WebServiceAP.getIncorectProfileFormBCCS(getIncorectProfileFormBCCSRequest request)
        {
            return base.Channel.getIncorectProfileFormBCCS(request);
        }
        
        public actionProfileResult getIncorectProfileFormBCCS(string username, string password, string isdnAccount, string staffCode, string shopCode, string fromDate, string toDate, string contractNo, string actionCode, string typeProfile, string idNo, string[] lstStatus, long serviceId)
        {
            getIncorectProfileFormBCCSRequest inValue = new getIncorectProfileFormBCCSRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.isdnAccount = isdnAccount;
            inValue.staffCode = staffCode;
            inValue.shopCode = shopCode;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            inValue.contractNo = contractNo;
            inValue.actionCode = actionCode;
            inValue.typeProfile = typeProfile;
            inValue.idNo = idNo;
            inValue.lstStatus = lstStatus;
            inValue.serviceId = serviceId;
            getIncorectProfileFormBCCSResponse1 retVal = ((WebServiceAP)(this)).getIncorectProfileFormBCCS(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getIncorectProfileFormBCCSResponse1> WebServiceAP.getIncorectProfileFormBCCSAsync(getIncorectProfileFormBCCSRequest request)
        {
            return base.Channel.getIncorectProfileFormBCCSAsync(request);
        }
        
        public System.Threading.Tasks.Task<getIncorectProfileFormBCCSResponse1> getIncorectProfileFormBCCSAsync(string username, string password, string isdnAccount, string staffCode, string shopCode, string fromDate, string toDate, string contractNo, string actionCode, string typeProfile, string idNo, string[] lstStatus, long serviceId)
        {
            getIncorectProfileFormBCCSRequest inValue = new getIncorectProfileFormBCCSRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.isdnAccount = isdnAccount;
            inValue.staffCode = staffCode;
            inValue.shopCode = shopCode;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            inValue.contractNo = contractNo;
            inValue.actionCode = actionCode;
            inValue.typeProfile = typeProfile;
            inValue.idNo = idNo;
            inValue.lstStatus = lstStatus;
            inValue.serviceId = serviceId;
            return ((WebServiceAP)(this)).getIncorectProfileFormBCCSAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getIncorectRecordByActionProfileIdResponse1 WebServiceAP.getIncorectRecordByActionProfileId(getIncorectRecordByActionProfileIdRequest request)
        {
            return base.Channel.getIncorectRecordByActionProfileId(request);
        }
        
        public recordResult getIncorectRecordByActionProfileId(string username, string password, string actionProfileId, string typeStatus, string typeProfile)
        {
            getIncorectRecordByActionProfileIdRequest inValue = new getIncorectRecordByActionProfileIdRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionProfileId = actionProfileId;
            inValue.typeStatus = typeStatus;
            inValue.typeProfile = typeProfile;
            getIncorectRecordByActionProfileIdResponse1 retVal = ((WebServiceAP)(this)).getIncorectRecordByActionProfileId(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getIncorectRecordByActionProfileIdResponse1> WebServiceAP.getIncorectRecordByActionProfileIdAsync(getIncorectRecordByActionProfileIdRequest request)
        {
            return base.Channel.getIncorectRecordByActionProfileIdAsync(request);
        }
        
        public System.Threading.Tasks.Task<getIncorectRecordByActionProfileIdResponse1> getIncorectRecordByActionProfileIdAsync(string username, string password, string actionProfileId, string typeStatus, string typeProfile)
        {
            getIncorectRecordByActionProfileIdRequest inValue = new getIncorectRecordByActionProfileIdRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionProfileId = actionProfileId;
            inValue.typeStatus = typeStatus;
            inValue.typeProfile = typeProfile;
            return ((WebServiceAP)(this)).getIncorectRecordByActionProfileIdAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        attachFileRecordFromMBCCSResponse1 WebServiceAP.attachFileRecordFromMBCCS(attachFileRecordFromMBCCSRequest request)
        {
            return base.Channel.attachFileRecordFromMBCCS(request);
        }
        
        public recordResult attachFileRecordFromMBCCS(string username, string password, string actionProfileId, string staffCode, string typeProfile, string typeStatus, @record[] lstObjectRecord)
        {
            attachFileRecordFromMBCCSRequest inValue = new attachFileRecordFromMBCCSRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionProfileId = actionProfileId;
            inValue.staffCode = staffCode;
            inValue.typeProfile = typeProfile;
            inValue.typeStatus = typeStatus;
            inValue.lstObjectRecord = lstObjectRecord;
            attachFileRecordFromMBCCSResponse1 retVal = ((WebServiceAP)(this)).attachFileRecordFromMBCCS(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<attachFileRecordFromMBCCSResponse1> WebServiceAP.attachFileRecordFromMBCCSAsync(attachFileRecordFromMBCCSRequest request)
        {
            return base.Channel.attachFileRecordFromMBCCSAsync(request);
        }
        
        public System.Threading.Tasks.Task<attachFileRecordFromMBCCSResponse1> attachFileRecordFromMBCCSAsync(string username, string password, string actionProfileId, string staffCode, string typeProfile, string typeStatus, @record[] lstObjectRecord)
        {
            attachFileRecordFromMBCCSRequest inValue = new attachFileRecordFromMBCCSRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionProfileId = actionProfileId;
            inValue.staffCode = staffCode;
            inValue.typeProfile = typeProfile;
            inValue.typeStatus = typeStatus;
            inValue.lstObjectRecord = lstObjectRecord;
            return ((WebServiceAP)(this)).attachFileRecordFromMBCCSAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        insertActionProfileGroupResponse1 WebServiceAP.insertActionProfileGroup(insertActionProfileGroupRequest request)
        {
            return base.Channel.insertActionProfileGroup(request);
        }
        
        public actionProfileGroupResult insertActionProfileGroup(string username, string password, string oldActionAuditId, long[] lstActionAuditId, long[] lstRecordTypeId)
        {
            insertActionProfileGroupRequest inValue = new insertActionProfileGroupRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.oldActionAuditId = oldActionAuditId;
            inValue.lstActionAuditId = lstActionAuditId;
            inValue.lstRecordTypeId = lstRecordTypeId;
            insertActionProfileGroupResponse1 retVal = ((WebServiceAP)(this)).insertActionProfileGroup(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<insertActionProfileGroupResponse1> WebServiceAP.insertActionProfileGroupAsync(insertActionProfileGroupRequest request)
        {
            return base.Channel.insertActionProfileGroupAsync(request);
        }
        
        public System.Threading.Tasks.Task<insertActionProfileGroupResponse1> insertActionProfileGroupAsync(string username, string password, string oldActionAuditId, long[] lstActionAuditId, long[] lstRecordTypeId)
        {
            insertActionProfileGroupRequest inValue = new insertActionProfileGroupRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.oldActionAuditId = oldActionAuditId;
            inValue.lstActionAuditId = lstActionAuditId;
            inValue.lstRecordTypeId = lstRecordTypeId;
            return ((WebServiceAP)(this)).insertActionProfileGroupAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getActionProfileForMBCCSResponse1 WebServiceAP.getActionProfileForMBCCS(getActionProfileForMBCCSRequest request)
        {
            return base.Channel.getActionProfileForMBCCS(request);
        }
        
        public actionProfileResult getActionProfileForMBCCS(string username, string password, string fromDate, string toDate, string isdnAccount, string prepaid, string shopCode, string staffCode, string contractNo, string idNo, string permission)
        {
            getActionProfileForMBCCSRequest inValue = new getActionProfileForMBCCSRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            inValue.isdnAccount = isdnAccount;
            inValue.prepaid = prepaid;
            inValue.shopCode = shopCode;
            inValue.staffCode = staffCode;
            inValue.contractNo = contractNo;
            inValue.idNo = idNo;
            inValue.permission = permission;
            getActionProfileForMBCCSResponse1 retVal = ((WebServiceAP)(this)).getActionProfileForMBCCS(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getActionProfileForMBCCSResponse1> WebServiceAP.getActionProfileForMBCCSAsync(getActionProfileForMBCCSRequest request)
        {
            return base.Channel.getActionProfileForMBCCSAsync(request);
        }
        
        public System.Threading.Tasks.Task<getActionProfileForMBCCSResponse1> getActionProfileForMBCCSAsync(string username, string password, string fromDate, string toDate, string isdnAccount, string prepaid, string shopCode, string staffCode, string contractNo, string idNo, string permission)
        {
            getActionProfileForMBCCSRequest inValue = new getActionProfileForMBCCSRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            inValue.isdnAccount = isdnAccount;
            inValue.prepaid = prepaid;
            inValue.shopCode = shopCode;
            inValue.staffCode = staffCode;
            inValue.contractNo = contractNo;
            inValue.idNo = idNo;
            inValue.permission = permission;
            return ((WebServiceAP)(this)).getActionProfileForMBCCSAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getRecordByActionProfileIdResponse1 WebServiceAP.getRecordByActionProfileId(getRecordByActionProfileIdRequest request)
        {
            return base.Channel.getRecordByActionProfileId(request);
        }
        
        public recordResult getRecordByActionProfileId(string username, string password, string actionProfileId)
        {
            getRecordByActionProfileIdRequest inValue = new getRecordByActionProfileIdRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionProfileId = actionProfileId;
            getRecordByActionProfileIdResponse1 retVal = ((WebServiceAP)(this)).getRecordByActionProfileId(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getRecordByActionProfileIdResponse1> WebServiceAP.getRecordByActionProfileIdAsync(getRecordByActionProfileIdRequest request)
        {
            return base.Channel.getRecordByActionProfileIdAsync(request);
        }
        
        public System.Threading.Tasks.Task<getRecordByActionProfileIdResponse1> getRecordByActionProfileIdAsync(string username, string password, string actionProfileId)
        {
            getRecordByActionProfileIdRequest inValue = new getRecordByActionProfileIdRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionProfileId = actionProfileId;
            return ((WebServiceAP)(this)).getRecordByActionProfileIdAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        insertActionProfileResponse1 WebServiceAP.insertActionProfile(insertActionProfileRequest request)
        {
            return base.Channel.insertActionProfile(request);
        }
        
        public actionProfileResult insertActionProfile(string username, string password, actionProfile actionProfile)
        {
            insertActionProfileRequest inValue = new insertActionProfileRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionProfile = actionProfile;
            insertActionProfileResponse1 retVal = ((WebServiceAP)(this)).insertActionProfile(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<insertActionProfileResponse1> WebServiceAP.insertActionProfileAsync(insertActionProfileRequest request)
        {
            return base.Channel.insertActionProfileAsync(request);
        }
        
        public System.Threading.Tasks.Task<insertActionProfileResponse1> insertActionProfileAsync(string username, string password, actionProfile actionProfile)
        {
            insertActionProfileRequest inValue = new insertActionProfileRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionProfile = actionProfile;
            return ((WebServiceAP)(this)).insertActionProfileAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        updateProfileRecordResponse1 WebServiceAP.updateProfileRecord(updateProfileRecordRequest request)
        {
            return base.Channel.updateProfileRecord(request);
        }
        
        public actionProfileResult updateProfileRecord(string username, string password, actionProfile actionProfile)
        {
            updateProfileRecordRequest inValue = new updateProfileRecordRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionProfile = actionProfile;
            updateProfileRecordResponse1 retVal = ((WebServiceAP)(this)).updateProfileRecord(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<updateProfileRecordResponse1> WebServiceAP.updateProfileRecordAsync(updateProfileRecordRequest request)
        {
            return base.Channel.updateProfileRecordAsync(request);
        }
        
        public System.Threading.Tasks.Task<updateProfileRecordResponse1> updateProfileRecordAsync(string username, string password, actionProfile actionProfile)
        {
            updateProfileRecordRequest inValue = new updateProfileRecordRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionProfile = actionProfile;
            return ((WebServiceAP)(this)).updateProfileRecordAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        reportProfileDetailResponse1 WebServiceAP.reportProfileDetail(reportProfileDetailRequest request)
        {
            return base.Channel.reportProfileDetail(request);
        }
        
        public reportProfileResult reportProfileDetail(string username, string password, string[] lstStatus, string staffCode, string actionCode, string fromDate, string toDate)
        {
            reportProfileDetailRequest inValue = new reportProfileDetailRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.lstStatus = lstStatus;
            inValue.staffCode = staffCode;
            inValue.actionCode = actionCode;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            reportProfileDetailResponse1 retVal = ((WebServiceAP)(this)).reportProfileDetail(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<reportProfileDetailResponse1> WebServiceAP.reportProfileDetailAsync(reportProfileDetailRequest request)
        {
            return base.Channel.reportProfileDetailAsync(request);
        }
        
        public System.Threading.Tasks.Task<reportProfileDetailResponse1> reportProfileDetailAsync(string username, string password, string[] lstStatus, string staffCode, string actionCode, string fromDate, string toDate)
        {
            reportProfileDetailRequest inValue = new reportProfileDetailRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.lstStatus = lstStatus;
            inValue.staffCode = staffCode;
            inValue.actionCode = actionCode;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            return ((WebServiceAP)(this)).reportProfileDetailAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        reportProfileTotalResponse1 WebServiceAP.reportProfileTotal(reportProfileTotalRequest request)
        {
            return base.Channel.reportProfileTotal(request);
        }
        
        public reportProfileResult reportProfileTotal(string username, string password, string staffCode, string actionCode, string fromDate, string toDate)
        {
            reportProfileTotalRequest inValue = new reportProfileTotalRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.staffCode = staffCode;
            inValue.actionCode = actionCode;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            reportProfileTotalResponse1 retVal = ((WebServiceAP)(this)).reportProfileTotal(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<reportProfileTotalResponse1> WebServiceAP.reportProfileTotalAsync(reportProfileTotalRequest request)
        {
            return base.Channel.reportProfileTotalAsync(request);
        }
        
        public System.Threading.Tasks.Task<reportProfileTotalResponse1> reportProfileTotalAsync(string username, string password, string staffCode, string actionCode, string fromDate, string toDate)
        {
            reportProfileTotalRequest inValue = new reportProfileTotalRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.staffCode = staffCode;
            inValue.actionCode = actionCode;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            return ((WebServiceAP)(this)).reportProfileTotalAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getListRecordPospaidForListServiceResponse1 WebServiceAP.getListRecordPospaidForListService(getListRecordPospaidForListServiceRequest request)
        {
            return base.Channel.getListRecordPospaidForListService(request);
        }
        
        public listRecordTypeResult getListRecordPospaidForListService(string username, string password, string actionCode, long reasonId, string cusType, string[] lstServiceType, string subType)
        {
            getListRecordPospaidForListServiceRequest inValue = new getListRecordPospaidForListServiceRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionCode = actionCode;
            inValue.reasonId = reasonId;
            inValue.cusType = cusType;
            inValue.lstServiceType = lstServiceType;
            inValue.subType = subType;
            getListRecordPospaidForListServiceResponse1 retVal = ((WebServiceAP)(this)).getListRecordPospaidForListService(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getListRecordPospaidForListServiceResponse1> WebServiceAP.getListRecordPospaidForListServiceAsync(getListRecordPospaidForListServiceRequest request)
        {
            return base.Channel.getListRecordPospaidForListServiceAsync(request);
        }
        
        public System.Threading.Tasks.Task<getListRecordPospaidForListServiceResponse1> getListRecordPospaidForListServiceAsync(string username, string password, string actionCode, long reasonId, string cusType, string[] lstServiceType, string subType)
        {
            getListRecordPospaidForListServiceRequest inValue = new getListRecordPospaidForListServiceRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionCode = actionCode;
            inValue.reasonId = reasonId;
            inValue.cusType = cusType;
            inValue.lstServiceType = lstServiceType;
            inValue.subType = subType;
            return ((WebServiceAP)(this)).getListRecordPospaidForListServiceAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getListRecordPrepaidForListServiceResponse1 WebServiceAP.getListRecordPrepaidForListService(getListRecordPrepaidForListServiceRequest request)
        {
            return base.Channel.getListRecordPrepaidForListService(request);
        }
        
        public listRecordTypeResult getListRecordPrepaidForListService(string username, string password, string actionCode, long reasonId, string cusType, string productCode, string[] lstServiceType)
        {
            getListRecordPrepaidForListServiceRequest inValue = new getListRecordPrepaidForListServiceRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionCode = actionCode;
            inValue.reasonId = reasonId;
            inValue.cusType = cusType;
            inValue.productCode = productCode;
            inValue.lstServiceType = lstServiceType;
            getListRecordPrepaidForListServiceResponse1 retVal = ((WebServiceAP)(this)).getListRecordPrepaidForListService(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getListRecordPrepaidForListServiceResponse1> WebServiceAP.getListRecordPrepaidForListServiceAsync(getListRecordPrepaidForListServiceRequest request)
        {
            return base.Channel.getListRecordPrepaidForListServiceAsync(request);
        }
        
        public System.Threading.Tasks.Task<getListRecordPrepaidForListServiceResponse1> getListRecordPrepaidForListServiceAsync(string username, string password, string actionCode, long reasonId, string cusType, string productCode, string[] lstServiceType)
        {
            getListRecordPrepaidForListServiceRequest inValue = new getListRecordPrepaidForListServiceRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionCode = actionCode;
            inValue.reasonId = reasonId;
            inValue.cusType = cusType;
            inValue.productCode = productCode;
            inValue.lstServiceType = lstServiceType;
            return ((WebServiceAP)(this)).getListRecordPrepaidForListServiceAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getServerBOResponse1 WebServiceAP.getServerBO(getServerBORequest request)
        {
            return base.Channel.getServerBO(request);
        }
        
        public serverResult getServerBO(string username, string password, long serverId)
        {
            getServerBORequest inValue = new getServerBORequest();
            inValue.username = username;
            inValue.password = password;
            inValue.serverId = serverId;
            getServerBOResponse1 retVal = ((WebServiceAP)(this)).getServerBO(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getServerBOResponse1> WebServiceAP.getServerBOAsync(getServerBORequest request)
        {
            return base.Channel.getServerBOAsync(request);
        }
        
        public System.Threading.Tasks.Task<getServerBOResponse1> getServerBOAsync(string username, string password, long serverId)
        {
            getServerBORequest inValue = new getServerBORequest();
            inValue.username = username;
            inValue.password = password;
            inValue.serverId = serverId;
            return ((WebServiceAP)(this)).getServerBOAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getListServiceResponse1 WebServiceAP.getListService(getListServiceRequest request)
        {
            return base.Channel.getListService(request);
        }
        
        public serviceResult getListService(string username, string password, string prepaid)
        {
            getListServiceRequest inValue = new getListServiceRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.prepaid = prepaid;
            getListServiceResponse1 retVal = ((WebServiceAP)(this)).getListService(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getListServiceResponse1> WebServiceAP.getListServiceAsync(getListServiceRequest request)
        {
            return base.Channel.getListServiceAsync(request);
        }
        
        public System.Threading.Tasks.Task<getListServiceResponse1> getListServiceAsync(string username, string password, string prepaid)
        {
            getListServiceRequest inValue = new getListServiceRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.prepaid = prepaid;
            return ((WebServiceAP)(this)).getListServiceAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getListSearchProfileStatusResponse1 WebServiceAP.getListSearchProfileStatus(getListSearchProfileStatusRequest request)
        {
            return base.Channel.getListSearchProfileStatus(request);
        }
        
        public apParamResult getListSearchProfileStatus(string username, string password)
        {
            getListSearchProfileStatusRequest inValue = new getListSearchProfileStatusRequest();
            inValue.username = username;
            inValue.password = password;
            getListSearchProfileStatusResponse1 retVal = ((WebServiceAP)(this)).getListSearchProfileStatus(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getListSearchProfileStatusResponse1> WebServiceAP.getListSearchProfileStatusAsync(getListSearchProfileStatusRequest request)
        {
            return base.Channel.getListSearchProfileStatusAsync(request);
        }
        
        public System.Threading.Tasks.Task<getListSearchProfileStatusResponse1> getListSearchProfileStatusAsync(string username, string password)
        {
            getListSearchProfileStatusRequest inValue = new getListSearchProfileStatusRequest();
            inValue.username = username;
            inValue.password = password;
            return ((WebServiceAP)(this)).getListSearchProfileStatusAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getListActionCheckProfileResponse1 WebServiceAP.getListActionCheckProfile(getListActionCheckProfileRequest request)
        {
            return base.Channel.getListActionCheckProfile(request);
        }
        
        public apParamResult getListActionCheckProfile(string username, string password)
        {
            getListActionCheckProfileRequest inValue = new getListActionCheckProfileRequest();
            inValue.username = username;
            inValue.password = password;
            getListActionCheckProfileResponse1 retVal = ((WebServiceAP)(this)).getListActionCheckProfile(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getListActionCheckProfileResponse1> WebServiceAP.getListActionCheckProfileAsync(getListActionCheckProfileRequest request)
        {
            return base.Channel.getListActionCheckProfileAsync(request);
        }
        
        public System.Threading.Tasks.Task<getListActionCheckProfileResponse1> getListActionCheckProfileAsync(string username, string password)
        {
            getListActionCheckProfileRequest inValue = new getListActionCheckProfileRequest();
            inValue.username = username;
            inValue.password = password;
            return ((WebServiceAP)(this)).getListActionCheckProfileAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        removeCheckedProfileResponse1 WebServiceAP.removeCheckedProfile(removeCheckedProfileRequest request)
        {
            return base.Channel.removeCheckedProfile(request);
        }
        
        public baseResult removeCheckedProfile(string username, string password, long actionProfileId, string staffCode)
        {
            removeCheckedProfileRequest inValue = new removeCheckedProfileRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionProfileId = actionProfileId;
            inValue.staffCode = staffCode;
            removeCheckedProfileResponse1 retVal = ((WebServiceAP)(this)).removeCheckedProfile(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<removeCheckedProfileResponse1> WebServiceAP.removeCheckedProfileAsync(removeCheckedProfileRequest request)
        {
            return base.Channel.removeCheckedProfileAsync(request);
        }
        
        public System.Threading.Tasks.Task<removeCheckedProfileResponse1> removeCheckedProfileAsync(string username, string password, long actionProfileId, string staffCode)
        {
            removeCheckedProfileRequest inValue = new removeCheckedProfileRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionProfileId = actionProfileId;
            inValue.staffCode = staffCode;
            return ((WebServiceAP)(this)).removeCheckedProfileAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        checkProfileResponse1 WebServiceAP.checkProfile(checkProfileRequest request)
        {
            return base.Channel.checkProfile(request);
        }
        
        public baseResult checkProfile(string username, string password, long actionProfileId, string staffCode, string shopCode, string typeStatus, string reason, long[] lstIncorrectRecordId)
        {
            checkProfileRequest inValue = new checkProfileRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionProfileId = actionProfileId;
            inValue.staffCode = staffCode;
            inValue.shopCode = shopCode;
            inValue.typeStatus = typeStatus;
            inValue.reason = reason;
            inValue.lstIncorrectRecordId = lstIncorrectRecordId;
            checkProfileResponse1 retVal = ((WebServiceAP)(this)).checkProfile(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<checkProfileResponse1> WebServiceAP.checkProfileAsync(checkProfileRequest request)
        {
            return base.Channel.checkProfileAsync(request);
        }
        
        public System.Threading.Tasks.Task<checkProfileResponse1> checkProfileAsync(string username, string password, long actionProfileId, string staffCode, string shopCode, string typeStatus, string reason, long[] lstIncorrectRecordId)
        {
            checkProfileRequest inValue = new checkProfileRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionProfileId = actionProfileId;
            inValue.staffCode = staffCode;
            inValue.shopCode = shopCode;
            inValue.typeStatus = typeStatus;
            inValue.reason = reason;
            inValue.lstIncorrectRecordId = lstIncorrectRecordId;
            return ((WebServiceAP)(this)).checkProfileAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getDetailProfileByActionProfileIdResponse1 WebServiceAP.getDetailProfileByActionProfileId(getDetailProfileByActionProfileIdRequest request)
        {
            return base.Channel.getDetailProfileByActionProfileId(request);
        }
        
        public inforProfileResult getDetailProfileByActionProfileId(string username, string password, long actionProfileId)
        {
            getDetailProfileByActionProfileIdRequest inValue = new getDetailProfileByActionProfileIdRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionProfileId = actionProfileId;
            getDetailProfileByActionProfileIdResponse1 retVal = ((WebServiceAP)(this)).getDetailProfileByActionProfileId(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getDetailProfileByActionProfileIdResponse1> WebServiceAP.getDetailProfileByActionProfileIdAsync(getDetailProfileByActionProfileIdRequest request)
        {
            return base.Channel.getDetailProfileByActionProfileIdAsync(request);
        }
        
        public System.Threading.Tasks.Task<getDetailProfileByActionProfileIdResponse1> getDetailProfileByActionProfileIdAsync(string username, string password, long actionProfileId)
        {
            getDetailProfileByActionProfileIdRequest inValue = new getDetailProfileByActionProfileIdRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.actionProfileId = actionProfileId;
            return ((WebServiceAP)(this)).getDetailProfileByActionProfileIdAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getRecordBBNTByIsdnAndServiceTypeFromToDateResponse1 WebServiceAP.getRecordBBNTByIsdnAndServiceTypeFromToDate(getRecordBBNTByIsdnAndServiceTypeFromToDateRequest request)
        {
            return base.Channel.getRecordBBNTByIsdnAndServiceTypeFromToDate(request);
        }
        
        public recordResult getRecordBBNTByIsdnAndServiceTypeFromToDate(string username, string password, string fromDate, string toDate, string isdnAcount, string serviceType, string prepaid)
        {
            getRecordBBNTByIsdnAndServiceTypeFromToDateRequest inValue = new getRecordBBNTByIsdnAndServiceTypeFromToDateRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            inValue.isdnAcount = isdnAcount;
            inValue.serviceType = serviceType;
            inValue.prepaid = prepaid;
            getRecordBBNTByIsdnAndServiceTypeFromToDateResponse1 retVal = ((WebServiceAP)(this)).getRecordBBNTByIsdnAndServiceTypeFromToDate(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getRecordBBNTByIsdnAndServiceTypeFromToDateResponse1> WebServiceAP.getRecordBBNTByIsdnAndServiceTypeFromToDateAsync(getRecordBBNTByIsdnAndServiceTypeFromToDateRequest request)
        {
            return base.Channel.getRecordBBNTByIsdnAndServiceTypeFromToDateAsync(request);
        }
        
        public System.Threading.Tasks.Task<getRecordBBNTByIsdnAndServiceTypeFromToDateResponse1> getRecordBBNTByIsdnAndServiceTypeFromToDateAsync(string username, string password, string fromDate, string toDate, string isdnAcount, string serviceType, string prepaid)
        {
            getRecordBBNTByIsdnAndServiceTypeFromToDateRequest inValue = new getRecordBBNTByIsdnAndServiceTypeFromToDateRequest();
            inValue.username = username;
            inValue.password = password;
            inValue.fromDate = fromDate;
            inValue.toDate = toDate;
            inValue.isdnAcount = isdnAcount;
            inValue.serviceType = serviceType;
            inValue.prepaid = prepaid;
            return ((WebServiceAP)(this)).getRecordBBNTByIsdnAndServiceTypeFromToDateAsync(inValue);
        }
    }
}
