/*
 * Pairs a nullable TINH_ID and TINH text with a decimal SO_LUONG that defaults to 0.
 */
using DAL;
using DAL.Mongo;
using MongoDB.Driver;
using System;

namespace Business.CommonBusiness
{
    /// <summary>
    /// So luong BO
    /// </summary>
    public class SO_LUONG_BO
    {
        public Nullable<decimal> TINH_ID { get; set; }
        public string TINH { get; set; }
        public decimal SO_LUONG { get; set; }
    }
}
