/*
 * Treats two DoiTuongTiemBO instances as equal exactly when their DOITUONG_ID values are equal, so
 * collections and set operations can de-duplicate on that ID.
 */
using Business.CommonBusiness;
using System.Collections.Generic;

namespace Business.CommonHelper
{
    public class DoiTuongTiemBOComparer<T> : IEqualityComparer<DoiTuongTiemBO>
    {
        public bool Equals(DoiTuongTiemBO x, DoiTuongTiemBO y)
        {
            if (object.ReferenceEquals(x, y)) return true;
            if (x == null || y == null)
                return false;
            return x.DOITUONG_ID.Equals(y.DOITUONG_ID);
        }
        public int GetHashCode(DoiTuongTiemBO x)
        {
            // A null hashes to 0, which agrees with Equals treating two nulls as equal through
            // ReferenceEquals.
            return x == null ? 0 : x.DOITUONG_ID.GetHashCode();
        }
    }
}
