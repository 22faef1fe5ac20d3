// Stand-in for Oracle.ManagedDataAccess.Client.OracleDataReader, written for the readers that the
// project's callers (EF, Dapper, ExecuteReader) use: like ODP.NET, every number reads back as decimal.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using MySqlConnector;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleDataReader : DbDataReader
    {
        readonly MySqlDataReader _r;
        readonly MySqlCommand _cmd;
        internal OracleDataReader(MySqlDataReader r, MySqlCommand cmd) { _r = r; _cmd = cmd; }

        static bool IsNumber(Type t) { var c = Type.GetTypeCode(t); return c >= TypeCode.SByte && c <= TypeCode.Double; }
        // an Oracle NUMBER carries no fixed scale: 5 reads back as 5, not as DECIMAL(38,8)'s 5.00000000
        internal static object Number(object v) => v is decimal d ? d / 1.000000000000000000000000000000000m : v != null && IsNumber(v.GetType()) ? Convert.ToDecimal(v, CultureInfo.InvariantCulture) : v;

        public override object GetValue(int i) => Number(_r.GetValue(i));
        public override Type GetFieldType(int i) { var t = _r.GetFieldType(i); return IsNumber(t) ? typeof(decimal) : t; }
        public override int GetValues(object[] values) { int n = Math.Min(values.Length, FieldCount); for (int i = 0; i < n; i++) values[i] = GetValue(i); return n; }
        public override bool GetBoolean(int i) => Convert.ToBoolean(_r.GetValue(i));
        public override byte GetByte(int i) => Convert.ToByte(_r.GetValue(i));
        public override short GetInt16(int i) => Convert.ToInt16(_r.GetValue(i));
        public override int GetInt32(int i) => Convert.ToInt32(_r.GetValue(i));
        public override long GetInt64(int i) => Convert.ToInt64(_r.GetValue(i));
        public override decimal GetDecimal(int i) => (decimal)Number(Convert.ToDecimal(_r.GetValue(i)));
        public override double GetDouble(int i) => Convert.ToDouble(_r.GetValue(i));
        public override float GetFloat(int i) => Convert.ToSingle(_r.GetValue(i));
        public override DateTime GetDateTime(int i) => _r.GetDateTime(i);
        public override string GetString(int i) => Convert.ToString(_r.GetValue(i), CultureInfo.InvariantCulture);
        public override char GetChar(int i) => _r.GetChar(i);
        public override Guid GetGuid(int i) => _r.GetGuid(i);
        public override long GetBytes(int i, long offset, byte[] buffer, int bufferOffset, int length) => _r.GetBytes(i, offset, buffer, bufferOffset, length);
        public override long GetChars(int i, long offset, char[] buffer, int bufferOffset, int length) => _r.GetChars(i, offset, buffer, bufferOffset, length);
        /// <summary>
        /// Gives MariaDB's type name for the column, not the Oracle type name that ODP.NET reports.
        /// </summary>
        public override string GetDataTypeName(int i) => _r.GetDataTypeName(i);
        public override string GetName(int i) => _r.GetName(i);
        public override int GetOrdinal(string name) => _r.GetOrdinal(name);
        public override bool IsDBNull(int i) => _r.IsDBNull(i);
        public override int FieldCount => _r.FieldCount;
        public override object this[int i] => GetValue(i);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override int Depth => _r.Depth;
        public override bool HasRows => _r.HasRows;
        public override bool IsClosed => _r.IsClosed;
        public override int RecordsAffected => _r.RecordsAffected;
        public override bool NextResult() => _r.NextResult();
        public override bool Read() => _r.Read();
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
        /// <summary>
        /// The schema table comes straight from MySqlConnector, so its provider types and columns
        /// are MariaDB's, not the OracleDbType values ODP.NET puts there.
        /// </summary>
        public override DataTable GetSchemaTable() => _r.GetSchemaTable();
        public override void Close() => _r.Close();
        /// <summary>
        /// Disposing the reader here also disposes its command, which ODP.NET leaves to the caller.
        /// </summary>
        protected override void Dispose(bool disposing) { if (disposing) { _r.Dispose(); _cmd.Dispose(); } base.Dispose(disposing); }
    }
}
