/*
 * One configuration row. DICH_VU holds the configured service list as a comma-joined string.
 * LSTDICHVU and CAP_STR are read-only values derived from DICH_VU and CAP on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business.CommonBusiness.DichVuVAS
{
    public class GetTcmrCauHinhDichVuOutput
    {
        public int RowNo { get; set; }
        public Int16 CAP { get; set; }
        public string TENTINH { get; set; }
        public string TENHUYEN { get; set; }
        public string TENCOSO { get; set; }
        public decimal DIAPHUONGID { get; set; }
        public string DICH_VU { get; set; }//list đích vụ đã cấu hình
        /// <summary>
        /// Builds a new list on each read, so changes to the returned list do not persist.
        /// </summary>
        public List<string> LSTDICHVU
        {
            get
            {
                var lst = new List<string>();
                // A null or empty DICH_VU gives an empty list instead of a list holding one empty
                // string.
                if (!String.IsNullOrEmpty(DICH_VU))
                {
                    // Splits on commas without trimming or dropping blanks, so "1,2" gives
                    // ["1","2"] but "1, 2" gives ["1"," 2"].
                    lst = DICH_VU.Split(',').ToList();
                }
                return lst;
            }
        }
        public string CAP_STR
        {
            get
            {
                // CAP 2 and 3 get their own labels. Every other value, including 0 when CAP is
                // unset, falls to "Cơ sở".
                switch (CAP) {
	                case 2:
		                return "Tỉnh/Thành phố";
	                case 3:
		                return "Quận/Huyện";
	                default:
                        return "Cơ sở";
                }
            }
        }
    }
}
