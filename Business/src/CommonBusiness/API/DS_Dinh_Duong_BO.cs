/*
 * Holds one page of Dinh_Duong_BO rows with its paging numbers. The paging fields are decimal?
 * here, while Co_So_Dat_Tiem_BO and DS_DAT_TIEM_TRUC_TUYEN use plain int.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness.API
{
    
    public class DS_Dinh_Duong_BO
    {
        public List<Dinh_Duong_BO> DS_Dinh_Duong { get; set; }
        public decimal? page_number { get; set; }
        public decimal? page_size { get; set; }
        public decimal? total_items { get; set; }
    }
}
