/*
 * One vaccination-history record prepared for sending to the health-record service. Fields marked
 * JsonIgnore (ngayTiem, so_lan_gui, my_rank) stay local and are left out when Newtonsoft
 * serializes the record.
 */
using Hl7.Fhir.Model;
using Newtonsoft.Json;
using System;

namespace Business.CommonBusiness.EHealth
{
    public class LichSuTiemImportSyncHssk
    {
        public decimal lich_su_tiem_id { get; set; }
        public decimal patientId { get; set; }
        public string batchNumber { get; set; }

        public string healthfacilitiesId { get; set; }
        /// <summary>
        /// The nullable long injectionDate is serialized, while the DateTime ngayTiem below is not.
        /// </summary>
        public long? injectionDate { get; set; }
        [JsonIgnore]
        public DateTime ngayTiem { get; set; }
        public int vaccineId { get; set; }
        public string vaccineNameVi { get; set; }
        public int injectionNumber { get; set; }

        [JsonIgnore]
        public int so_lan_gui { get; set; }
        [JsonIgnore]
        public int my_rank { get; set; }

    }
}
