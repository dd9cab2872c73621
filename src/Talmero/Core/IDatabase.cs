using System.Collections.Generic;

namespace Talmero.Core
{
    /// <summary>
    /// A database that SQLite3Instance rows are written through.
    /// </summary>
    public interface IDatabase
    {
        bool InsertData<T>(T data);
        bool UpdateData<T>(T data);
        bool DeleteData<T>(T data);
        List<T> Reads<T>(string query) where T : class, new();
    }

    /// <summary>
    /// A row object that can be linked to an IDatabase.
    /// </summary>
    public interface IDatabaseInstance
    {
    }

    public enum SQLite3DataType
    {
        INTEGER,
        TEXT,
        REAL,
        BLOB,
        NUMERIC,
        ERROR,
    }

    [System.Flags]
    public enum SQLite3Constraint
    {
        None = 0,
        NotNull = 1 << 0,
        PrimaryKey = 1 << 1,
        AutoIncrement = 1 << 2,
        Nullable = 1 << 3,
        Unique = 1 << 4,
    }
}
