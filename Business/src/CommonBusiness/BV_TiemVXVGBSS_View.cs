/*
 * Wraps a list of BV_TreTiemVGBSS for a view. The list is not initialized, so it stays null until
 * a caller assigns it.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    public class BV_TiemVXVGBSS_View
    {
        public List<BV_TreTiemVGBSS> ListTreTiemVGBSS { get; set; } 
    }
}
