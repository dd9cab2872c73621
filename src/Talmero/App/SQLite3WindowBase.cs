/*
 * Wraps one SQLite database file for Unity code. The constructor fixes the file path and
 * connection string. Initialize opens a single shared connection, reads the existing table names,
 * and creates or version-checks every table type a subclass lists. The protected helpers then
 * build SQL text from cached per-type table metadata to select, insert, update and delete rows.
 * Every query runs on the one _connection field, so a successful Initialize must come before any
 * read or write. The async wrappers move the abstract public operations onto the thread pool and
 * hand the result to an optional callback.
 */
namespace Talmero.App
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Text;
    using System.Threading.Tasks;
    using UnityEngine;
    using Mono.Data.Sqlite;
    using Talmero.Core;

    /// <summary>
    /// Subclasses must implement the public read/write members, BuildTableList and MigrationTable.
    /// BuildTableList names the table types Initialize creates. MigrationTable is called by
    /// BuildTables for tables already present in the file.
    /// </summary>
    public abstract class SQLite3WindowBase:IDatabase
    {
        /// <summary>
        /// 연결된 Database 반환
        /// </summary>
        public readonly string connString;
        /// <summary>
        /// Full file path built from the directory and database name. InitializeDB creates its
        /// parent directory when missing and tests this path for an existing file before loading
        /// table names.
        /// </summary>
        public readonly string databaseLocalPath;

        /// <summary>
        /// connecting status
        /// </summary>
        protected bool connect=false;


        /// <summary>
        /// 현재 연결중인 데이터베이스
        /// </summary>
        private SqliteConnection _connection;

        /// <summary>
        /// 연결된 데이터 베이스이름
        /// </summary>
        public virtual string FileName
        {
            // Appears in Initialize's success and failure log lines. The constructor reads the
            // fileName field directly, not this property, when it falls back to a default name.
            get { return fileName; }
        }

        /// <summary>
        /// 기본적으로 연결된 에디터명으로 설정 
        /// </summary>
        protected string fileName = "SQLite3.db";


        /// <summary>
        /// 셋팅된 테이블을 화이트 리스트로 표시 
        /// </summary>
        protected List<string> tableList = new List<string>();

        /// <summary>
        /// string 별로 검색 속도가 느림 빈번한 조회시 적용하여서 참조
        /// </summary>
        protected Dictionary<Type, SQLite3TableCache> typeCache = new Dictionary<Type, SQLite3TableCache>();

        /// <summary>
        /// 데이터베이스 초기화 여부 
        /// </summary>
        public bool IsConnect => connect;

        /// <summary>
        /// Query 로깅 여부
        /// </summary>
        public bool Logging { get; set; } = false;


        /// <summary>
        /// fileName already holds its default here, because field initializers run before the
        /// constructor body. No connection is opened yet.
        /// </summary>
        protected SQLite3WindowBase(string databaseDirectory, string dbName)
        {
            // A null or empty dbName falls back to the default file name. For example, directory
            // "Data" with a null name gives the path Data/SQLite3.db, using the platform
            // separator.
            if (string.IsNullOrEmpty(dbName))
                dbName = fileName;
            databaseLocalPath = Path.Combine(databaseDirectory, dbName);
            // The connection string is "URI=file:" followed by the combined path, so it points
            // straight at the file.
            connString = "URI=file:" + databaseLocalPath;
        }

        /// <summary>
        /// Public operations left to subclasses, which can build them on the protected helpers
        /// below. The ...Async wrappers call these inside Task.Run.
        /// </summary>
        public abstract T Read<T>(string query) where T : class, new();
        public abstract List<T> Reads<T>(string query) where T : class, new();
        public abstract List<T> ReadAll<T>() where T : class, new();
        public abstract bool UpdateData<T>(T data);
        public abstract bool InsertData<T>(T data);
        public abstract bool DeleteData<T>(T data);
        public abstract bool DeleteQuery<T>(string query);

        /// <summary>
        /// 데이터베이스 초기화 
        /// </summary>
        public void Initialize()
        {
            // The timer starts before the already-connected check. It is printed only when Logging
            // is on and initialization actually ran.
            SnapShotTime snap = new SnapShotTime("DatabaseInitialize");
            // Once connect is true, further calls do nothing. A failed attempt leaves connect
            // false, so a later call tries again from the start.
            if (connect)
            {
                return;
            }
            // InitializeDB returns early, with connect still false, when the directory or
            // connection cannot be set up. It throws on schema errors, and that exception leaves
            // Initialize without any log line.
            InitializeDB();
            if (Logging)
                snap.Print();
            // Success is judged by the connect flag alone, because InitializeDB has no return
            // value.
            if (Logging && connect)
            {
                TalmeroDebug.Log("Database initialization succeeded - name: " + FileName);
            }
            else if (Logging && !connect)
            {
                TalmeroDebug.Log("Database initialization failed - name: " + FileName);
            }
        }

        /// <summary>
        /// 데이터베이스 비동기 초기화 
        /// </summary>
        public async Task<bool> InitializeAsync(Action<bool> end = null)
        {
            // Runs the synchronous Initialize on a pool thread. The exception InitializeDB throws
            // for schema failures is caught and logged here, so the task completes with the
            // connect flag instead of faulting.
            bool result = await Task.Run(() =>
            {
                try
                {
                    this.Initialize();
                    return connect;
                }
                catch (Exception ex)
                {
                    TalmeroDebug.LogError($"SQLite3[InitializeAsync]: initialize failed: {ex}");
                }
                return connect;
            });
            // The callback runs after the await resumes and gets the same value the method
            // returns.
            end?.Invoke(result);
            return result;
        }

        /// <summary>
        /// 데이터베이스에 연결합니다. 
        /// </summary>
        public bool OpenConnection()
        {
            // An existing connection object is reused and counted as success, without any check of
            // its state.
            if (_connection!=null)
            {
                return true;
            }
            try
            {
                CloseConnection();
                _connection = new SqliteConnection(connString);
                _connection.Open();
                return true;
            }
            catch (Exception ex)
            {
                // The field is reset on failure, so the next OpenConnection call builds a fresh
                // connection instead of keeping a half-opened one.
                _connection = null;
                TalmeroDebug.Log($"SetupDatabase[OpenConnection] - error {ex}");
            }
            return false;
        }

        /// <summary>
        /// 데이터베이스을 닫습니다. 
        /// </summary>
        /// <returns>성공시 true 반환 </returns>
        public bool CloseConnection()
        {
            // Closing when nothing is open counts as success, so repeated calls are harmless.
            if (_connection == null)
            {
                return true;
            }
            try
            {
                _connection.Close();
                _connection.Dispose();
                _connection = null;
                return true;
            }
            catch (Exception ex)
            {
                // The field is cleared even when Close or Dispose throws. A later OpenConnection
                // therefore starts over, while this call reports false.
                _connection = null;
                TalmeroDebug.Log($"SetupDatabase[CloseConnection] - error {ex}");
            }
            return false;
        }


        /// <summary>
        /// 데이터베이스 초기화 
        /// </summary>
        private void InitializeDB()
        {
            // SQLite does not create missing directories, so the parent folder is made first. A
            // failed create aborts initialization with connect still false.
            string dirPath = Path.GetDirectoryName(databaseLocalPath);
            if (!Directory.Exists(dirPath))
            {
                try
                {
                    Directory.CreateDirectory(dirPath);
                }
                catch (Exception e)
                {
                    TalmeroDebug.LogError($"InitializeDB failed. Create directory[{dirPath}] failed - ex:{e}");
                    return;
                }
            }

            // Every later schema query and row operation uses the connection opened here.
            if (!OpenConnection())
            {
                TalmeroDebug.LogError("InitializeDB failed. Open connection failed - " + connString);
                return;
            }

            try
            {
                // tableList is loaded from sqlite_master only when the file exists; otherwise it
                // keeps the names it already held. CreateTable later consults this list to skip
                // tables it believes exist.
                if (File.Exists(databaseLocalPath))
                {
                    tableList = GetTableList();
                }
                // The connect flag turns true only when BuildTables finishes without throwing.
                // Errors it only logs, such as a failed migration, still count as a successful
                // connect.
                BuildTables(BuildTableList());
                connect = true;
                TalmeroDebug.Log("connect database success: " + databaseLocalPath);
                return;
            }
            catch (Exception e)
            {
                // Any schema exception is rethrown as a plain Exception carrying the original
                // message, with connect left false. Initialize lets it propagate, while
                // InitializeAsync catches and logs it.
                throw new Exception(
                    "DB Open error from Check_connectionectionStatus() : "
                    + e.Message);
            }
        }

        /// <summary>
        /// Reconciles each listed type with the file. Tables missing from sqlite_master are created
        /// and their version recorded. For existing tables, a version row is ensured first and then
        /// handed to MigrationTable, and the type's version is stored only when migration reports
        /// success.
        /// </summary>
        private void BuildTables(List<Type> tables)
        {
            // Names are read again from sqlite_master rather than taken from tableList, so the
            // existence test reflects the file at this moment.
            HashSet<string> dbTableNames = new HashSet<string>(GetTableList());
            // The version table is created first because its rows are read next. When it already
            // exists, CreateTable logs and returns false, and that result is ignored.
            this.CreateTable<SQLite3VersionTable>();

            // Holds one row per table name with the schema version last stored for that table.
            List<SQLite3VersionTable> versionList = this.GetDataAll<SQLite3VersionTable>();
            Dictionary<string, SQLite3VersionTable> versionDic = new Dictionary<string, SQLite3VersionTable>();
            Dictionary<string, SQLite3TableCache> tableTypeCache = new Dictionary<string, SQLite3TableCache>();

            foreach (Type t in tables)
            {
                // Types whose cache cannot be built, or whose table name ends in _temp, come back
                // null and are skipped. Two types mapping to the same table name leave only the
                // later one in the dictionary.
                SQLite3TableCache tableCache = GetOrCreateTableTypeCache(t);

                if (tableCache != null)
                    tableTypeCache[tableCache.TableName] = tableCache;
            }

            foreach (SQLite3VersionTable v in versionList)
            {
                // Duplicate version rows for the same table name collapse to the last one read.
                versionDic[v.TableName] = v;
            }

            foreach (KeyValuePair<string, SQLite3TableCache> tablePair in tableTypeCache)
            {
                SQLite3TableCache newTable = tablePair.Value;
                // A table absent from the file is created. Its version row is then inserted, or
                // updated when a row for that name is already stored.
                if (!dbTableNames.Contains(newTable.TableName))
                {
                    // CreateTable returns false when the name is already in tableList or the SQL
                    // fails; in either case no version row is written.
                    if (CreateTable(newTable.TableType))
                    {
                        if (!versionDic.TryGetValue(tablePair.Key, out SQLite3VersionTable created))
                        {
                            created = new SQLite3VersionTable();
                            created.TableName = newTable.TableName;
                        }
                        // InsertOrUpdate picks insert or update by whether the row's RowId is -1.
                        created.TableVersion = newTable.TableVersion;
                        if (!InsertOrUpdate(created))
                        {
                            TalmeroDebug.LogError("Update failed while checking version. Please check it out here.");
                        }
                    }
                }
                else
                {
                    // An existing table with no version row gets a new row with version -1, so
                    // MigrationTable receives -1 as the stored version. If that insert fails it is
                    // only logged, and migration still runs.
                    if (!versionDic.TryGetValue(tablePair.Key, out SQLite3VersionTable current))
                    {
                        current = new SQLite3VersionTable();
                        current.TableName = newTable.TableName;
                        current.TableVersion = -1;
                        if (!Insert(current))
                        {
                            TalmeroDebug.LogError("Update failed while checking version. Please check it out here.");
                        }
                    }


                    // The stored version changes only after a successful migration, and only when
                    // it differs. For example, script version 3 against stored 2 writes 3. A false
                    // result keeps the stored version and logs both numbers.
                    if (MigrationTable(newTable, current))
                    {
                        if (current.TableVersion != newTable.TableVersion)
                        {
                            current.TableVersion = newTable.TableVersion;
                            Update(current);
                        }
                    }
                    else
                    {
                        TalmeroDebug.LogError($"Version mismatch fix Failed-[tableName: {newTable.TableName}]," + $" Please migration[script:{newTable.TableVersion} / db: {current.TableVersion}]");
                    }
                }
            }
        }
        /// <summary>
        /// Subclass supplies the SQLite3Instance-derived types that Initialize creates or
        /// version-checks.
        /// </summary>
        protected abstract List<Type> BuildTableList();
        /// <summary>
        /// Called only for tables already present in the file, with the type's cached schema and
        /// its stored version row. Returning true lets BuildTables save the type's version.
        /// </summary>
        protected abstract bool MigrationTable(SQLite3TableCache currentTable, SQLite3VersionTable dbTable);

        /// <summary>
        /// 테이블 리스팅 목록을 가져옴 
        /// </summary>
        protected List<string> GetTableList()
        {
            // Lists every table in the file, including the version table and SQLite's own tables,
            // such as sqlite_sequence, which is created once an AUTOINCREMENT key exists.
            string sql = "SELECT name FROM sqlite_master WHERE type = 'table'";
            List<string> result = new List<string>();
            try
            {
                using (IDbCommand cmd = _connection.CreateCommand())
                {
                    cmd.CommandText = sql;
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Add(reader.GetString(0));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors, including a connection that was never opened, return the names read so
                // far, often an empty list, instead of throwing.
                TalmeroDebug.Log($"SetupDatabase[GetTableLists] - error {e}");
            }
            return result;
        }


        /// <summary>
        /// 테이블 생성 
        /// </summary>
        protected bool CreateTable<T>() where T : SQLite3Instance
        {
            return CreateTable(typeof(T));
        }

        /// <summary>
        /// 테이블 생성
        /// </summary>
        protected bool CreateTable(Type table)
        {
            // Only class types deriving from SQLite3Instance can become tables. SQLite3Instance
            // itself fails IsSubclassOf.
            if (table == null ||
                !table.IsSubclassOf(typeof(SQLite3Instance)) ||
                !table.IsClass)
            {
                return false;
            }
            try
            {
                // When the type cache cannot be built, this yields null and the next line throws;
                // the catch turns that into false.
                var tableInfo = GetOrCreateTableTypeCache(table);
                // The in-memory tableList, not the file, decides whether the table is treated as
                // existing.
                if (tableList.Contains(tableInfo.TableName))
                {
                    TalmeroDebug.Log("SQLite3[CreateTable]: Already exist table(" + tableInfo.TableName + ")");
                    return false;
                }
                StringBuilder sb = new StringBuilder();

                /////////////////////////////////////////////////////
                // Build SQL Date types string
                sb.Append("CREATE TABLE ");
                sb.Append(tableInfo.TableName + " ");
                // A type with no elements yields just "CREATE TABLE name " with no column list.
                if (tableInfo.Elements.Length != 0)
                    sb.Append("(");
                // Constraint string are very lazy processing
                string constraint = null;
                // The primary-key clause is held aside and appended after all columns, because
                // SQLite expects table constraints after the column definitions.
                for (int eleIndex = 0; eleIndex < tableInfo.Elements.Length; eleIndex++)
                {
                    var ele = tableInfo.Elements[eleIndex];
                    if (eleIndex != 0)
                        sb.Append(", ");
                    sb.Append(ele.Name + " ");
                    // The enum name of DataType becomes the column type text, for example INTEGER.
                    sb.Append(string.Format("{0}", ele.DataType));

                    // A column gets NOT NULL when it is flagged NotNull or when its element
                    // reports no nullable support. The second case is also logged.
                    if ((ele.Constraint & SQLite3Constraint.NotNull) != 0)
                    {
                        sb.Append(" NOT NULL");
                    }
                    else if (!ele.SupportNullable)
                    {
                        sb.Append(" NOT NULL");
                        TalmeroDebug.Log("SQLite3[CreateTable] - Element [" + ele.Name + "] does not support nullable. So table element forced NotNull");
                    }
                    if ((ele.Constraint & SQLite3Constraint.Unique) != 0)
                    {
                        sb.Append(" UNIQUE");
                    }
                    // Only one primary-key clause is kept: a later PrimaryKey element overwrites
                    // an earlier one's clause.
                    if ((ele.Constraint & SQLite3Constraint.PrimaryKey) != 0)
                    {
                        // AUTOINCREMENT is emitted only for INTEGER keys; other types fall back to
                        // a plain primary key. For example, element id (INTEGER,
                        // PrimaryKey|AutoIncrement) gives ,PRIMARY KEY("id" AUTOINCREMENT).
                        if ((ele.Constraint & SQLite3Constraint.AutoIncrement) != 0 && ele.DataType == SQLite3DataType.INTEGER)
                        {
                            constraint = ",PRIMARY KEY(\"" + ele.Name + "\" AUTOINCREMENT)";
                        }
                        else
                        {
                            constraint = ",PRIMARY KEY(" + ele.Name + ")";
                        }
                    }
                }
                if (constraint != null)
                {
                    sb.Append(constraint);
                }
                // Example: table T with id (INTEGER, PrimaryKey|AutoIncrement) and count (INTEGER,
                // no flags), both nullable-supporting, builds CREATE TABLE T (id INTEGER, count
                // INTEGER,PRIMARY KEY("id" AUTOINCREMENT)).
                if (tableInfo.Elements.Length != 0)
                    sb.Append(")");

                string sql = sb.ToString();
                if (Logging)
                    TalmeroDebug.Log(sql);

                /////////////////////////////////////////////////////
                // Execute sql
                using (IDbCommand cmd = _connection.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
                // The name is recorded only after the statement succeeds, which keeps tableList in
                // step with the tables this connection created.
                tableList.Add(tableInfo.TableName);
                return true;
            }
            catch (Exception e)
            {
                TalmeroDebug.Log($"DatabaseWindowBase[CreateTable] error - {e}");
            }
            return false;
        }

        /// <summary>
        /// 데이터 베이스로 부터 조회한다. 
        /// ex: GetData(D+".key=VAL") , GetData("Reference.key = AVAL OR Virtual.key = BVAL")
        /// ex: join 조건이 사용될 경우 query속에 명시해야하는 테이블명과 칼럼명(Table.key)) 
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        protected T GetData<T>(string query) where T : new()
        {
            // The type check happens at run time because the generic constraint only requires
            // new(). A T outside SQLite3Instance returns default.
            if (!IsSQLite3InstanceType(typeof(T)))
            {
                TalmeroDebug.LogError("T must be part of subclass " + nameof(SQLite3Instance));
                return default;
            }
            else
            {
                // The result object is created before the query so UpdateElement can fill it in
                // place.
                T result = new T();
                SQLite3Instance ins = result as SQLite3Instance;
                try
                {
                    var tableInfo = GetOrCreateTableTypeCache<T>();
                    if (tableInfo == null)
                    {
                        return default;
                    }

                    StringBuilder sb = new StringBuilder();

                    // ROWID is selected as the last column, which UpdateElement reads as the row
                    // id. The caller's condition is appended after WHERE unchanged, so "key = 'a'"
                    // gives SELECT *,ROWID FROM T WHERE key = 'a'.
                    sb.Append("SELECT *,ROWID FROM " + tableInfo.TableName + " ");
                    sb.Append("WHERE " + query);

                    string sql = sb.ToString();
                    if (Logging)
                        TalmeroDebug.Log(sql);

                    using (IDbCommand cmd = _connection.CreateCommand())
                    {
                        cmd.CommandText = sql;
                        using (IDataReader reader = cmd.ExecuteReader())
                        {
                            // Only the first matching row is used; the loop stops after one read.
                            while (reader.Read())
                            {
                                UpdateElement(tableInfo, reader, ins);
                                break;
                            }
                            reader.Close();
                        }
                    }

                    // After the read, a RowId of -1 is taken to mean no row was loaded, and
                    // default (null for classes) is returned.
                    if (ins.RowId == -1)
                        return default;
                    return result;
                }
                catch (Exception e)
                {
                    TalmeroDebug.LogError($"DatabaseWindowBase[GetData] error - {e}");
                    return default;
                }
            }
        }

        /// <summary>
        /// 데이터 베이스로 부터 조회한다. 
        /// ex: GetDatas(D+".key=VAL") , GetDatas("Reference.key = AVAL OR Virtual.key = BVAL")
        /// ex: join 조건이 사용될 경우 query속에 명시해야하는 테이블명과 칼럼명(Table.key)) 
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        protected List<T> GetDatas<T>(string query) where T : new()
        {
            // Preallocates room for 999 items; the list grows past that when needed.
            List<T> resultList = new List<T>(999);
            if (!IsSQLite3InstanceType(typeof(T)))
            {
                TalmeroDebug.LogError("T must be part of subclass " + nameof(SQLite3Instance));
                return resultList;
            }
            else
            {
                try
                {
                    var tableInfo = GetOrCreateTableTypeCache<T>();
                    // A type whose cache cannot be built returns null here, while a wrong T or a
                    // query error returns an empty list, so callers see both shapes.
                    if (tableInfo == null)
                    {
                        return null;
                    }

                    StringBuilder sb = new StringBuilder();

                    sb.Append("SELECT *,ROWID FROM " + tableInfo.TableName + " ");
                    sb.Append("WHERE " + query);

                    string sql = sb.ToString();
                    if (Logging)
                        TalmeroDebug.Log(sql);

                    using (IDbCommand cmd = _connection.CreateCommand())
                    {
                        cmd.CommandText = sql;
                        using (IDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Each row gets a fresh instance, filled column by column and then
                                // bound to its row id.
                                T ins = new T();
                                UpdateElement(tableInfo, reader, ins as SQLite3Instance);
                                resultList.Add(ins);
                            }
                            reader.Close();
                        }
                    }
                    return resultList;
                }
                catch (Exception e)
                {
                    TalmeroDebug.LogError($"DatabaseWindowBase[GetDatas] error - {e}");
                    // On error, any rows read before the failure are discarded by returning a new
                    // empty list.
                    return new List<T>();
                }
            }
        }

        /// <summary>
        /// 데이터 베이스에 저장된 모든 데이터를 가져옵니다. 
        /// </summary>
        protected List<T> GetDataAll<T>() where T : new()
        {
            List<T> resultList = new List<T>(999);
            if (!IsSQLite3InstanceType(typeof(T)))
            {
                TalmeroDebug.LogError("T must be part of subclass " + nameof(SQLite3Instance));
                return resultList;
            }
            else
            {
                try
                {
                    // Unlike GetDatas, every failure path here returns an empty list, never null.
                    // BuildTables iterates the result directly.
                    var tableInfo = GetOrCreateTableTypeCache<T>();
                    if (tableInfo == null)
                    {
                        return resultList;
                    }

                    StringBuilder sb = new StringBuilder();
                    // No WHERE clause is added, so every row of the table is read, with ROWID as
                    // the last column.
                    sb.Append("SELECT *,ROWID FROM " + tableInfo.TableName);

                    string sql = sb.ToString();
                    if (Logging)
                        TalmeroDebug.Log(sql);
                    using (IDbCommand cmd = _connection.CreateCommand())
                    {
                        cmd.CommandText = sql;
                        using (IDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                T ins = new T();
                                UpdateElement(tableInfo, reader, ins as SQLite3Instance);
                                resultList.Add(ins);
                            }
                            reader.Close();
                        }
                    }
                    return resultList;
                }
                catch (Exception e)
                {
                    TalmeroDebug.Log($"DatabaseWindowBase[GetDataAll] error - {e}");
                    resultList.Clear();
                    return resultList;
                }
            }
        }

        /// <summary>
        /// Shared row-to-object copy for all the select helpers. It expects the current reader row
        /// to end with the row id column.
        /// </summary>
        protected void UpdateElement(SQLite3TableCache tableInfo, IDataReader reader, SQLite3Instance instance)
        {
            int fieldCount = reader.FieldCount;
            for (int i = 0; i < fieldCount; i++)
            {
                // Result columns with no matching element are skipped, so extra columns in the
                // table do not fail the read.
                SQLite3Element element = tableInfo.FindElement(reader.GetName(i));
                if (element != null)
                {
                    element.SetValue(instance, reader.GetValue(i));
                }
            }
            // The last field is read as a 64-bit row id and passed, together with this database,
            // to the instance.
            instance.ConnectDatabase(this, reader.GetInt64(fieldCount - 1));
        }

        /// <summary>
        /// 인스턴스를 DB에 Write합니다. 
        /// </summary>
        protected bool Insert<T>(T instance)
        {
            // instance is cast at run time because T is unconstrained. Anything that is not a
            // SQLite3Instance fails with false.
            SQLite3Instance data = instance as SQLite3Instance;
            if (data == null)
            {
                TalmeroDebug.LogError("T must be part of subclass " + nameof(SQLite3Instance));
                return false;
            }

            /////////////////////////////////////////////////////
            // Build SQL column name parts
            try
            {
                // The cache is looked up by the object's runtime type, so a derived object uses
                // its own table rather than T's.
                var tableInfo = GetOrCreateTableTypeCache(data.GetType());
                if (tableInfo == null)
                {
                    return false;
                }

                StringBuilder sb = new StringBuilder();
                sb.Append("INSERT INTO " + tableInfo.TableName + " ");
                sb.Append("(");

                int columNameCount = 0;
                int autoIncrementeIndex = -1;
                // An AUTOINCREMENT INTEGER primary key is left out of the column and value lists
                // when its value is negative, so SQLite assigns it. A zero or positive value is
                // inserted as given. IsNegative throws for non-integer values, and the catch turns
                // that into false.
                for (int i = 0; i < tableInfo.Elements.Length; i++)
                {
                    if ((tableInfo.Elements[i].Constraint & SQLite3Constraint.PrimaryKey) != 0 &&
                        (tableInfo.Elements[i].Constraint & SQLite3Constraint.AutoIncrement) != 0 &&
                        tableInfo.Elements[i].DataType == SQLite3DataType.INTEGER &&
                        IsNegative(tableInfo.Elements[i].GetValue(data)))
                    {
                        autoIncrementeIndex = i;
                        // continue also skips the separator, so columNameCount, not i, decides
                        // where commas go.
                        continue;
                    }
                    if (columNameCount > 0)
                        sb.Append(", ");
                    sb.Append(tableInfo.Elements[i].Name);
                    columNameCount++;
                }

                sb.Append(") VALUES (");

                /////////////////////////////////////////////////////
                // Build SQL parts of values
                int valueCount = 0;
                // Values follow the same element order and skip the same index, so each value
                // lines up with its column.
                for (int i = 0; i < tableInfo.Elements.Length; i++)
                {
                    if (autoIncrementeIndex == i)
                    {
                        continue;
                    }
                    if (valueCount > 0)
                        sb.Append(", ");
                    var el = tableInfo.Elements[i];
                    sb.Append(el.GetStringValue(data));
                    valueCount++;
                }

                sb.Append(");");

                // When the auto key was the only element, the column list would be empty, which
                // SQLite rejects. DEFAULT VALUES is used instead, for example INSERT INTO T
                // DEFAULT VALUES;.
                if (columNameCount == 0)
                {
                    sb.Clear();
                    sb.Append("INSERT INTO " + tableInfo.TableName + " DEFAULT VALUES;");
                }

                if (Logging)
                    TalmeroDebug.Log(sb.ToString());

                // Update RowId
                using (IDbCommand cmd = _connection.CreateCommand())
                {
                    cmd.CommandText = sb.ToString();
                    cmd.ExecuteNonQuery();

                    // last_insert_rowid is tracked per connection. Reading it right after the
                    // insert, on the same command, gives the new row's ROWID, which is then bound
                    // to the instance.
                    cmd.CommandText = "select last_insert_rowid()";
                    data.ConnectDatabase(this, (long)cmd.ExecuteScalar());

                    // For a generated key, the assigned value is read back by ROWID and written
                    // into the object. For example, an id of -1 is omitted, SQLite picks 7, and
                    // the object ends with id 7.
                    if (autoIncrementeIndex != -1)
                    {
                        cmd.CommandText = string.Format("SELECT {0} FROM {1} WHERE ROWID=={2}", tableInfo.Elements[autoIncrementeIndex].Name, tableInfo.TableName, data.RowId);
                        using (IDataReader reader = cmd.ExecuteReader())
                        {
                            reader.Read();
                            tableInfo.Elements[autoIncrementeIndex].SetValue(instance, reader.GetValue(0));
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                TalmeroDebug.Log($"DatabaseWindowBase[Insert] error - {e}");
            }
            return false;
        }

        /// <summary>
        /// 인스턴스를 DB에 Update합니다. 
        /// </summary>
        protected bool Update<T>(T instance)
        {
            SQLite3Instance data = instance as SQLite3Instance;
            if (data == null)
            {
                TalmeroDebug.LogError("T must be part of subclass " + nameof(SQLite3Instance));
                return false;
            }

            // A RowId of -1 is rejected, because the WHERE clause below needs a bound row id.
            if (data.RowId == -1)
            {
                TalmeroDebug.LogError("SQLite3[Update]: 데이터 베이스를 통해 만들어지지 않은 인스턴스입니다.");
                return false;
            }

            /////////////////////////////////////////////////////
            // Build SQL string
            try
            {
                var tableInfo = GetOrCreateTableTypeCache(data.GetType());
                if (tableInfo == null)
                {
                    return false;
                }
                StringBuilder sb = new StringBuilder();

                sb.Append("UPDATE " + tableInfo.TableName + " SET ");

                // Every element is written, the primary key included. For example: UPDATE T SET id
                // = 7, count = 3 WHERE <RowIdName> = 12;.
                for (int i = 0; i < tableInfo.Elements.Length; i++)
                {
                    sb.Append(tableInfo.Elements[i].Name + " = ");
                    sb.Append(tableInfo.Elements[i].GetStringValue(data));
                    if (i != tableInfo.Elements.Length - 1)
                        sb.Append(", ");
                }
                /////////////////////////////////////////////////////
                // Where rowId
                sb.Append(string.Format(" WHERE {0} = {1};", data.RowIdName, data.RowId));
                if (Logging)
                    TalmeroDebug.Log(sb.ToString());

                /////////////////////////////////////////////////////
                // Execute sql
                string sql = sb.ToString();
                using (IDbCommand cmd = _connection.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
                // Returns true once the statement runs, because the affected-row count from
                // ExecuteNonQuery is not checked.
                return true;
            }
            catch (Exception e)
            {
                TalmeroDebug.Log($"DatabaseWindowBase[Update] error - {e}");
            }

            return false;
        }

        /// <summary>
        /// Chooses the operation by RowId alone: -1 inserts a new row, and any other value updates
        /// the bound row.
        /// </summary>
        protected bool InsertOrUpdate<T>(T instance)
        {
            SQLite3Instance data = instance as SQLite3Instance;
            if (data == null)
            {
                TalmeroDebug.LogError("T must be part of subclass " + nameof(SQLite3Instance));
                return false;
            }
            if (data.RowId == -1)
                return Insert<T>(instance);
            else
                return Update<T>(instance);
        }

        protected bool Delete<T>(T instance)
        {
            SQLite3Instance data = instance as SQLite3Instance;
            if (data == null)
            {
                TalmeroDebug.LogError("T must be part of subclass " + nameof(SQLite3Instance));
                return false;
            }

            try
            {
                // An unbound instance (RowId -1) returns false without touching the database.
                if (data == null || data.RowId == -1)
                {
                    return false;
                }

                var tableInfo = GetOrCreateTableTypeCache(data.GetType());
                if (tableInfo == null)
                {
                    return false;
                }
                // Deletes by the bound row id, for example DELETE FROM T WHERE <RowIdName> = 12.
                string query = string.Format("DELETE FROM {0} WHERE {1} = {2}", tableInfo.TableName, data.RowIdName, data.RowId);
                using (IDbCommand cmd = _connection.CreateCommand())
                {
                    cmd.CommandText = query;
                    cmd.ExecuteNonQuery();
                }
                if (Logging)
                    TalmeroDebug.Log(query);
                // The instance is unbound only after the delete statement succeeds, so a failed
                // delete leaves it bound to its row.
                data.DisconnectDatabase();
                return true;
            }
            catch (Exception e)
            {
                TalmeroDebug.LogError($"DatabaseWindowBase[Delete] error -  {e}");
                return false;
            }
        }

        /// <summary>
        /// ex: "Reference.key = AVAL OR Virtual.key = BVAL"
        /// ex: delete from Kits where KitId = '2346'
        /// ex: "01010201.skillDeckType = " + blueBook.skillDeckTypeID
        /// </summary>
        protected bool DeleteQueryInternal<T>(string query)
        {
            // Deletes every row of T's table that matches the raw condition. The shown checks do
            // not require the type's table to be present in tableList.
            if (!IsSQLite3InstanceType(typeof(T)))
            {
                TalmeroDebug.LogError("T must be part of subclass " + nameof(SQLite3Instance));
                return false;
            }

            try
            {
                var tableInfo = GetOrCreateTableTypeCache<T>();
                if (tableInfo == null)
                {
                    return false;
                }

                // The condition is appended unchanged: "count = 0" gives DELETE FROM T WHERE count
                // = 0. A condition matching no rows still returns true.
                string queryString = "DELETE FROM " + tableInfo.TableName + " WHERE " + query;
                using (IDbCommand cmd = _connection.CreateCommand())
                {
                    cmd.CommandText = queryString;
                    cmd.ExecuteNonQuery();
                }
                if (Logging)
                    TalmeroDebug.Log(queryString);
                return true;
            }
            catch (Exception e)
            {
                TalmeroDebug.LogError($"DatabaseWindowBase[Delete] error -  {e}");
                return false;
            }
        }

        private SQLite3TableCache GetOrCreateTableTypeCache<T>()
        {
            return (GetOrCreateTableTypeCache(typeof(T)));
        }

        /// <summary>
        /// Builds each type's table metadata once and reuses it from typeCache afterwards.
        /// </summary>
        private SQLite3TableCache GetOrCreateTableTypeCache(Type type)
        {
            // A failing SQLite3TableCache constructor yields null, and that null is stored too, so
            // later lookups for the type return null without retrying.
            if (!typeCache.TryGetValue(type, out SQLite3TableCache tableInfo))
            {
                try
                {
                    tableInfo = new SQLite3TableCache(type);
                }
                catch
                {
                    tableInfo = null;
                }

                // Names ending in _temp, in any letter case, are refused and not cached, so every
                // request for such a type logs the error again.
                if (tableInfo != null && tableInfo.TableName.ToLower().EndsWith("_temp"))
                {
                    TalmeroDebug.LogError("Table names ending in _temp cannot be used.");
                    tableInfo = null;
                }
                else
                {
                    typeCache[type] = tableInfo;
                }
            }
            return tableInfo;
        }
        /// <summary>
        /// Lookup only: returns null for a type never cached, without building metadata.
        /// </summary>
        private SQLite3TableCache GetTableTypeCache(Type type)
        {
            if (!typeCache.TryGetValue(type, out SQLite3TableCache tableInfo))
            {
                tableInfo = null;
            }
            return tableInfo;
        }
        /// <summary>
        /// Same rule CreateTable applies: a class type deriving from SQLite3Instance, excluding
        /// SQLite3Instance itself.
        /// </summary>
        private bool IsSQLite3InstanceType(Type type)
        {
            if (type == null ||
                !type.IsSubclassOf(typeof(SQLite3Instance)) ||
                !type.IsClass)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Only signed integer boxes can be negative. Unsigned types answer false, and any other
        /// value, such as null or a boxed decimal, throws; Insert's catch reports that as a failed
        /// insert.
        /// </summary>
        private static bool IsNegative(object value)
        {
            if (value is int i)
                return i < 0;
            if (value is long l)
                return l < 0;
            if (value is short s)
                return s < 0;
            if (value is byte b)
                return b < 0;
            if (value is sbyte sb)
                return sb < 0;
            if (value is uint || value is ulong || value is ushort)
                return false;
            throw new ArgumentException("Unsupported type");
        }


        #region 비동기 Task 관련
        /// <summary>
        /// Each wrapper in this region runs its synchronous counterpart through Task.Run, then
        /// passes the result to the optional callback before returning it. An exception from the
        /// counterpart faults the task, and the callback is skipped. All of them use the single
        /// shared connection.
        /// </summary>
        public async Task<T> ReadAsync<T>(string query, Action<T> end = null) where T : class, new()
        {
            T result = await Task.Run(() =>
            {
                return this.Read<T>(query);
            });
            end?.Invoke(result);
            return result;
        }

        public async Task<List<T>> ReadsAsync<T>(string query, Action<List<T>> end = null) where T : class, new()
        {
            List<T> result = await Task.Run(() =>
            {
                return this.Reads<T>(query);
            });
            end?.Invoke(result);
            return result;
        }

        public async Task<List<T>> ReadAllAsync<T>(Action<List<T>> end = null) where T : class, new()
        {
            List<T> result = await Task.Run(() =>
             {
                 return ReadAllInternal<T>();
             });
            end?.Invoke(result);
            return result;
        }
        /// <summary>
        /// Plain forwarder to the abstract ReadAll, called inside ReadAllAsync's task.
        /// </summary>
        private List<T> ReadAllInternal<T>() where T : class, new()
        {
            return ReadAll<T>();
        }
        public async Task<bool> UpdateDataAsync<T>(T data, Action<bool> end = null)
        {
            bool result = await Task.Run(() =>
            {
                return this.UpdateData<T>(data);
            });
            end?.Invoke(result);
            return result;
        }

        public async Task<bool> InsertDataAsync<T>(T data, Action<bool> end = null)
        {
            bool result = await Task.Run(() =>
            {
                return this.InsertData<T>(data);
            });
            end?.Invoke(result);
            return result;
        }

        public async Task<bool> DeleteDataAsync<T>(T data, Action<bool> end = null)
        {
            bool result = await Task.Run(() =>
            {
                return this.DeleteData<T>(data);
            });
            end?.Invoke(result);
            return result;
        }
        #endregion

        #region 스키마 수정쿼리 
        /// <summary>
        /// Outcome codes for the schema-edit helpers below, which classify SQLite errors by
        /// matching message text.
        /// </summary>
        protected enum TableEditResult
        {
            /// <summary>
            /// 성공
            /// </summary>
            Success,

            /// <summary>
            /// 중복된 오브젝트 이름
            /// </summary>
            Duplicated,

            /// <summary>
            /// 중복으로 거부됨
            /// </summary>
            Rejected,

            /// <summary>
            /// 존재하지 않는 칼럼
            /// </summary>
            ColoumnNotExist,

            /// <summary>
            /// 존재하지 않는 테이블
            /// </summary>
            TableNotExist,

            /// <summary>
            /// 쿼리 처리 실패
            /// </summary>
            Failed,
        }

        /// <summary>
        /// Each helper runs on a caller-supplied command, so the caller chooses the connection and
        /// any transaction around a migration step. exception is set only when the result is
        /// Failed.
        /// </summary>
        protected TableEditResult DropTable(IDbCommand cmd, string tableName, out Exception exception)
        {
            exception = null;
            try
            {
                cmd.CommandText = "DROP TABLE " + tableName;
                cmd.ExecuteNonQuery();
                return TableEditResult.Success;
            }
            catch (Exception e)
            {
                // A missing table maps to TableNotExist, with exception left null.
                if (e.Message.Contains("no such table"))
                {
                    return TableEditResult.TableNotExist;
                }
                exception = e;
                return TableEditResult.Failed;
            }

        }

        /// <summary>
        /// Missing column and missing table are told apart by message text. Any other error returns
        /// Failed along with the exception.
        /// </summary>
        protected TableEditResult DropTableColoumn(IDbCommand cmd, string tableName, string coloumnName, out Exception exception)
        {
            exception = null;
            try
            {
                cmd.CommandText = "ALTER TABLE " + tableName + " DROP COLUMN " + coloumnName;
                cmd.ExecuteNonQuery();
                return TableEditResult.Success;
            }
            catch (Exception e)
            {
                string m = e.Message;
                if (m.Contains("no such column"))
                {
                    return TableEditResult.ColoumnNotExist;
                }
                if (m.Contains("no such table"))
                {
                    return TableEditResult.TableNotExist;
                }
                exception = e;
                return TableEditResult.Failed;
            }
        }

        /// <summary>
        /// coloumnAttributes is appended as-is after the name. For example, ("T", "count", "INTEGER
        /// NOT NULL DEFAULT 0") gives ALTER TABLE T ADD COLUMN count INTEGER NOT NULL DEFAULT 0.
        /// </summary>
        protected TableEditResult AddTableColoumn(IDbCommand cmd, string tableName, string coloumnName, string coloumnAttributes, out Exception exception)
        {
            exception = null;
            try
            {
                cmd.CommandText = "ALTER TABLE " + tableName + " ADD COLUMN " + coloumnName + " " + coloumnAttributes;
                cmd.ExecuteNonQuery();
                return TableEditResult.Success;
            }
            catch (Exception e)
            {
                string m = e.Message;
                if (m.Contains("duplicate column name"))
                {
                    return TableEditResult.Duplicated;
                }
                if (m.Contains("no such table"))
                {
                    return TableEditResult.TableNotExist;
                }
                exception = e;
                return TableEditResult.Failed;
            }
        }

        /// <summary>
        /// A message containing "duplicate column name" maps to Duplicated, and a missing table
        /// maps to TableNotExist. Other errors, including a missing old column, return Failed with
        /// the exception.
        /// </summary>
        protected TableEditResult ChangeTableColoumnName(IDbCommand cmd, string tableName, string coloumnNameOld, string coloumnNameNew, out Exception exception)
        {
            exception = null;
            try
            {
                cmd.CommandText = "ALTER TABLE " + tableName + " RENAME COLUMN " + coloumnNameOld + " TO " + coloumnNameNew;
                cmd.ExecuteNonQuery();
                return TableEditResult.Success;
            }
            catch (Exception e)
            {
                string m = e.Message;
                if (m.Contains("duplicate column name"))
                {
                    return TableEditResult.Duplicated;
                }
                if (m.Contains("no such table"))
                {
                    return TableEditResult.TableNotExist;
                }
                exception = e;
                return TableEditResult.Failed;
            }

        }

        protected TableEditResult ChangeTableName(IDbCommand cmd, string tableName, string tableNameNew, out Exception exception)
        {
            exception = null;
            try
            {
                cmd.CommandText = "ALTER TABLE " + tableName + " RENAME TO " + tableNameNew;
                cmd.ExecuteNonQuery();
                return TableEditResult.Success;
            }
            catch (Exception e)
            {
                string m = e.Message;
                // Any error message that contains the new table name counts as Duplicated, and
                // this test runs before the missing-table check. A null new name becomes an empty
                // string, which every message contains.
                if (m.Contains(tableNameNew ?? ""))
                {
                    return TableEditResult.Duplicated;
                }
                if (m.Contains("no such table"))
                {
                    return TableEditResult.TableNotExist;
                }
                exception = e;
                return TableEditResult.Failed;
            }
        }
        #endregion


    }
}
