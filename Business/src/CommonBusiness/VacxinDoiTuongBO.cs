/*
 * Links one vaccine id to a list of int ids, which stays null until assigned.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    public class VacxinDoiTuongBO
    {
        public int VACXIN_ID { get; set; }
        public List<int> DOI_TUONG_ID { get; set; }
    }
}
