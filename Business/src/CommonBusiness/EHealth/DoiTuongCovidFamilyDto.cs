/*
 * Plain data classes for a service response that lists family members' COVID vaccination records.
 * GetDoiTuongCovidFamilyOutPut wraps a GetDoiTuongCovidFamilyDataOutPut, which holds the record
 * list and a count.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness.EHealth
{
    public class DoiTuongCovidInQRCode
    {
        public int patientId { get; set; }
        public string fullname { get; set; }
        /// <summary>
        /// birthday and signDate are plain long numbers, not DateTime, so any conversion to dates
        /// happens outside this class.
        /// </summary>
        public long birthday { get; set; }
        public int year { get; set; }
        public string genderVi { get; set; }
        public string genderEn { get; set; }
        public string identification { get; set; }
        public string personalPhoneNumber { get; set; }
        public int numberVaccine { get; set; }
        public bool qualifiedNumberVaccine { get; set; }
        public bool isPlanned { get; set; }
        public string otp { get; set; }
        public long signDate { get; set; }
        public string encrypt { get; set; }
    }
    public class GetDoiTuongCovidFamilyDataOutPut
    {
        public List<DoiTuongCovidInQRCode> listData { get; set; }
        /// <summary>
        /// count is a separate field; nothing here keeps it equal to the length of listData.
        /// </summary>
        public int count { get; set; }
    }

    public class GetDoiTuongCovidFamilyOutPut
    {
        public GetDoiTuongCovidFamilyDataOutPut data { get; set; }
        /// <summary>
        /// mess is typed object, so it has no fixed structure here.
        /// </summary>
        public object mess { get; set; }
    }
}
