// Service contract and message types of WebServiceAPClient (client of the QLHS records web service),
// written from that client's calls. The data types have no members: no caller reads any.
namespace QLHS
{
    /// <summary>
    /// Client-side contract of the records service. ConfigurationName is the contract name that an
    /// endpoint in the application configuration must give to bind to this interface, so it stays
    /// "QLHS.WebServiceAP" even if the interface is renamed or moved.
    /// </summary>
    [System.ServiceModel.ServiceContract(ConfigurationName = "QLHS.WebServiceAP")]
    public interface WebServiceAP
    {
        /// <summary>
        /// Every operation here uses XmlSerializer for its messages instead of the data contract
        /// serializer, and SupportFaults sends SOAP faults through XmlSerializer as well, so each
        /// message type is read and written by XML element names and order. Each operation has a
        /// Task-returning twin named with the Async suffix. WCF treats such a pair as one operation
        /// with one request and one reply, so the two keep the same attributes and message types.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        getRecordByIsdnAndDateResponse1 getRecordByIsdnAndDate(getRecordByIsdnAndDateRequest request);
        /// <summary>
        /// Returns a task at once. The reply, a fault or a transport error comes out of the task
        /// when it is awaited, instead of being thrown by the call itself.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<getRecordByIsdnAndDateResponse1> getRecordByIsdnAndDateAsync(getRecordByIsdnAndDateRequest request);
        /// <summary>
        /// The reply's return element is read as a plain int, unlike most operations here, whose
        /// reply wraps a result object. Text there that is not a whole number makes deserialization
        /// fail before the caller sees any value.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        checkUserCAResponse1 checkUserCA(checkUserCARequest request);
        /// <summary>
        /// Task form of checkUserCA; the int comes back inside the task's checkUserCAResponse1, in
        /// its return field.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<checkUserCAResponse1> checkUserCAAsync(checkUserCARequest request);
        /// <summary>
        /// Sends the same three elements as checkUserCA in the same order, then limitDay as a
        /// fourth. limitDay is a string, so the day count goes out in whatever text form the caller
        /// gives it.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        checkUserBankplusResponse1 checkUserBankplus(checkUserBankplusRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<checkUserBankplusResponse1> checkUserBankplusAsync(checkUserBankplusRequest request);
        /// <summary>
        /// First operation whose request opens with username and password at orders 0 and 1. The
        /// credentials travel as ordinary body elements, ahead of requestType and cusType.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        getListActionRecordByRegTypeAndCusTypeResponse1 getListActionRecordByRegTypeAndCusType(getListActionRecordByRegTypeAndCusTypeRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<getListActionRecordByRegTypeAndCusTypeResponse1> getListActionRecordByRegTypeAndCusTypeAsync(getListActionRecordByRegTypeAndCusTypeRequest request);
        /// <summary>
        /// Sends an actionProfile object together with ids typed long. A long member cannot be left
        /// out, so recordTypeId, staffId and serverId always reach the service, as 0 when the
        /// caller did not set them.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        insertRecordProfileWithNotScanResponse1 insertRecordProfileWithNotScan(insertRecordProfileWithNotScanRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<insertRecordProfileWithNotScanResponse1> insertRecordProfileWithNotScanAsync(insertRecordProfileWithNotScanRequest request);
        /// <summary>
        /// Same shape as getRecordByIsdnAndDate, except that requestType takes the second slot,
        /// which recordCode holds there; both reply with recordResult.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        getRecordByIsdnAndDateAndRequestTypeResponse1 getRecordByIsdnAndDateAndRequestType(getRecordByIsdnAndDateAndRequestTypeRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<getRecordByIsdnAndDateAndRequestTypeResponse1> getRecordByIsdnAndDateAndRequestTypeAsync(getRecordByIsdnAndDateAndRequestTypeRequest request);
        /// <summary>
        /// prepaid is sent as text rather than a bool, so the caller chooses its literal. The BBNT
        /// variant further down sends the same three elements under its own wrapper.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        getRecordByIsdnAndServiceTypeResponse1 getRecordByIsdnAndServiceType(getRecordByIsdnAndServiceTypeRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<getRecordByIsdnAndServiceTypeResponse1> getRecordByIsdnAndServiceTypeAsync(getRecordByIsdnAndServiceTypeRequest request);
        /// <summary>
        /// Takes several account numbers in one call through the string array lstIsdnAccount. The
        /// array sits between the credentials and the serviceType, actionCode, staffCode and date
        /// filters.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        getActionProfileResponse1 getActionProfile(getActionProfileRequest request);
        /// <summary>
        /// Task form of getActionProfile; it sends the same eight request elements.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<getActionProfileResponse1> getActionProfileAsync(getActionProfileRequest request);
        /// <summary>
        /// The profile id goes out as a string here, as it does in updateActionProfile,
        /// getIncorectRecordByActionProfileId, attachFileRecordFromMBCCS and
        /// getRecordByActionProfileId. removeCheckedProfile, checkProfile and
        /// getDetailProfileByActionProfileId send it as a long instead.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        getListActionRecordByActionProfileIdResponse1 getListActionRecordByActionProfileId(getListActionRecordByActionProfileIdRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<getListActionRecordByActionProfileIdResponse1> getListActionRecordByActionProfileIdAsync(getListActionRecordByActionProfileIdRequest request);
        /// <summary>
        /// Sends the profile id, staffCode and scanDatetime after the credentials. It replies with
        /// actionProfileResult, the result class shared with the other profile searches and
        /// inserts.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        updateActionProfileResponse1 updateActionProfile(updateActionProfileRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<updateActionProfileResponse1> updateActionProfileAsync(updateActionProfileRequest request);
        /// <summary>
        /// Sends an old and a new account side by side (isdnOld, isdnNew), then type and
        /// actionDate, and replies with recordResult.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        getRecordByIsdnAndActionCodeAndDateResponse1 getRecordByIsdnAndActionCodeAndDate(getRecordByIsdnAndActionCodeAndDateRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<getRecordByIsdnAndActionCodeAndDateResponse1> getRecordByIsdnAndActionCodeAndDateAsync(getRecordByIsdnAndActionCodeAndDateRequest request);
        /// <summary>
        /// Searches by isdnAccount and idNo over a fromDate to toDate range, with type as the last
        /// element.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        getActionProfileForCMResponse1 getActionProfileForCM(getActionProfileForCMRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<getActionProfileForCMResponse1> getActionProfileForCMAsync(getActionProfileForCMRequest request);
        /// <summary>
        /// Sends no credentials, only contractId and verifyDate. It is the only operation whose
        /// reply is actionVerificationResult.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        viewFileVerificationContractResponse1 viewFileVerificationContract(viewFileVerificationContractRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<viewFileVerificationContractResponse1> viewFileVerificationContractAsync(viewFileVerificationContractRequest request);
        /// <summary>
        /// The postpaid and prepaid list requests share their first five elements: username,
        /// password, actionCode, reasonId and cusType. Here serviceType and subType follow them.
        /// reasonId is a long and is always sent, as 0 when unset.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        getListRecordPospaidResponse1 getListRecordPospaid(getListRecordPospaidRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<getListRecordPospaidResponse1> getListRecordPospaidAsync(getListRecordPospaidRequest request);
        /// <summary>
        /// After the shared five elements come productCode and serviceTypes. serviceTypes is one
        /// string here, whereas getListRecordPrepaidForListService sends lstServiceType as an
        /// array.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        getListRecordPrepaidResponse1 getListRecordPrepaid(getListRecordPrepaidRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<getListRecordPrepaidResponse1> getListRecordPrepaidAsync(getListRecordPrepaidRequest request);
        /// <summary>
        /// Sends an array field named objectProfile, the same name as its element type, and replies
        /// with objectProfileResult.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        getListProfileStatusResponse1 getListProfileStatus(getListProfileStatusRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<getListProfileStatusResponse1> getListProfileStatusAsync(getListProfileStatusRequest request);
        /// <summary>
        /// Same three elements, same order and same recordResult reply as
        /// getRecordByIsdnAndServiceType; only the wrapper and the operation differ. It sends no
        /// credentials, unlike its FromToDate variant.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        getRecordBBNTByIsdnAndServiceTypeResponse1 getRecordBBNTByIsdnAndServiceType(getRecordBBNTByIsdnAndServiceTypeRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<getRecordBBNTByIsdnAndServiceTypeResponse1> getRecordBBNTByIsdnAndServiceTypeAsync(getRecordBBNTByIsdnAndServiceTypeRequest request);
        /// <summary>
        /// The widest request here: thirteen elements, with the status filter sent as the string
        /// array lstStatus and serviceId as a long that is always sent.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        getIncorectProfileFormBCCSResponse1 getIncorectProfileFormBCCS(getIncorectProfileFormBCCSRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<getIncorectProfileFormBCCSResponse1> getIncorectProfileFormBCCSAsync(getIncorectProfileFormBCCSRequest request);
        /// <summary>
        /// Narrows one profile's records by typeStatus and typeProfile, which are sent in that
        /// order after the string profile id.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        getIncorectRecordByActionProfileIdResponse1 getIncorectRecordByActionProfileId(getIncorectRecordByActionProfileIdRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<getIncorectRecordByActionProfileIdResponse1> getIncorectRecordByActionProfileIdAsync(getIncorectRecordByActionProfileIdRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        attachFileRecordFromMBCCSResponse1 attachFileRecordFromMBCCS(attachFileRecordFromMBCCSRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<attachFileRecordFromMBCCSResponse1> attachFileRecordFromMBCCSAsync(attachFileRecordFromMBCCSRequest request);
        /// <summary>
        /// Mixes a string audit id (oldActionAuditId) with two long arrays, lstActionAuditId and
        /// lstRecordTypeId. It replies with actionProfileGroupResult, which no other operation
        /// uses.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        insertActionProfileGroupResponse1 insertActionProfileGroup(insertActionProfileGroupRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<insertActionProfileGroupResponse1> insertActionProfileGroupAsync(insertActionProfileGroupRequest request);
        /// <summary>
        /// Sends eleven elements ending with permission. All of them are strings, so each date and
        /// flag goes out as the caller writes it.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        getActionProfileForMBCCSResponse1 getActionProfileForMBCCS(getActionProfileForMBCCSRequest request);
        /// <summary>
        /// Task form of getActionProfileForMBCCS; the caller awaits it for the actionProfileResult
        /// in the return field.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<getActionProfileForMBCCSResponse1> getActionProfileForMBCCSAsync(getActionProfileForMBCCSRequest request);
        /// <summary>
        /// Sends credentials and a string profile id only, and replies with recordResult.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        getRecordByActionProfileIdResponse1 getRecordByActionProfileId(getRecordByActionProfileIdRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<getRecordByActionProfileIdResponse1> getRecordByActionProfileIdAsync(getRecordByActionProfileIdRequest request);
        /// <summary>
        /// insertActionProfile and updateProfileRecord send the same three elements: the
        /// credentials and one actionProfile. Both reply with actionProfileResult, so on the wire
        /// they differ only in their wrapper element names.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        insertActionProfileResponse1 insertActionProfile(insertActionProfileRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<insertActionProfileResponse1> insertActionProfileAsync(insertActionProfileRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        updateProfileRecordResponse1 updateProfileRecord(updateProfileRecordRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<updateProfileRecordResponse1> updateProfileRecordAsync(updateProfileRecordRequest request);
        /// <summary>
        /// reportProfileDetail sends lstStatus at order 2, ahead of the fields that
        /// reportProfileTotal also sends. Both reply with reportProfileResult.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        reportProfileDetailResponse1 reportProfileDetail(reportProfileDetailRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<reportProfileDetailResponse1> reportProfileDetailAsync(reportProfileDetailRequest request);
        /// <summary>
        /// Same elements as reportProfileDetail without lstStatus, so staffCode sits at order 2
        /// here instead of 3.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        reportProfileTotalResponse1 reportProfileTotal(reportProfileTotalRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<reportProfileTotalResponse1> reportProfileTotalAsync(reportProfileTotalRequest request);
        /// <summary>
        /// Like getListRecordPospaid, but the service filter is the string array lstServiceType in
        /// place of serviceType.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        getListRecordPospaidForListServiceResponse1 getListRecordPospaidForListService(getListRecordPospaidForListServiceRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<getListRecordPospaidForListServiceResponse1> getListRecordPospaidForListServiceAsync(getListRecordPospaidForListServiceRequest request);
        /// <summary>
        /// Like getListRecordPrepaid, but lstServiceType is a string array in place of the single
        /// serviceTypes string.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        getListRecordPrepaidForListServiceResponse1 getListRecordPrepaidForListService(getListRecordPrepaidForListServiceRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<getListRecordPrepaidForListServiceResponse1> getListRecordPrepaidForListServiceAsync(getListRecordPrepaidForListServiceRequest request);
        /// <summary>
        /// Asks for one server by a long serverId; the value is always sent, as 0 when unset.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        getServerBOResponse1 getServerBO(getServerBORequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<getServerBOResponse1> getServerBOAsync(getServerBORequest request);
        /// <summary>
        /// Sends prepaid as text after the credentials and replies with serviceResult.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        getListServiceResponse1 getListService(getListServiceRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<getListServiceResponse1> getListServiceAsync(getListServiceRequest request);
        /// <summary>
        /// This operation and getListActionCheckProfile send credentials only, and both reply with
        /// apParamResult.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        getListSearchProfileStatusResponse1 getListSearchProfileStatus(getListSearchProfileStatusRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<getListSearchProfileStatusResponse1> getListSearchProfileStatusAsync(getListSearchProfileStatusRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        getListActionCheckProfileResponse1 getListActionCheckProfile(getListActionCheckProfileRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<getListActionCheckProfileResponse1> getListActionCheckProfileAsync(getListActionCheckProfileRequest request);
        /// <summary>
        /// removeCheckedProfile and checkProfile take the profile id as a long and reply with
        /// baseResult. checkProfile adds shop, status and reason strings and a long array of record
        /// ids.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        removeCheckedProfileResponse1 removeCheckedProfile(removeCheckedProfileRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<removeCheckedProfileResponse1> removeCheckedProfileAsync(removeCheckedProfileRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        checkProfileResponse1 checkProfile(checkProfileRequest request);
        /// <summary>
        /// Task form of checkProfile; it sends the same long profile id and record ids.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<checkProfileResponse1> checkProfileAsync(checkProfileRequest request);
        /// <summary>
        /// Sends credentials and a long profile id. Its reply type, inforProfileResult, is used by
        /// no other operation.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        getDetailProfileByActionProfileIdResponse1 getDetailProfileByActionProfileId(getDetailProfileByActionProfileIdRequest request);
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<getDetailProfileByActionProfileIdResponse1> getDetailProfileByActionProfileIdAsync(getDetailProfileByActionProfileIdRequest request);
        /// <summary>
        /// Adds credentials and a fromDate to toDate range ahead of the three elements of
        /// getRecordBBNTByIsdnAndServiceType, which sit at orders 4 to 6 here.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        getRecordBBNTByIsdnAndServiceTypeFromToDateResponse1 getRecordBBNTByIsdnAndServiceTypeFromToDate(getRecordBBNTByIsdnAndServiceTypeFromToDateRequest request);
        /// <summary>
        /// As with every Async member, await the task to get the reply or the fault.
        /// </summary>
        [System.ServiceModel.OperationContract(Action = "", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        System.Threading.Tasks.Task<getRecordBBNTByIsdnAndServiceTypeFromToDateResponse1> getRecordBBNTByIsdnAndServiceTypeFromToDateAsync(getRecordBBNTByIsdnAndServiceTypeFromToDateRequest request);
    }

    /// <summary>
    /// Request body of getRecordByIsdnAndDate. IsWrapped puts the members inside one element named
    /// by WrapperName. Each member's element takes the field's name, since no Name is given, so
    /// renaming a field changes the XML the service receives.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "getRecordByIsdnAndDate", IsWrapped = true)]
    public class getRecordByIsdnAndDateRequest
    {
        /// <summary>
        /// The element is named isdnAcount exactly as written, while several other requests send
        /// isdnAccount; the two forms are different elements on the wire.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string isdnAcount;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string recordCode;
        /// <summary>
        /// receiveDate is a string, so the date reaches the service in the text form the caller
        /// builds; nothing here converts it.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 2)] public string receiveDate;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getRecordByIsdnAndDateResponse", IsWrapped = true)]
    public class getRecordByIsdnAndDateResponse1
    {
        /// <summary>
        /// Order 0 is the only body member, so the return element is the whole content of the reply
        /// wrapper.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 0)] public recordResult @return;
    }

    /// <summary>
    /// checkUserCA carries no credentials; listActionCode, staffCode and serviceType go in that
    /// order.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "checkUserCA", IsWrapped = true)]
    public class checkUserCARequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string listActionCode;
        /// <summary>
        /// staffCode is a string here and in every request that sends it, unlike staffId in
        /// insertRecordProfileWithNotScanRequest, which is a long.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string staffCode;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public string serviceType;
    }

    [System.ServiceModel.MessageContract(WrapperName = "checkUserCAResponse", IsWrapped = true)]
    public class checkUserCAResponse1
    {
        /// <summary>
        /// An int member is a value type. A reply without the return element leaves it at 0 rather
        /// than null, so 0 cannot be told apart from a missing answer.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 0)] public int @return;
    }

    /// <summary>
    /// checkUserBankplus repeats the checkUserCA request and appends limitDay at order 3, while the
    /// shared three keep orders 0 to 2.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "checkUserBankplus", IsWrapped = true)]
    public class checkUserBankplusRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string listActionCode;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string staffCode;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public string serviceType;
        [System.ServiceModel.MessageBodyMember(Order = 3)] public string limitDay;
    }

    [System.ServiceModel.MessageContract(WrapperName = "checkUserBankplusResponse", IsWrapped = true)]
    public class checkUserBankplusResponse1
    {
        /// <summary>
        /// Read the same way as checkUserCAResponse1: a plain int, which is 0 when the element is
        /// absent.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 0)] public int @return;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getListActionRecordByRegTypeAndCusType", IsWrapped = true)]
    public class getListActionRecordByRegTypeAndCusTypeRequest
    {
        /// <summary>
        /// username and password are plain string body members at the head of the wrapper, the
        /// pattern every request with credentials follows.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public string requestType;
        [System.ServiceModel.MessageBodyMember(Order = 3)] public string cusType;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getListActionRecordByRegTypeAndCusTypeResponse", IsWrapped = true)]
    public class getListActionRecordByRegTypeAndCusTypeResponse1
    {
        /// <summary>
        /// actionRecordResult is also the reply of getListActionRecordByActionProfileId.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 0)] public actionRecordResult @return;
    }

    /// <summary>
    /// The only request that sends an actionProfile object together with long ids and path strings,
    /// and it sends no credentials.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "insertRecordProfileWithNotScan", IsWrapped = true)]
    public class insertRecordProfileWithNotScanRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public actionProfile actionProfile;
        /// <summary>
        /// recordTypeId is a single long here, whereas insertActionProfileGroupRequest sends record
        /// type ids as a long array.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 1)] public long recordTypeId;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public string recordPath;
        [System.ServiceModel.MessageBodyMember(Order = 3)] public long staffId;
        [System.ServiceModel.MessageBodyMember(Order = 4)] public string staffScan;
        [System.ServiceModel.MessageBodyMember(Order = 5)] public string recordNameScan;
        [System.ServiceModel.MessageBodyMember(Order = 6)] public long serverId;
    }

    /// <summary>
    /// The reply is recordResult, the same class the record lookups return.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "insertRecordProfileWithNotScanResponse", IsWrapped = true)]
    public class insertRecordProfileWithNotScanResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public recordResult @return;
    }

    /// <summary>
    /// Orders 0 to 2 are isdnAcount, requestType and receiveDate; the first and the last are the
    /// same elements as in getRecordByIsdnAndDate.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "getRecordByIsdnAndDateAndRequestType", IsWrapped = true)]
    public class getRecordByIsdnAndDateAndRequestTypeRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string isdnAcount;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string requestType;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public string receiveDate;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getRecordByIsdnAndDateAndRequestTypeResponse", IsWrapped = true)]
    public class getRecordByIsdnAndDateAndRequestTypeResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public recordResult @return;
    }

    /// <summary>
    /// prepaid at order 2 is text; this type does not fix which values the service accepts.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "getRecordByIsdnAndServiceType", IsWrapped = true)]
    public class getRecordByIsdnAndServiceTypeRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string isdnAcount;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string serviceType;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public string prepaid;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getRecordByIsdnAndServiceTypeResponse", IsWrapped = true)]
    public class getRecordByIsdnAndServiceTypeResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public recordResult @return;
    }

    /// <summary>
    /// Eight elements: the credentials, the account array, then five string filters with fromDate
    /// and toDate last.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "getActionProfile", IsWrapped = true)]
    public class getActionProfileRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public string[] lstIsdnAccount;
        [System.ServiceModel.MessageBodyMember(Order = 3)] public string serviceType;
        [System.ServiceModel.MessageBodyMember(Order = 4)] public string actionCode;
        [System.ServiceModel.MessageBodyMember(Order = 5)] public string staffCode;
        /// <summary>
        /// fromDate precedes toDate in every request that sends a range; here they are at orders 6
        /// and 7.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 6)] public string fromDate;
        [System.ServiceModel.MessageBodyMember(Order = 7)] public string toDate;
    }

    /// <summary>
    /// actionProfileResult comes back from getActionProfile and from the other profile searches,
    /// inserts and updates.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "getActionProfileResponse", IsWrapped = true)]
    public class getActionProfileResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public actionProfileResult @return;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getListActionRecordByActionProfileId", IsWrapped = true)]
    public class getListActionRecordByActionProfileIdRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
        /// <summary>
        /// The id is sent as text, so a numeric id must be formatted by the caller before it goes
        /// here.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 2)] public string actionProfileId;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getListActionRecordByActionProfileIdResponse", IsWrapped = true)]
    public class getListActionRecordByActionProfileIdResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public actionRecordResult @return;
    }

    /// <summary>
    /// updateActionProfile sends scanDatetime as its last element.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "updateActionProfile", IsWrapped = true)]
    public class updateActionProfileRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public string actionProfileId;
        [System.ServiceModel.MessageBodyMember(Order = 3)] public string staffCode;
        /// <summary>
        /// scanDatetime is text, so the caller decides its date and time format.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 4)] public string scanDatetime;
    }

    [System.ServiceModel.MessageContract(WrapperName = "updateActionProfileResponse", IsWrapped = true)]
    public class updateActionProfileResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public actionProfileResult @return;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getRecordByIsdnAndActionCodeAndDate", IsWrapped = true)]
    public class getRecordByIsdnAndActionCodeAndDateRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
        /// <summary>
        /// isdnOld comes before isdnNew; swapping the two fields would swap the accounts the
        /// service receives.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 2)] public string isdnOld;
        [System.ServiceModel.MessageBodyMember(Order = 3)] public string isdnNew;
        [System.ServiceModel.MessageBodyMember(Order = 4)] public string type;
        [System.ServiceModel.MessageBodyMember(Order = 5)] public string actionDate;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getRecordByIsdnAndActionCodeAndDateResponse", IsWrapped = true)]
    public class getRecordByIsdnAndActionCodeAndDateResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public recordResult @return;
    }

    /// <summary>
    /// Seven elements, with type at order 6 after the date range.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "getActionProfileForCM", IsWrapped = true)]
    public class getActionProfileForCMRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public string isdnAccount;
        [System.ServiceModel.MessageBodyMember(Order = 3)] public string idNo;
        [System.ServiceModel.MessageBodyMember(Order = 4)] public string fromDate;
        [System.ServiceModel.MessageBodyMember(Order = 5)] public string toDate;
        [System.ServiceModel.MessageBodyMember(Order = 6)] public string type;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getActionProfileForCMResponse", IsWrapped = true)]
    public class getActionProfileForCMResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public actionProfileResult @return;
    }

    /// <summary>
    /// Two strings only, contractId then verifyDate; no credentials are sent.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "viewFileVerificationContract", IsWrapped = true)]
    public class viewFileVerificationContractRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string contractId;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string verifyDate;
    }

    [System.ServiceModel.MessageContract(WrapperName = "viewFileVerificationContractResponse", IsWrapped = true)]
    public class viewFileVerificationContractResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public actionVerificationResult @return;
    }

    /// <summary>
    /// Postpaid list request; its orders 0 to 4 match getListRecordPrepaidRequest exactly.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "getListRecordPospaid", IsWrapped = true)]
    public class getListRecordPospaidRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public string actionCode;
        /// <summary>
        /// reasonId is the only long among these members and is always written, as 0 when unset.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 3)] public long reasonId;
        /// <summary>
        /// cusType sits at order 4 in all four list requests.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 4)] public string cusType;
        [System.ServiceModel.MessageBodyMember(Order = 5)] public string serviceType;
        /// <summary>
        /// subType at order 6 appears only in the postpaid requests.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 6)] public string subType;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getListRecordPospaidResponse", IsWrapped = true)]
    public class getListRecordPospaidResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public listRecordTypeResult @return;
    }

    /// <summary>
    /// Prepaid list request: productCode at order 5 and serviceTypes at order 6 take the places of
    /// the postpaid serviceType and subType.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "getListRecordPrepaid", IsWrapped = true)]
    public class getListRecordPrepaidRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public string actionCode;
        [System.ServiceModel.MessageBodyMember(Order = 3)] public long reasonId;
        [System.ServiceModel.MessageBodyMember(Order = 4)] public string cusType;
        [System.ServiceModel.MessageBodyMember(Order = 5)] public string productCode;
        /// <summary>
        /// serviceTypes is a single string, and its element name differs from serviceType in the
        /// postpaid request.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 6)] public string serviceTypes;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getListRecordPrepaidResponse", IsWrapped = true)]
    public class getListRecordPrepaidResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public listRecordTypeResult @return;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getListProfileStatus", IsWrapped = true)]
    public class getListProfileStatusRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
        /// <summary>
        /// The field is named objectProfile like its element type, so the XML element is named
        /// objectProfile.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 2)] public objectProfile[] objectProfile;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getListProfileStatusResponse", IsWrapped = true)]
    public class getListProfileStatusResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public objectProfileResult @return;
    }

    /// <summary>
    /// Same members as getRecordByIsdnAndServiceTypeRequest; only WrapperName tells the two
    /// requests apart.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "getRecordBBNTByIsdnAndServiceType", IsWrapped = true)]
    public class getRecordBBNTByIsdnAndServiceTypeRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string isdnAcount;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string serviceType;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public string prepaid;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getRecordBBNTByIsdnAndServiceTypeResponse", IsWrapped = true)]
    public class getRecordBBNTByIsdnAndServiceTypeResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public recordResult @return;
    }

    /// <summary>
    /// Thirteen members at orders 0 to 12. Inserting a member in the middle means renumbering every
    /// Order after it, so that the XML sequence stays as the service expects.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "getIncorectProfileFormBCCS", IsWrapped = true)]
    public class getIncorectProfileFormBCCSRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public string isdnAccount;
        [System.ServiceModel.MessageBodyMember(Order = 3)] public string staffCode;
        [System.ServiceModel.MessageBodyMember(Order = 4)] public string shopCode;
        [System.ServiceModel.MessageBodyMember(Order = 5)] public string fromDate;
        [System.ServiceModel.MessageBodyMember(Order = 6)] public string toDate;
        [System.ServiceModel.MessageBodyMember(Order = 7)] public string contractNo;
        [System.ServiceModel.MessageBodyMember(Order = 8)] public string actionCode;
        [System.ServiceModel.MessageBodyMember(Order = 9)] public string typeProfile;
        [System.ServiceModel.MessageBodyMember(Order = 10)] public string idNo;
        /// <summary>
        /// lstStatus is a string array, as in reportProfileDetailRequest.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 11)] public string[] lstStatus;
        /// <summary>
        /// serviceId is a long and is always sent, as 0 when the caller leaves it unset.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 12)] public long serviceId;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getIncorectProfileFormBCCSResponse", IsWrapped = true)]
    public class getIncorectProfileFormBCCSResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public actionProfileResult @return;
    }

    /// <summary>
    /// typeStatus precedes typeProfile here, while attachFileRecordFromMBCCSRequest sends
    /// typeProfile before typeStatus.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "getIncorectRecordByActionProfileId", IsWrapped = true)]
    public class getIncorectRecordByActionProfileIdRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public string actionProfileId;
        [System.ServiceModel.MessageBodyMember(Order = 3)] public string typeStatus;
        [System.ServiceModel.MessageBodyMember(Order = 4)] public string typeProfile;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getIncorectRecordByActionProfileIdResponse", IsWrapped = true)]
    public class getIncorectRecordByActionProfileIdResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public recordResult @return;
    }

    [System.ServiceModel.MessageContract(WrapperName = "attachFileRecordFromMBCCS", IsWrapped = true)]
    public class attachFileRecordFromMBCCSRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public string actionProfileId;
        [System.ServiceModel.MessageBodyMember(Order = 3)] public string staffCode;
        [System.ServiceModel.MessageBodyMember(Order = 4)] public string typeProfile;
        [System.ServiceModel.MessageBodyMember(Order = 5)] public string typeStatus;
        /// <summary>
        /// The @ lets the type be named record; the element name comes from the field,
        /// lstObjectRecord.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 6)] public @record[] lstObjectRecord;
    }

    [System.ServiceModel.MessageContract(WrapperName = "attachFileRecordFromMBCCSResponse", IsWrapped = true)]
    public class attachFileRecordFromMBCCSResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public recordResult @return;
    }

    /// <summary>
    /// oldActionAuditId is a string, while the two lists after it are long arrays.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "insertActionProfileGroup", IsWrapped = true)]
    public class insertActionProfileGroupRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public string oldActionAuditId;
        /// <summary>
        /// lstActionAuditId and lstRecordTypeId are separate arrays; nothing in this type ties
        /// their lengths or positions together.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 3)] public long[] lstActionAuditId;
        [System.ServiceModel.MessageBodyMember(Order = 4)] public long[] lstRecordTypeId;
    }

    [System.ServiceModel.MessageContract(WrapperName = "insertActionProfileGroupResponse", IsWrapped = true)]
    public class insertActionProfileGroupResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public actionProfileGroupResult @return;
    }

    /// <summary>
    /// Eleven members, all strings, with permission last at order 10.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "getActionProfileForMBCCS", IsWrapped = true)]
    public class getActionProfileForMBCCSRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public string fromDate;
        [System.ServiceModel.MessageBodyMember(Order = 3)] public string toDate;
        [System.ServiceModel.MessageBodyMember(Order = 4)] public string isdnAccount;
        [System.ServiceModel.MessageBodyMember(Order = 5)] public string prepaid;
        [System.ServiceModel.MessageBodyMember(Order = 6)] public string shopCode;
        [System.ServiceModel.MessageBodyMember(Order = 7)] public string staffCode;
        [System.ServiceModel.MessageBodyMember(Order = 8)] public string contractNo;
        [System.ServiceModel.MessageBodyMember(Order = 9)] public string idNo;
        [System.ServiceModel.MessageBodyMember(Order = 10)] public string permission;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getActionProfileForMBCCSResponse", IsWrapped = true)]
    public class getActionProfileForMBCCSResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public actionProfileResult @return;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getRecordByActionProfileId", IsWrapped = true)]
    public class getRecordByActionProfileIdRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public string actionProfileId;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getRecordByActionProfileIdResponse", IsWrapped = true)]
    public class getRecordByActionProfileIdResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public recordResult @return;
    }

    /// <summary>
    /// The insertActionProfile and updateProfileRecord requests have the same members in the same
    /// order and differ only in WrapperName.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "insertActionProfile", IsWrapped = true)]
    public class insertActionProfileRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public actionProfile actionProfile;
    }

    [System.ServiceModel.MessageContract(WrapperName = "insertActionProfileResponse", IsWrapped = true)]
    public class insertActionProfileResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public actionProfileResult @return;
    }

    [System.ServiceModel.MessageContract(WrapperName = "updateProfileRecord", IsWrapped = true)]
    public class updateProfileRecordRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public actionProfile actionProfile;
    }

    [System.ServiceModel.MessageContract(WrapperName = "updateProfileRecordResponse", IsWrapped = true)]
    public class updateProfileRecordResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public actionProfileResult @return;
    }

    /// <summary>
    /// lstStatus at order 2 shifts staffCode, actionCode and the date range to orders 3 to 6, one
    /// place later than in reportProfileTotalRequest.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "reportProfileDetail", IsWrapped = true)]
    public class reportProfileDetailRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public string[] lstStatus;
        [System.ServiceModel.MessageBodyMember(Order = 3)] public string staffCode;
        [System.ServiceModel.MessageBodyMember(Order = 4)] public string actionCode;
        [System.ServiceModel.MessageBodyMember(Order = 5)] public string fromDate;
        [System.ServiceModel.MessageBodyMember(Order = 6)] public string toDate;
    }

    [System.ServiceModel.MessageContract(WrapperName = "reportProfileDetailResponse", IsWrapped = true)]
    public class reportProfileDetailResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public reportProfileResult @return;
    }

    [System.ServiceModel.MessageContract(WrapperName = "reportProfileTotal", IsWrapped = true)]
    public class reportProfileTotalRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public string staffCode;
        [System.ServiceModel.MessageBodyMember(Order = 3)] public string actionCode;
        [System.ServiceModel.MessageBodyMember(Order = 4)] public string fromDate;
        [System.ServiceModel.MessageBodyMember(Order = 5)] public string toDate;
    }

    [System.ServiceModel.MessageContract(WrapperName = "reportProfileTotalResponse", IsWrapped = true)]
    public class reportProfileTotalResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public reportProfileResult @return;
    }

    /// <summary>
    /// Same members as getListRecordPospaidRequest, except that lstServiceType, a string array,
    /// takes order 5 in place of serviceType.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "getListRecordPospaidForListService", IsWrapped = true)]
    public class getListRecordPospaidForListServiceRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public string actionCode;
        [System.ServiceModel.MessageBodyMember(Order = 3)] public long reasonId;
        [System.ServiceModel.MessageBodyMember(Order = 4)] public string cusType;
        [System.ServiceModel.MessageBodyMember(Order = 5)] public string[] lstServiceType;
        [System.ServiceModel.MessageBodyMember(Order = 6)] public string subType;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getListRecordPospaidForListServiceResponse", IsWrapped = true)]
    public class getListRecordPospaidForListServiceResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public listRecordTypeResult @return;
    }

    /// <summary>
    /// Same members as getListRecordPrepaidRequest, except that lstServiceType, a string array,
    /// takes order 6 in place of serviceTypes.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "getListRecordPrepaidForListService", IsWrapped = true)]
    public class getListRecordPrepaidForListServiceRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public string actionCode;
        [System.ServiceModel.MessageBodyMember(Order = 3)] public long reasonId;
        [System.ServiceModel.MessageBodyMember(Order = 4)] public string cusType;
        [System.ServiceModel.MessageBodyMember(Order = 5)] public string productCode;
        [System.ServiceModel.MessageBodyMember(Order = 6)] public string[] lstServiceType;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getListRecordPrepaidForListServiceResponse", IsWrapped = true)]
    public class getListRecordPrepaidForListServiceResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public listRecordTypeResult @return;
    }

    /// <summary>
    /// serverId is a long at order 2; a caller that leaves it unset sends 0.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "getServerBO", IsWrapped = true)]
    public class getServerBORequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public long serverId;
    }

    /// <summary>
    /// serverResult is returned by getServerBO only.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "getServerBOResponse", IsWrapped = true)]
    public class getServerBOResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public serverResult @return;
    }

    /// <summary>
    /// prepaid is the only filter, sent as text.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "getListService", IsWrapped = true)]
    public class getListServiceRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public string prepaid;
    }

    /// <summary>
    /// serviceResult comes back from getListService only.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "getListServiceResponse", IsWrapped = true)]
    public class getListServiceResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public serviceResult @return;
    }

    /// <summary>
    /// A request of credentials only; getListActionCheckProfileRequest has the same members under
    /// another wrapper.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "getListSearchProfileStatus", IsWrapped = true)]
    public class getListSearchProfileStatusRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getListSearchProfileStatusResponse", IsWrapped = true)]
    public class getListSearchProfileStatusResponse1
    {
        /// <summary>
        /// apParamResult is shared with getListActionCheckProfile.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 0)] public apParamResult @return;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getListActionCheckProfile", IsWrapped = true)]
    public class getListActionCheckProfileRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getListActionCheckProfileResponse", IsWrapped = true)]
    public class getListActionCheckProfileResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public apParamResult @return;
    }

    /// <summary>
    /// actionProfileId is a long here, not a string as in the earlier profile requests.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "removeCheckedProfile", IsWrapped = true)]
    public class removeCheckedProfileRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public long actionProfileId;
        [System.ServiceModel.MessageBodyMember(Order = 3)] public string staffCode;
    }

    /// <summary>
    /// baseResult is the reply of removeCheckedProfile and checkProfile only.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "removeCheckedProfileResponse", IsWrapped = true)]
    public class removeCheckedProfileResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public baseResult @return;
    }

    /// <summary>
    /// Eight members; the record ids go last, after reason, as a long array.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "checkProfile", IsWrapped = true)]
    public class checkProfileRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public long actionProfileId;
        [System.ServiceModel.MessageBodyMember(Order = 3)] public string staffCode;
        /// <summary>
        /// shopCode, typeStatus and reason sit between staffCode and the id list, and all of them
        /// are strings.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 4)] public string shopCode;
        [System.ServiceModel.MessageBodyMember(Order = 5)] public string typeStatus;
        [System.ServiceModel.MessageBodyMember(Order = 6)] public string reason;
        /// <summary>
        /// lstIncorrectRecordId holds long ids, while the typeStatus and reason before it are
        /// strings.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 7)] public long[] lstIncorrectRecordId;
    }

    [System.ServiceModel.MessageContract(WrapperName = "checkProfileResponse", IsWrapped = true)]
    public class checkProfileResponse1
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public baseResult @return;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getDetailProfileByActionProfileId", IsWrapped = true)]
    public class getDetailProfileByActionProfileIdRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
        /// <summary>
        /// A long, unlike the string profile id of getRecordByActionProfileIdRequest and the other
        /// string-id requests.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 2)] public long actionProfileId;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getDetailProfileByActionProfileIdResponse", IsWrapped = true)]
    public class getDetailProfileByActionProfileIdResponse1
    {
        /// <summary>
        /// inforProfileResult is returned by getDetailProfileByActionProfileId only.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 0)] public inforProfileResult @return;
    }

    /// <summary>
    /// The credentials and the date range take orders 0 to 3. isdnAcount, serviceType and prepaid
    /// follow at 4 to 6; they are the same elements that getRecordBBNTByIsdnAndServiceTypeRequest
    /// holds at 0 to 2.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "getRecordBBNTByIsdnAndServiceTypeFromToDate", IsWrapped = true)]
    public class getRecordBBNTByIsdnAndServiceTypeFromToDateRequest
    {
        [System.ServiceModel.MessageBodyMember(Order = 0)] public string username;
        [System.ServiceModel.MessageBodyMember(Order = 1)] public string password;
        [System.ServiceModel.MessageBodyMember(Order = 2)] public string fromDate;
        [System.ServiceModel.MessageBodyMember(Order = 3)] public string toDate;
        [System.ServiceModel.MessageBodyMember(Order = 4)] public string isdnAcount;
        [System.ServiceModel.MessageBodyMember(Order = 5)] public string serviceType;
        [System.ServiceModel.MessageBodyMember(Order = 6)] public string prepaid;
    }

    [System.ServiceModel.MessageContract(WrapperName = "getRecordBBNTByIsdnAndServiceTypeFromToDateResponse", IsWrapped = true)]
    public class getRecordBBNTByIsdnAndServiceTypeFromToDateResponse1
    {
        /// <summary>
        /// Replies with recordResult, like the other BBNT lookup.
        /// </summary>
        [System.ServiceModel.MessageBodyMember(Order = 0)] public recordResult @return;
    }

    /// <summary>
    /// recordResult is the reply type of the record lookups, of insertRecordProfileWithNotScan and
    /// of attachFileRecordFromMBCCS.
    /// </summary>
    public class recordResult { }
    public class actionRecordResult { }
    /// <summary>
    /// actionProfile is only sent, never received: insertRecordProfileWithNotScan,
    /// insertActionProfile and updateProfileRecord carry it as a request member.
    /// </summary>
    public class actionProfile { }
    /// <summary>
    /// actionProfileResult is the reply of the profile searches, inserts and updates, from
    /// getActionProfile to updateProfileRecord.
    /// </summary>
    public class actionProfileResult { }
    public class actionVerificationResult { }
    /// <summary>
    /// listRecordTypeResult is the reply of the four postpaid and prepaid list operations.
    /// </summary>
    public class listRecordTypeResult { }
    /// <summary>
    /// objectProfile appears only as the array member of getListProfileStatusRequest.
    /// </summary>
    public class objectProfile { }
    public class objectProfileResult { }
    public class @record { }
    /// <summary>
    /// actionProfileGroupResult is the reply of insertActionProfileGroup only.
    /// </summary>
    public class actionProfileGroupResult { }
    /// <summary>
    /// reportProfileResult serves both the detail report and the total report.
    /// </summary>
    public class reportProfileResult { }
    public class serverResult { }
    public class serviceResult { }
    /// <summary>
    /// apParamResult serves the two credential-only lookups.
    /// </summary>
    public class apParamResult { }
    /// <summary>
    /// baseResult serves removeCheckedProfile and checkProfile.
    /// </summary>
    public class baseResult { }
    public class inforProfileResult { }
}
