using System;
// 런타임 코어
namespace Talmero.Core
{   // 속성타겟: 프로퍼티, 다중 속성 금지
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public class SQLite3ElementAttribute : Attribute
    {   // 테이블에 해당하는 컬럼(=요소, elements)
        private readonly string element;
        private SQLite3Constraint constraint = SQLite3Constraint.None;

        // SQLite3의 문자열 항목만을 지원하기 위해 추가한 항목 Max길이를 세팅해주는 프로퍼티
        public int MaxStringLength { get; set; } = 30;
        public float MinValue { get; set; } = float.MinValue;
        public float MaxValue { get; set; } = float.MaxValue;

        public SQLite3ElementAttribute(string column) { 
            element = column;
        }
        public string ColumnName => element;
        public object DefaultValue { get; set; }
        public SQLite3Constraint Constraints { get { return constraint; } set { constraint = value; } }
    }

    // 속성타겟: 클래스, 중복생성 불가 즉, 테이블 인터러턱트 각각 클래스에 직렬화 옵션 명시 강제
    [AttributeUsage(AttributeTargets.Class, Inherited =false, AllowMultiple = false)]
    public class SQLite3TableAttribute : Attribute
    {   // 테이블 명칭, 버전
        private readonly string table;
        private readonly int version;

        public SQLite3TableAttribute(string table, int version) 
        {
            this.table = table;
            // A negative version is logged and stored as 0.
            if (version < 0) {
                TalmeroDebug.LogError($"{table} table version is under 0, auto fixed to 0[{version}=>0");
                version = 0;
            }
            this.version = version;
        }

        public string TableName => table;
        public int Version => version;
    }

    // 각 테이블의 버전 정보를 저장하는 테이블
    [SQLite3Table("table_version", 0)]
    public class SQLite3VersionTable : SQLite3Instance
    {
        /// <summary>
        /// Key table that records the version for each table name.
        /// </summary>
        [SQLite3Element("table_name", Constraints = SQLite3Constraint.NotNull | SQLite3Constraint.PrimaryKey)]
        public string TableName { get; set; }
        [SQLite3Element("table_version")]
        public int TableVersion { get; set; }
    }
}
