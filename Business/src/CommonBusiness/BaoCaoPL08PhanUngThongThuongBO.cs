/*
 * Pairs a CO_SO_ID with a list of PL08PhanUngThongThuongBO. dsPUTT is a public field, not a
 * property, and it starts null.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    public class BaoCaoPL08PhanUngThongThuongBO
    {
        public int CO_SO_ID { get; set; }
        public List<PL08PhanUngThongThuongBO> dsPUTT;
    }
}
