/*
 * Declares a memberless type; Newtonsoft.Json writes it as {} and ignores incoming keys.
 */
using Newtonsoft.Json;
using System.Web;

namespace NiisApiGateway.Models
{
    public class DoiTuongCovidImport
    {
    }
}
