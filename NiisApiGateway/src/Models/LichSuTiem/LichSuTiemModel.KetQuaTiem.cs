/*
 * Declares records with no JsonProperty attributes, so Newtonsoft.Json uses the property names, a
 * mix of camelCase and snake_case, as keys as written.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Web;

namespace NiisApiGateway.Models.LichSuTiem
{
    public class KetQuaTiemVM
    {
        public string fullname { get; set; }
        /// <summary>
        /// birthday is a long and ngay_sinh a string; both are carried side by side and nothing
        /// here converts one to the other.
        /// </summary>
        public long birthday { get; set; }
        public string ngay_sinh { get; set; }
        public int year { get; set; }
        public string identification { get; set; }
        public string personalPhoneNumber { get; set; }
        public short? numberVaccine { get; set; }
    }

    public class KetQuaTiemChiTietVM
    {
        public string fullname { get; set; }
        public long birthday { get; set; }
        public string personalPhoneNumber { get; set; }
        public string province { get; set; } // mã tỉnh
        public string district { get; set; } //mã huyện
        public string ward { get; set; }  // mã xã
        /// <summary>
        /// list is null until set; KetQuaTiemChiTietVM carries its MuiTiem entries only through it.
        /// </summary>
        public List<MuiTiem> list { get; set; }
    }

    public class MuiTiem
    {
        public int vaccine_id { get; set; }
        public string vaccine_name { get; set; }
        public long injection_date { get; set; }
        public string injection_place { get; set; }
        public string batch_number { get; set; }
        public string ngay_tiem { get; set; }
    }
}
