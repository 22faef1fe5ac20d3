/*
 * Holds an optional HAN_DUNG_MIN and HAN_DUNG_MAX pair and a required decimal SO_LUONG.
 */
using System;

namespace Business.CommonBusiness
{
    public class HanDungGanNhatBO
    {
        public DateTime? HAN_DUNG_MAX { get; set; }
        public DateTime? HAN_DUNG_MIN { get; set; }
        public decimal SO_LUONG { get; set; }
    }
}
