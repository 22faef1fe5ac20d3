// Stand-in for Oracle.ManagedDataAccess.Client.OracleParameter, OracleParameterCollection and
// OracleDbType, written from the project's callers (only the members and type names they use).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType { Date, Decimal, Int16, Int32, NVarchar2, TimeStamp, Varchar2 }

    public sealed class OracleParameter : DbParameter
    {
        public OracleParameter() { }
        public OracleParameter(string parameterName, object obj) { ParameterName = parameterName; Value = obj; }
        /// <summary>
        /// The OracleDbType given here is kept only in a private field; this stub has no public
        /// OracleDbType property, unlike ODP.NET's OracleParameter.
        /// </summary>
        public OracleParameter(string parameterName, OracleDbType type, ParameterDirection direction) { ParameterName = parameterName; _type = type; Direction = direction; }
        public OracleParameter(string parameterName, OracleDbType type, object obj, ParameterDirection direction) : this(parameterName, type, direction) { Value = obj; }

        // MariaDB takes the type from the value; only Date is told apart (it keeps whole seconds).
        readonly OracleDbType? _type;
        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { DbType = DbType.String; }
        internal OracleParameter Clone() => (OracleParameter)MemberwiseClone();
        internal string BareName => (ParameterName ?? "").TrimStart(':', '@');

        /// <summary>row >= 0 takes that element of an array-bound Value. Oracle stores '' as NULL, so an empty string binds as NULL.</summary>
        internal MySqlParameter ToMySql(string name, int row)
        {
            var v = row >= 0 && Value is Array a ? a.GetValue(row) : Value;
            if (_type == OracleDbType.Date && v is DateTime d) v = d.AddTicks(-(d.Ticks % TimeSpan.TicksPerSecond));
            // The MySqlParameter gets only a name and a value, so it keeps MySqlConnector's
            // default Input direction and no DbType or Size, unlike ODP.NET, which binds by the
            // declared direction and type.
            return new MySqlParameter { ParameterName = name, Value = v == null || v as string == "" ? DBNull.Value : v };
        }
    }

    public sealed class OracleParameterCollection : DbParameterCollection
    {
        readonly List<OracleParameter> _list = new List<OracleParameter>();
        public override int Count => _list.Count;
        public override object SyncRoot => _list;
        public new OracleParameter this[int index] { get => _list[index]; set => _list[index] = value; }
        public OracleParameter Add(OracleParameter p) { _list.Add(p); return p; }
        public override int Add(object value) { _list.Add((OracleParameter)value); return _list.Count - 1; }
        public override void AddRange(Array values) { foreach (var v in values) Add(v); }
        public override void Clear() => _list.Clear();
        public override bool Contains(object value) => _list.Contains(value as OracleParameter);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)_list).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => _list.GetEnumerator();
        protected override DbParameter GetParameter(int index) => _list[index];
        protected override DbParameter GetParameter(string name) => _list[IndexOf(name)];
        public override int IndexOf(object value) => _list.IndexOf(value as OracleParameter);
        public override int IndexOf(string name)
        {
            var n = (name ?? "").TrimStart(':', '@');
            return _list.FindIndex(p => string.Equals(p.BareName, n, StringComparison.OrdinalIgnoreCase));
        }
        public override void Insert(int index, object value) => _list.Insert(index, (OracleParameter)value);
        public override void Remove(object value) => _list.Remove(value as OracleParameter);
        public override void RemoveAt(int index) => _list.RemoveAt(index);
        public override void RemoveAt(string name) => _list.RemoveAt(IndexOf(name));
        protected override void SetParameter(int index, DbParameter value) => _list[index] = (OracleParameter)value;
        protected override void SetParameter(string name, DbParameter value) => _list[IndexOf(name)] = (OracleParameter)value;
    }
}
