/*
 * Holds long ids grouped by key: two single ids and four arrays of ids, read from the snake-case
 * JSON keys in the attributes.
 */
#region references
using Newtonsoft.Json;
#endregion
namespace Business.CommonBusiness.KeHoachTiem
{
    public class CapNhatThanhPhanBuoiTiemInputDto
    {
        /// <summary>
        /// When its key is missing from the JSON, this non-nullable long stays 0 rather than null.
        /// </summary>
        [JsonProperty("phu_trach")]
        public long PhuTrach { get; set; }
        /// <summary>
        /// Each array stays null when its key is absent.
        /// </summary>
        [JsonProperty("kham_sang_loc")]
        public long[] KhamSangLoc { get; set; }
        [JsonProperty("theo_doi_sau_tiem")]
        public long[] TheoDoiSauTiem { get; set; }
        [JsonProperty("tiep_don")]
        public long[] TiepDon { get; set; }
        [JsonProperty("thuc_hien_tiem")]
        public long[] ThucHienTiem { get; set; }
        [JsonProperty("ky_thu_moi")]
        public long KyThuMoi { get; set; }
    }
}
