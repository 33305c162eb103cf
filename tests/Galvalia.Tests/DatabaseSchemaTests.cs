using System.Reflection;
using Npgsql;
using Xunit;

namespace Galvalia.Tests;

/// <summary>
/// Every table or view and every column that departmentContext maps exists in the database named by
/// GALVALIA_TEST_DB (a Npgsql connection string; .ci/run sets it after loading src/Database/*.sql).
/// The mapping is read by reflection from the built program: OnModelCreating cannot run here, and the
/// program's types are read with a MetadataLoadContext because some of them name WPF types.
/// </summary>
public class DatabaseSchemaTests
{
    // ToView names that differ from the DbSet property name (departmentContext.OnModelCreating)
    static readonly Dictionary<string, string> ViewNames = new() { ["statdetinventaireview"] = "statdetinventaireview" };

    static readonly HashSet<string> Scalars = new()
    {
        "System.String", "System.Boolean", "System.Byte", "System.SByte", "System.Int16", "System.UInt16", "System.Int32",
        "System.UInt32", "System.Int64", "System.UInt64", "System.Single", "System.Double", "System.Decimal", "System.Char",
        "System.DateTime", "System.DateTimeOffset", "System.DateOnly", "System.TimeOnly", "System.TimeSpan", "System.Guid",
        "System.Byte[]",
    };

    [Fact]
    public void EveryMappedTableViewAndColumnExists()
    {
        var cs = Environment.GetEnvironmentVariable("GALVALIA_TEST_DB");
        Assert.False(string.IsNullOrEmpty(cs), "GALVALIA_TEST_DB is not set (a Npgsql connection string of the loaded database)");

        var columns = new HashSet<(string, string)>();
        using (var cn = new NpgsqlConnection(cs))
        {
            cn.Open();
            using var cmd = new NpgsqlCommand("select table_name, column_name from information_schema.columns where table_schema = 'public'", cn);
            using var r = cmd.ExecuteReader();
            while (r.Read()) columns.Add((r.GetString(0), r.GetString(1)));
        }
        var tables = columns.Select(c => c.Item1).ToHashSet();

        var mapping = Mapping();
        Assert.True(mapping.Count > 300, $"only {mapping.Count} DbSets found on departmentContext");
        var missing = new List<string>();
        foreach (var (table, cols) in mapping)
        {
            if (!tables.Contains(table)) { missing.Add(table); continue; }
            missing.AddRange(cols.Where(c => !columns.Contains((table, c))).Select(c => table + "." + c));
        }
        Assert.True(missing.Count == 0, "missing in the database: " + string.Join(", ", missing));
    }

    /// <summary>table or view name -> mapped column names, from departmentContext's DbSet&lt;T&gt; properties</summary>
    static Dictionary<string, List<string>> Mapping()
    {
        var dll = Path.Combine(AppContext.BaseDirectory, "Galvalia.dll");
        var paths = Directory.GetFiles(Path.GetDirectoryName(typeof(object).Assembly.Location)!, "*.dll")
            .Concat(Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            .Concat(WindowsDesktopRefs());
        var unique = paths.GroupBy(Path.GetFileName).Select(g => g.First());
        using var mlc = new MetadataLoadContext(new PathAssemblyResolver(unique));
        var context = mlc.LoadFromAssemblyPath(dll).GetType("Galvalia.Model.departmentContext", throwOnError: true)!;

        var result = new Dictionary<string, List<string>>();
        foreach (var set in context.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            var t = set.PropertyType;
            if (!t.IsGenericType || t.GetGenericTypeDefinition().FullName != "Microsoft.EntityFrameworkCore.DbSet`1") continue;
            var entity = t.GetGenericArguments()[0];
            var name = ViewNames.GetValueOrDefault(entity.Name)
                ?? Attribute(entity.GetCustomAttributesData(), "TableAttribute") ?? set.Name;
            result[name] = entity.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetGetMethod() != null && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                .Where(p => !p.GetCustomAttributesData().Any(a => a.AttributeType.Name == "NotMappedAttribute"))
                .Where(IsScalar)
                .Select(p => Attribute(p.GetCustomAttributesData(), "ColumnAttribute") ?? p.Name)
                .Distinct().ToList();
        }
        return result;
    }

    static bool IsScalar(PropertyInfo p)
    {
        try
        {
            var t = p.PropertyType;
            if (t.IsGenericType && t.GetGenericTypeDefinition().FullName == "System.Nullable`1") t = t.GetGenericArguments()[0];
            return t.IsEnum || Scalars.Contains(t.FullName ?? "");
        }
        catch (FileNotFoundException)
        {
            return false; // a type of an assembly not present here (WPF): not a column type EF maps
        }
    }

    static string Attribute(IList<CustomAttributeData> attributes, string name) =>
        attributes.FirstOrDefault(a => a.AttributeType.Name == name && a.ConstructorArguments.Count == 1)
            ?.ConstructorArguments[0].Value as string;

    // WPF reference assemblies (installed with the SDK's Windows targeting pack), so that WPF-typed properties resolve
    static IEnumerable<string> WindowsDesktopRefs()
    {
        var root = Environment.GetEnvironmentVariable("NUGET_PACKAGES")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget", "packages");
        var pack = Path.Combine(root, "microsoft.windowsdesktop.app.ref");
        return Directory.Exists(pack)
            ? Directory.GetDirectories(pack).OrderBy(d => d).TakeLast(1)
                .SelectMany(d => Directory.GetFiles(Path.Combine(d, "ref"), "*.dll", SearchOption.AllDirectories))
            : Enumerable.Empty<string>();
    }
}
