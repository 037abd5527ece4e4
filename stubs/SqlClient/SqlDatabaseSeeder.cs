// Stand-in for SQL Server's System.Data.SqlClient over SQLite: creates a database (one SQLite file in
// DataFolder: $MELDADEX_SQL_DATA, default ./sqldata) from a seed schema, e.g. Schemas/store.sql or Schemas/central.sql.
using System.IO;

namespace System.Data.SqlClient
{
    public static class SqlDatabaseSeeder
    {
        /// <summary>The folder that holds the database files: $MELDADEX_SQL_DATA, else ./sqldata.</summary>
        public static string DataFolder => Environment.GetEnvironmentVariable("MELDADEX_SQL_DATA") is { Length: > 0 } dir
            ? dir : Path.Combine(Directory.GetCurrentDirectory(), "sqldata");

        /// <summary>The SQLite file of a database (Initial Catalog).</summary>
        public static string DatabaseFile(string database) => Path.Combine(DataFolder, database + ".db");

        /// <summary>The Schemas folder copied beside this assembly.</summary>
        public static string SchemaFolder => Path.Combine(Path.GetDirectoryName(typeof(SqlDatabaseSeeder).Assembly.Location) ?? AppContext.BaseDirectory, "Schemas");

        /// <summary>(Re)creates database initialCatalog from schemaFile (a path, or "store" / "central" from the Schemas folder;
        /// null for an empty database), running it as a T-SQL batch, and returns a connection string for it.</summary>
        public static string CreateFromSchema(string initialCatalog, string schemaFile)
        {
            string schema = schemaFile == null || File.Exists(schemaFile) ? schemaFile
                : Path.Combine(SchemaFolder, schemaFile.EndsWith(".sql", StringComparison.OrdinalIgnoreCase) ? schemaFile : schemaFile + ".sql");
            string file = DatabaseFile(initialCatalog);
            Directory.CreateDirectory(DataFolder);
            foreach (var old in new[] { file, file + "-wal", file + "-shm" }) File.Delete(old);
            File.WriteAllBytes(file, Array.Empty<byte>());
            string connectionString = new SqlConnectionStringBuilder { DataSource = "localhost", InitialCatalog = initialCatalog, IntegratedSecurity = true }.ConnectionString;
            using var connection = new SqlConnection(connectionString);
            connection.Open();
            if (schema != null) new SqlCommand(File.ReadAllText(schema), connection).ExecuteNonQuery();
            return connectionString;
        }
    }
}
