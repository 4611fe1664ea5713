/*
 * Builds a private SQLite copy of the shipped DiseaseState database in a new temporary folder,
 * hands out an Entity Framework connection string for it and runs single-value SQL queries on it;
 * Dispose removes the folder.
 */
using System.Data.SQLite;

/// <summary>
/// A DiseaseState.db made from the shipped DiseaseState.sql in a fresh temporary folder.
/// </summary>
public sealed class TempDatabase : IDisposable
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("diseasestate").FullName;
    public string File => Path.Combine(Folder, "DiseaseState.db");

    /// <summary>The connection string form 006 and 011 use, pointed at this file.</summary>
    public string EntitiesConnectionString =>
        "metadata=res://*/DiseaseStateDBModel.csdl|res://*/DiseaseStateDBModel.ssdl|res://*/DiseaseStateDBModel.msl;provider=System.Data.SQLite.EF6;provider connection string='data source=" + File + ";'";

    public TempDatabase()
    {
        // Opening the connection creates the empty file, which the shipped script then fills in a
        // single command.
        using var connection = new SQLiteConnection("data source=" + File);
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = System.IO.File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "DiseaseState.sql"));
        command.ExecuteNonQuery();
    }

    public object Scalar(string sql, params object[] values)
    {
        using var connection = new SQLiteConnection("data source=" + File);
        connection.Open();
        using var command = new SQLiteCommand(sql, connection);
        // Values bind in order to the ? placeholders in sql.
        foreach (object value in values)
            command.Parameters.Add(new SQLiteParameter { Value = value });
        return command.ExecuteScalar();
    }

    public void Dispose()
    {
        // Pooled connections may still hold the file open; clearing them first lets the folder be
        // deleted.
        SQLiteConnection.ClearAllPools();
        Directory.Delete(Folder, true);
    }
}
