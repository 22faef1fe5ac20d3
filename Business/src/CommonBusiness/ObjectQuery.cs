/*
 * Pairs SQL text with its bind parameters. Two classes keep the text in a StringBuilder for
 * appending piece by piece, and one keeps it as a finished string. Every property starts null
 * until assigned.
 */
using MongoDB.Bson;
using System.Text;
using Dapper;
using System.Collections.Generic;
using Oracle.ManagedDataAccess.Client;

namespace Business.CommonBusiness
{
    public class ObjectQuery_TruyVanSoLieu
    {
        public StringBuilder SQL { get; set; }
        public List<OracleParameter> args { get; set; }
    }
    public class ObjectQuery
    {
        public StringBuilder SQL { get; set; }
        public DynamicParameters args { get; set; }
    }
    public class ObjectQueryString
    {
        public string SQL { get; set; }
        public DynamicParameters args { get; set; }
    }
}
