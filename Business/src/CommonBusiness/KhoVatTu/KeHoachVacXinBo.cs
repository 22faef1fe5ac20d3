/*
 * KeHoachVacXinBo wraps a list of NAM_KEHOACHVACXIN, each pairing an int id with a string value.
 */
namespace Business.CommonBusiness.KhoVatTu
{
    using System.Collections.Generic;

    public class KeHoachVacXinBo
    {
        public List<NAM_KEHOACHVACXIN> DS_NAM { get; set; }
    }
    public class NAM_KEHOACHVACXIN
    {
        public int NAM_ID { get; set; }
        public string NAM_VALUE { get; set; }
    }
}
