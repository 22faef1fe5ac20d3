/*
 * Generic lookup row with a nullable id, a name and a nullable category value.
 */
namespace Business.CommonBusiness
{
    public class TypeBO
    {
        public int? TypeID { get; set; }
        public string TypeName { get; set; }
        public int? Type { get; set; }
    }
}
