/*
 * Stores one value for each pair of string keys, ordered BC_DINH_DUONG_ID then ATTRIBUTE_ID. Its
 * separate number, string and date slots are not restricted to a single filled one.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    public class BC_DINH_DUONG_VALUE
    {
        [Key, Column(Order = 0)]
        public string BC_DINH_DUONG_ID { get; set; }

        /// <summary>
        /// This ATTRIBUTE_ID is a string, while BC_DINH_DUONG_ATTRIBUTE keys on a decimal, so
        /// matching the two needs a conversion.
        /// </summary>
        [Key, Column(Order = 1)]
        public string ATTRIBUTE_ID { get; set; }

        public Nullable<decimal> NUMBER_VAL { get; set; }

        public string STRING_VAL { get; set; }

        public Nullable<DateTime> DATE_VAL { get; set; }

        public string IS_ACTIVE { get; set; }
    }
}
