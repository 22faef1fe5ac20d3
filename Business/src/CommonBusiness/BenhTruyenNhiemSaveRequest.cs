/*
 * One save request groups the rows for a single THANG and NAM. LIST_BENH_SAVE is not initialized
 * and is null unless the caller sets it.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    public class BenhTruyenNhiemSaveRequest
    {
        public int THANG { get; set; }
        public int NAM { get; set; }
        public List<BenhTruyenNhiemSaveBO> LIST_BENH_SAVE { get; set; }
    }
}
