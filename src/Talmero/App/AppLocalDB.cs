/*
 * Wraps the SQLite base class with data access methods that open the connection first and turn
 * failures into fallback values instead of exceptions. Each read, write and delete follows the
 * same pattern: OpenConnection is checked, the matching base operation runs inside try/catch, and
 * errors go to TalmeroDebug. The set of tables comes from a caller-supplied delegate. Table
 * migration checks only that the stored and current table share a name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Talmero.Core;

using Debug = UnityEngine.Debug;

namespace Talmero.App
{
    /// <summary>
    /// 앱 로컬 디비 핸들링
    /// </summary>
    public class AppLocalDB : SQLite3WindowBase
    {
        /// <summary>
        /// BuildTableList invokes this delegate when it runs, so whatever is assigned to this
        /// public field at that moment decides the table list.
        /// </summary>
        public Func<List<Type>> tableTypeFilter;
        /// <summary>
        /// Note: Sqlite.Wrapper version
        /// </summary>
        /// <param name="localDir"></param>
        /// <param name="dbName"></param>
        public AppLocalDB(string localDir, string dbName = "SellafenOrtho.db", Func<List<Type>> tableTypeFilter = null) : base(localDir, dbName)
        {
            // Base class logging is turned off, so errors surface only through the TalmeroDebug
            // calls below.
            this.Logging = false;
            this.tableTypeFilter = tableTypeFilter;
        }

        protected override List<Type> BuildTableList()
        {
            // With no delegate the table list is an empty list rather than null.
            if (tableTypeFilter == null)
            {
                return new List<Type>();
            }

            return tableTypeFilter();
        }

        //쿼리 실행하고 돌아온 결과를 처리한다.
        public override T Read<T>(string query)
        {
            T result;

            // A connection failure and a query exception both return default(T), which is null for
            // reference types and zero for value types, so a caller cannot tell a failure from a
            // real default result.
            if (!OpenConnection())
            {
                TalmeroDebug.LogError("Connection not build.");
                return default;
            }

            try
            {
                result = GetData<T>(query);
            }
            catch (Exception e)
            {
                // Query failures are logged at normal level, while the connection failure above
                // uses LogError.
                TalmeroDebug.Log($"SetupDatabase[GetData] - error {e}");
                return default;
            }
            return result;
        }

        public override List<T> Reads<T>(string query)
        {
            if (!OpenConnection())
            {
                TalmeroDebug.LogError("Connection not build.");
                return new List<T>();
            }

            try
            {
                return GetDatas<T>(query);
            }
            catch (Exception e)
            {
                TalmeroDebug.Log($"SetupDatabase[GetData] - error {e}");
                // An exception here returns null, while a connection failure and every ReadAll
                // failure return an empty list, so callers of Reads must check for null.
                return null;
            }
        }

        public override List<T> ReadAll<T>()
        {
            if (!OpenConnection())
            {
                TalmeroDebug.LogError("Connection not build.");
                return new List<T>(); ;
            }

            try
            {
                return GetDataAll<T>();
            }
            catch (Exception e)
            {
                TalmeroDebug.Log($"SetupDatabase[GetData] - error {e}");
                return new List<T>();
            }
        }

        //데이터를 업데이트 한다.
        public override bool UpdateData<T>(T data)
        {
            // Write methods return false on a connection failure or an exception, and otherwise
            // pass through the value from the base operation.
            if (!OpenConnection())
            {
                TalmeroDebug.LogError("Connection not build.");
                return false;
            }

            try
            {
                return Update(data);
            }
            catch (Exception e)
            {
                TalmeroDebug.Log($"SetupDatabase[UpdateData] - error {e}");
                return false;
            }
        }

        public override bool InsertData<T>(T data)
        {
            if (!OpenConnection())
            {
                TalmeroDebug.LogError("Connection not build.");
                return false;
            }

            try
            {
                return Insert(data);
            }
            catch (Exception e)
            {
                TalmeroDebug.Log($"SetupDatabase[InsertData] - error {e}");
                return false;
            }
        }

        //데이터를 삭제한다.
        public override bool DeleteData<T>(T data)
        {
            if (!OpenConnection())
            {
                TalmeroDebug.LogError("Connection not build.");
                return false;
            }

            try
            {
                return Delete(data);
            }
            catch (Exception e)
            {
                TalmeroDebug.Log($"SetupDatabase[DeleteData] - error {e}");
                return false;
            }
        }

        public override bool DeleteQuery<T>(string query)
        {
            if (!OpenConnection())
            {
                TalmeroDebug.LogError("Connection not build.");
                return false;
            }

            try
            {
                // Exceptions here are logged with the same DeleteData tag as DeleteData, so the
                // log text alone does not show which of the two failed.
                return DeleteQueryInternal<T>(query);
            }
            catch (Exception e)
            {
                TalmeroDebug.Log($"SetupDatabase[DeleteData] - error {e}");
                return false;
            }
        }

        protected override bool MigrationTable(SQLite3TableCache currentTable, SQLite3VersionTable dbTable)
        {
            // A missing table on either side counts as a failed migration.
            if (currentTable == null || dbTable == null)
            {
                return false;
            }

            // 테이블 이름이 다르면 마이그레이션 불가능
            if (currentTable.TableName != dbTable.TableName)
            {
                // Names are compared before versions, so a version match never makes a differently
                // named table pass.
                return false;
            }

            // 버전이 동일하면 마이그레이션 불필요
            if (currentTable.TableVersion == dbTable.TableVersion)
            {
                return true;
            }

            _ = currentTable.TableName; // 테이블 이름 사용하지 않음.

            // no-op 처리
            return true;
        }
    }
}
