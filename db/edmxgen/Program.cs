// Writes the EDMX metadata of Model.TCMR.Entities (csdl/ssdl/msl, from the entity classes of its DbSets)
// into Model/src/TCMR and the tables of db/schema.sql from the same store model.
// Run: dotnet build db/edmxgen && mono db/edmxgen/bin/Debug/net48/EdmxGen.exe .
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

static class Program
{
    static void Main(string[] args)
    {
        var root = args.Length > 0 ? args[0] : ".";
        var mb = new DbModelBuilder();
        mb.Conventions.Remove<PluralizingTableNameConvention>();
        mb.HasDefaultSchema("TCMR");
        // Oracle NUMBER keys and references stay whole numbers; other NUMBERs keep their digits
        mb.Properties<decimal>().Configure(c => { if (c.ClrPropertyInfo.Name.EndsWith("ID")) c.HasPrecision(18, 0); else c.HasPrecision(38, 8); });
        // a single numeric key that the code never sets is numbered by the database (Oracle: a trigger), so EF reads it back
        var code = string.Concat(new[] { "Business", "NiisApiGateway" }.SelectMany(d => Directory.GetFiles(Path.Combine(root, d), "*.cs", SearchOption.AllDirectories)).Select(File.ReadAllText));
        // only the code's own assignments count: not SQL text in strings, nor comments
        code = Regex.Replace(code, @"'(?:[^'\\\n]|\\.)+'|(?:@\$?|\$@)""(?:[^""]|"""")*""|\$?""(?:[^""\\\n]|\\.)*""|//[^\n]*", "\"\"");
        mb.Properties().Where(p => SingleNumericKey(p)).Configure(c => c.HasDatabaseGeneratedOption(
            Regex.IsMatch(code, @"\b" + c.ClrPropertyInfo.Name + @"\s*=[^=]") && !OthersReference.Contains(c.ClrPropertyInfo.Name)
                && c.ClrPropertyInfo.DeclaringType != typeof(Model.TCMR.DOI_TUONG_2) ? DatabaseGeneratedOption.None : DatabaseGeneratedOption.Identity));
        foreach (var p in typeof(Model.TCMR.Entities).GetProperties().Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>)))
            mb.RegisterEntityType(p.PropertyType.GetGenericArguments()[0]);
        var model = mb.Build(new DbProviderInfo("Oracle.ManagedDataAccess.Client", "2008"));
        var sb = new StringBuilder();
        using (var w = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true })) EdmxWriter.WriteEdmx(model, w);
        var text = sb.ToString().Replace("CodeFirstDatabaseSchema", "Model.Store").Replace("CodeFirstDatabase", "ModelStoreContainer")
            .Replace("CodeFirstNamespace", "Model").Replace("CodeFirstContainer", "Entities");
        var edmx = XDocument.Parse(text);
        // database-first: CLR types are matched by name, so the code-first ClrType annotations go
        foreach (var a in edmx.Descendants().Attributes().Where(x => x.Name.LocalName == "ClrType" || x.Name.LocalName == "UseClrTypes").ToList()) a.Remove();
        var rt = edmx.Root.Element(edmx.Root.Name.Namespace + "Runtime");
        foreach (var s in new[] { "ConceptualModels:csdl", "StorageModels:ssdl", "Mappings:msl" })
            new XDocument(rt.Element(edmx.Root.Name.Namespace + s.Split(':')[0]).Elements().First()).Save(Path.Combine(root, "Model/src/TCMR/TCMR_Model." + s.Split(':')[1]));

        var store = (StoreItemCollection)model.Compile().CreateObjectContext<System.Data.Entity.Core.Objects.ObjectContext>(
            new Oracle.ManagedDataAccess.Client.OracleConnection()).MetadataWorkspace.GetItemCollection(DataSpace.SSpace);
        var ddl = new StringBuilder("-- Tables of Model.TCMR.Entities (written by db/edmxgen from the EDMX store model).\n");
        foreach (var set in store.GetItems<EntityContainer>().Single().BaseEntitySets.OfType<EntitySet>().OrderBy(s => s.Table))
        {
            var keys = set.ElementType.KeyMembers.Select(k => k.Name).ToList();
            ddl.Append("\nCREATE TABLE ").Append(set.Table).Append(" (\n");
            foreach (var c in set.ElementType.Properties)
                ddl.Append("  \"").Append(c.Name).Append("\" ").Append(Column(c, keys)).Append(c.Nullable ? "" : " NOT NULL").Append(",\n");
            ddl.Append("  PRIMARY KEY (").Append(string.Join(", ", keys)).Append(")\n);\n");
        }
        File.WriteAllText(Path.Combine(root, "db/schema.sql"), ddl.ToString());
    }

    // keys the database numbers though the code assigns their names (as other tables' references,
    // DTO fields): inserts through EF read them back. So is DOI_TUONG_2's, whose name the key of
    // DOI_TUONG_2_COVID (numbered by the code from a sequence) shares.
    static readonly string[] OthersReference = { "THEO_DOI_SAU_TIEM_ID", "LICH_SU_TIEM_ID", "DANH_SACH_TRE_TIEM_ID", "DANH_SACH_VACXIN_TIEM_ID", "KE_HOACH_TIEM_CHI_TIET_ID" };

    static bool SingleNumericKey(PropertyInfo p)
    {
        var all = p.DeclaringType.GetProperties();
        var keys = all.Where(x => x.IsDefined(typeof(KeyAttribute))).ToList();
        if (keys.Count == 0) keys = all.Where(x => x.Name.Equals("ID", StringComparison.OrdinalIgnoreCase) || x.Name.Equals(p.DeclaringType.Name + "ID", StringComparison.OrdinalIgnoreCase)).ToList();
        var t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
        return keys.Count == 1 && keys[0] == p && (t == typeof(decimal) || t == typeof(int) || t == typeof(long) || t == typeof(short));
    }

    // SQL Server store type -> MariaDB column type. A single numeric key numbers itself (Oracle: sequence + trigger).
    static string Column(EdmProperty c, System.Collections.Generic.List<string> keys)
    {
        bool key = keys.Contains(c.Name), auto = key && keys.Count == 1;
        switch (c.TypeName)
        {
            case "decimal": return auto ? "BIGINT AUTO_INCREMENT" : "DECIMAL(" + c.Precision + "," + c.Scale + ")";
            case "int": return auto ? "INT AUTO_INCREMENT" : "INT";
            case "bigint": return auto ? "BIGINT AUTO_INCREMENT" : "BIGINT";
            case "smallint": return auto ? "SMALLINT AUTO_INCREMENT" : "SMALLINT";
            case "tinyint": return "TINYINT";
            case "bit": return "NUMBER(1)";
            case "float": return "DOUBLE";
            case "real": return "FLOAT";
            case "datetime": case "datetime2": return "DATETIME";
            case "varbinary(max)": case "varbinary": return "BLOB";
            case "nvarchar": return "VARCHAR2(" + c.MaxLength + ")";
            case "nvarchar(max)": return key ? "VARCHAR2(200)" : "CLOB";
            default: throw new NotSupportedException(c.Name + " " + c.TypeName);
        }
    }
}
