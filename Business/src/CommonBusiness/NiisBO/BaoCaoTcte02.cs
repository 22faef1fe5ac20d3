/*
 * Wraps SoLieuBaoCaoTcte02 rows in a list under the JSON key so_lieu; the list is null until
 * assigned.
 */
namespace Business.CommonBusiness.NiisBO
{
    #region using
    using Newtonsoft.Json;
    using System.Collections.Generic;
    #endregion

    public class BaoCaoTcte02
    {
        [JsonProperty(PropertyName = "so_lieu")]
        public List<SoLieuBaoCaoTcte02> SoLieu { get; set; }
    }
}
