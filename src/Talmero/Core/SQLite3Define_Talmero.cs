/*
 * Maps public properties marked with the element attribute to SQLite columns and converts their
 * values in both directions. It also tracks which database row an object is linked to and caches
 * each table type's column metadata. A SQLite3TableCache is built from a type: it reads the table
 * attribute's name and version and creates one SQLite3Element per attributed property. Each
 * element picks a storage class from its property type, writes values as SQL literal text through
 * GetStringValue, and converts read values back through SetValue. SQLite3Instance holds the
 * database and row id set by ConnectDatabase, and its Insert, Update and Delete forward to that
 * IDatabase.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

// 런타임 코어
namespace Talmero.Core
{
    public class SQLite3Element
    {
        /// <summary>
        /// Type objects cached once and compared by reference against property types; dateType is
        /// the nullable DateTime? type itself.
        /// </summary>
        private static readonly Type floatType = typeof(float);
        private static readonly Type doubleType = typeof(double);
        private static readonly Type int64Type = typeof(Int64);
        private static readonly Type int32Type = typeof(Int32);
        private static readonly Type int16Type = typeof(Int16);
        private static readonly Type uint64Type = typeof(UInt64);
        private static readonly Type uint32Type = typeof(UInt32);
        private static readonly Type uint16Type = typeof(UInt16);
        private static readonly Type stringType = typeof(string);
        private static readonly Type dateType = typeof(DateTime?);
        private static readonly Type boolType = typeof(bool);
        private static readonly Type byteType = typeof(byte);
        private static readonly Type rawType = typeof(byte[]);

        public PropertyInfo Property { get; private set; }
        public string Name { get; private set; } = "";
        public SQLite3Constraint Constraint { get; private set; } = SQLite3Constraint.None;
        public SQLite3DataType DataType { get; private set; } = SQLite3DataType.INTEGER;

        public int MaxStrLength { get; private set; } = -1;
        public float MaxValue { get; private set; } = float.MaxValue;
        public float MinValue { get; private set; } = float.MinValue;
        public bool IsSerializable { get; private set; } = false;
        public bool SupportNullable { get; private set; } = false;
        public bool IsClass { get; private set; } = false;
        public bool IsNullable { get; private set; } = false;
        /// <summary>
        /// Returns false and leaves every member at its default when the property lacks the element
        /// attribute, so callers skip such properties.
        /// </summary>
        public bool SetProperty(PropertyInfo info)
        {
            SQLite3ElementAttribute attribute = info.GetCustomAttribute<SQLite3ElementAttribute>();
            if (attribute == null)
            {
                return false;
            }

            Property = info;
            Constraint = attribute.Constraints;
            // Property must already be assigned here, because GetSQLite3Type reads
            // Property.PropertyType.
            DataType = GetSQLite3Type(info);
            Name = attribute.ColumnName;
            MaxStrLength = attribute.MaxStringLength;
            MaxValue = attribute.MaxValue;
            MinValue = attribute.MinValue;
            IsSerializable = Property.PropertyType.IsSerializable;
            IsClass = Property.PropertyType.IsClass;
            IsNullable = Nullable.GetUnderlyingType(info.PropertyType) != null;
            // True for reference types and Nullable<T>; for example int? gives IsNullable true,
            // IsClass false, SupportNullable true, while int gives false.
            SupportNullable = IsClass || IsNullable;

            return true;
        }

        // string serialized / int 32 [byte, uint16, int16, uint32, int32] / 64bit int64 / bool? => int / float / double => doulbe
        public bool SetValue(object target, object value)
        {
            // This runs before the try, so a null value throws here uncaught; a database null is
            // handled only as DBNull.Value below.
            Type exType = value.GetType();
            Type targetType = Property.PropertyType;

            try
            {
                // DbNull에 해당 될 시 null로 처리.
                if (value == DBNull.Value)
                {
                    Property.SetValue(target, null);
                    return true;
                }

                // 문자열인 경우 In Deserialize 에서 데이터 타입에 맞는 Json으로 deserialize. 직렬화가 된 Object도 마찬가지.
                // 갱신 Json NEWTONSOFT를 사용하여 Deserialize 진행함.
                if (DataType == SQLite3DataType.TEXT)
                {   //문자열이라 바로 처리 
                    // targetType is not yet unwrapped in the TEXT branch, so a DateTime? property
                    // matches dateType here.
                    if (targetType == stringType)
                    {
                        Property.SetValue(target, value);
                        return true;
                    }
                    else if (targetType == dateType)
                    {
                        // Empty text and text that fails to parse both leave the property null and
                        // still report success.
                        if (string.IsNullOrEmpty((string)value))
                        {
                            Property.SetValue(target, null);
                            return true;
                        }
                        else
                        {
                            // The invariant culture with RoundtripKind reads the form
                            // GetStringValue writes and keeps the UTC or local kind recorded by a
                            // trailing Z or offset.
                            if (DateTime.TryParse((string)value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime setDate))
                            {
                                Property.SetValue(target, setDate);
                                return true;
                            }
                            else
                            {
                                Property.SetValue(target, null);
                                return true;
                            }
                        }
                    }

                    // Any other TEXT-mapped type, such as a serializable class, is rebuilt from
                    // its stored text by SerializeObject.
                    Property.SetValue(target, SerializeObject.Deserialize((string)value, targetType));
                    return true;
                }
                // Nullable numeric properties are matched through their underlying type.
                targetType = Nullable.GetUnderlyingType(targetType) ?? targetType;
                // [Int, Uint][8,16,32, 64], bool
                if (DataType == SQLite3DataType.INTEGER)
                {
                    // Convert.ToBoolean maps any nonzero integer to true, so a stored 2 reads back
                    // as true; an out-of-range value such as 300 into a byte throws
                    // OverflowException, which the catch turns into false.
                    if (targetType == boolType)
                    {
                        Property.SetValue(target, Convert.ToBoolean(value));
                    }
                    else if (targetType == byteType)
                    {
                        Property.SetValue(target, Convert.ToByte(value));
                    }
                    else if (targetType == int16Type)
                    {
                        Property.SetValue(target, Convert.ToInt16(value));
                    }
                    else if (targetType == int32Type)
                    {
                        Property.SetValue(target, Convert.ToInt32(value));
                    }
                    else if (targetType == int64Type)
                    {
                        Property.SetValue(target, Convert.ToInt64(value));
                    }
                    else if (targetType == uint16Type)
                    {
                        Property.SetValue(target, Convert.ToUInt16(value));
                    }
                    else if (targetType == uint32Type)
                    {
                        Property.SetValue(target, Convert.ToUInt32(value));
                    }
                    else if (targetType == uint64Type)
                    {
                        Property.SetValue(target, Convert.ToUInt64(value));
                    }
                    else
                    {
                        TalmeroDebug.Log($"Do not convert - {exType} to {targetType}");
                    }
                    // An integer type with no branch above only logs and still returns true,
                    // leaving the property unchanged.
                    return true;
                }
                // [Float, Double]
                if (DataType == SQLite3DataType.REAL)
                {
                    if (targetType == floatType)
                    {
                        Property.SetValue(target, Convert.ToSingle(value));
                    }
                    else if (targetType == doubleType)
                    {
                        Property.SetValue(target, Convert.ToDouble(value));
                    }
                    else
                    {
                        TalmeroDebug.Log($"Do not convert - {exType} to {targetType}");
                    }
                    return true;
                }

                // Any data type without a branch above, ERROR among them, ends here and leaves the
                // property unchanged.
                TalmeroDebug.LogError("BLOB AND NUMERIC DOES NOT SUPPORT");
                return false;
            }
            catch (Exception e)
            {
                // Catches conversion overflows and Property.SetValue type mismatches alike,
                // logging both types and returning false.
                TalmeroDebug.LogError($"Convert data Failed[{exType} to {targetType}] - {e}");
                return false;
            }
        }

        /// <summary>
        /// Property stays null when SetProperty failed, so such an element yields null instead of
        /// throwing.
        /// </summary>
        public object GetValue(object target)
        {
            if(Property == null)
            {
                return null;
            }

            return Property.GetValue(target);
        }

        // 컬럼에 세팅해줄 스트링 출력 세팅
        public string GetStringValue(object target)
        {
            // Returns text to splice directly into SQL: numbers bare, text single-quoted, and null
            // as the bare keyword NULL.
            if (DataType == SQLite3DataType.BLOB)
            {
                throw new NotImplementedException("BLOB IS NOT SUPPORT");
            }

            if (DataType == SQLite3DataType.INTEGER)
            {
                // The value is formatted with the invariant culture, as REAL is; a bool gives True
                // or False and null gives NULL.
                object intValue = Property.GetValue(target);
                return intValue == null ? "NULL" : Convert.ToString(intValue, System.Globalization.CultureInfo.InvariantCulture);
            }

            if (DataType == SQLite3DataType.NUMERIC)
            {
                throw new NotImplementedException("NUMERIC IS NOT SUPPORT");
            }

            if (DataType == SQLite3DataType.REAL)
            {
                object realValue = Property.GetValue(target);
                // The invariant culture keeps a dot as the decimal separator, so 1.5f gives "1.5"
                // in every culture.
                return realValue == null ? "NULL" : Convert.ToString(realValue, System.Globalization.CultureInfo.InvariantCulture);
            }

            if (DataType == SQLite3DataType.TEXT)
            {
                if (Property.PropertyType == stringType)
                {
                    object value = Property.GetValue(target);
                    if (value == null)
                    {
                        return "NULL";
                    }
                    // Single quotes are doubled for the SQL literal, so it's becomes 'it''s'.
                    return $"'{value.ToString().Replace("'", "''")}'";
                }
                else if (Property.PropertyType == dateType)
                {   // DateTime.RoundtripKind = ISO 8601 포맷 출력
                    // The format has no fractional seconds, so sub-second parts are dropped; K
                    // writes Z for UTC, an offset for local time, and nothing for an unspecified
                    // kind.
                    object value = Property.GetValue(target);
                    if (value == null)
                    {
                        return "NULL";
                    }
                    // Written in roundtrip form with offset K and the invariant culture, matching
                    // the RoundtripKind parse in SetValue.
                    return $"'{((DateTime?)value).Value.ToString("yyyy-MM-ddTHH:mm:ssK", System.Globalization.CultureInfo.InvariantCulture)}'";
                }
                else
                {
                    // If Serialize returns null, the ?. chain yields null and the interpolation
                    // produces the empty literal ''.
                    return $"'{SerializeObject.Serialize(Property.GetValue(target), true)?.Replace("'", "''")}'";
                }
            }

            // Reached by elements whose type mapped to ERROR.
            throw new ArgumentException("DATA TYPE IS ERROR");
        }
        /// <summary>
        /// Nullable types are unwrapped first, so int? maps to INTEGER like int; any type not
        /// matched falls to the serializable check.
        /// </summary>
        private SQLite3DataType GetSQLite3Type(PropertyInfo info)
        {
            Type _type = Property.PropertyType;
            Type setNullType = Nullable.GetUnderlyingType(info.PropertyType);
            if (setNullType != null)
            {
                _type = setNullType;
            }

            if (_type == stringType)
            {
                return SQLite3DataType.TEXT;
            }
            else if (_type == int16Type || _type == int32Type || _type == int64Type ||
                _type == uint16Type || _type == uint32Type || _type == uint64Type ||
                _type == byteType || _type == boolType)
            {
                return SQLite3DataType.INTEGER;
            }
            else if (_type == floatType || _type == doubleType)
            {
                return SQLite3DataType.REAL;
            }
            else if (_type == dateType)
            {
                return SQLite3DataType.TEXT;
            }
            else
            {
                // Types marked serializable are stored as TEXT; others get ERROR but are still
                // kept as elements of the table cache.
                if (_type.IsSerializable)
                {
                    return SQLite3DataType.TEXT;
                }

                return SQLite3DataType.ERROR;
            }
        }
    }

    public class SQLite3Instance : IDatabaseInstance
    {
        private static readonly string ROW_ID_NAME = "ROWID";

        public long RowId { get { return rowId; } }
        /// <summary>
        /// Returns -1 while linked and the last linked row id after DisconnectDatabase, because
        /// disconnect resets rowId but keeps removeId; for example, after connecting with row 7,
        /// RowId is 7 and RemoveRowID is -1, and after disconnecting they are -1 and 7.
        /// </summary>
        public long RemoveRowID { get { return rowId != -1 ? -1 : removeId; } }
        private long rowId = -1;
        private long removeId = -1;
        public string RowIdName { get { return ROW_ID_NAME; }  }

        // 디비에 연결 되었는 지 테스트(isLink)
        private IDatabase database = null; // SQLite3 Instance 연결 시 사용
        public bool IsLinked => database != null;

        public IDatabase Database => database;

        public void DisconnectDatabase()
        {
            database = null;
            rowId = -1;
        }

        /// <summary>
        /// Links only once: it does nothing while a database or row id is already set, or when
        /// given a null database or row id -1, until DisconnectDatabase clears the link.
        /// </summary>
        public void ConnectDatabase(IDatabase database, long rowID)
        {
            if (this.database != null ||
                rowId != -1)
            {
                return;
            }

            if (database == null ||
                rowID == -1)
            {
                return;
            }

            this.database = database;
            rowId = rowID;
            removeId = rowID;
        }
        /// <summary>
        /// Returns false when already linked; otherwise returns the given database's InsertData
        /// result, and a null database argument throws NullReferenceException.
        /// </summary>
        public bool Insert(IDatabase database) 
        {
            // Only a row not yet linked is inserted, into the given database; the insert links it.
            if (IsLinked) return false;

            return  database.InsertData(this);
        }
        public bool Update()
        {
            if (!IsLinked) return false;

            // Update and Delete use the stored database and return false when the instance is not
            // linked.
            return Database.UpdateData(this);
        }
        public bool Delete() 
        {
            if (!IsLinked) return false;

            return Database.DeleteData(this);
        }
        // 데이터베이스 연결 정보(RowID 포함) 복사
        protected void CopyDatabaseParam(SQLite3Instance other) 
        {
            // Afterwards both instances refer to the same database object and row id.
            rowId = other.rowId;
            removeId = other.removeId;
            database = other.database;
        }
    }

    public class SQLite3TableCache
    {
        private int tableVersion;
        private string tableName = "";
        private SQLite3Element[] elements;
        private Dictionary<string, SQLite3Element> elementContainer;
        private Type tableType;
        // Getter
        public string TableName => tableName;
        public int TableVersion => tableVersion;
        public SQLite3Element[] Elements => elements;
        public Type TableType => tableType;
        public SQLite3TableCache(Type type) 
        {
            // Throws when the type has no table attribute or its name is empty, so every
            // constructed cache has a table name.
            if (!CreateCache(type)) 
            {
                throw new Exception("generate table cache failed.");
            }
        }

        private bool CreateCache(Type type) 
        {
            tableName = ExtractTableName(type);

            if (string.IsNullOrEmpty(TableName)) 
            {
                return false;
            }

            tableVersion = ExtractTableVersion(type);
            elements = ExtractSQLite3Element(type);
            tableType = type;

            // With more than 20 columns lookups go through a dictionary; otherwise FindElement
            // scans the array. With duplicate column names the dictionary keeps the last element,
            // while the scan returns the first.
            if (elements.Length > 20)
            {
                elementContainer = new Dictionary<string, SQLite3Element>();
                foreach (var element in elements) 
                {
                    elementContainer[element.Name] = element;
                }
            }
            else 
            {
                elementContainer = null;
            }

            return true;
        }

        /// <summary>
        /// Matches names exactly, with case-sensitive ordinal comparison, and returns null when no
        /// column has that name.
        /// </summary>
        public SQLite3Element FindElement(string name) 
        {
            if (elementContainer == null) 
            {
                foreach (var item in elements) 
                {
                    if (item.Name == name) 
                    {
                        return item;
                    }
                }
            }
            else 
            {
                if (elementContainer.TryGetValue(name, out SQLite3Element value))
                {
                    return value;
                }
            }
            return null;
        }
        // Element Extract
        private SQLite3Element[] ExtractSQLite3Element<T>()
        {
            return ExtractSQLite3Element(typeof(T));
        }

        private SQLite3Element[] ExtractSQLite3Element(Type type)
        {
            // Only public instance properties carrying the element attribute become elements, in
            // the order reflection returns them.
            PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            List<SQLite3Element> elementArray = new List<SQLite3Element>();

            for (int i = 0; i < properties.Length; ++i)
            {
                SQLite3Element element = new SQLite3Element();

                if (element.SetProperty(properties[i]))
                {
                    elementArray.Add(element);
                }
            }

            return elementArray.ToArray();
        }

        // Table Name, Version Extract
        private string ExtractTableName<T>()
        {
            return ExtractTableName(typeof(T));
        }

        private string ExtractTableName(Type type)
        {
            // The table attribute is declared Inherited = false, so a subclass of a table type
            // returns null here unless it declares its own table attribute.
            SQLite3TableAttribute attribute = type.GetCustomAttribute<SQLite3TableAttribute>();

            if (attribute == null)
            {
                return null;
            }
            return attribute.TableName;
        }

        private int ExtractTableVersion<T>()
        {
            return ExtractTableVersion(typeof(T));
        }
         
        private int ExtractTableVersion(Type type)
        {
            SQLite3TableAttribute attribute = type.GetCustomAttribute<SQLite3TableAttribute>();

            if (attribute == null)
            {
                // -1 marks a type without the table attribute; valid versions are 0 or more, since
                // the attribute's constructor clamps negative versions to 0.
                return -1;
            }
            return attribute.Version;
        }
    }
}
