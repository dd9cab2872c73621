/*
 * Maps one SQLite3 org_info row that holds only a row key and the organization's server ID.
 */
using Talmero.Core;

namespace Talmero.App
{
	/// <summary>
	/// 로컬 기관 정보 SQLITE3 애셋 클래스
	/// </summary>
	[SQLite3Table("org_info", 0)]
	public class PMSLocalOrganizationInfo : SQLite3Instance, IPMSOrganizationInfo
	{
		[SQLite3Element("id", Constraints = SQLite3Constraint.PrimaryKey | SQLite3Constraint.AutoIncrement)]
		public long ID { get; set; } = -1;

		[SQLite3Element("org_server_id")]
		public string OrganizationServerID { get; set; }

		/// <summary>
		/// Not a column: every instance reports this fixed name, and CopyFrom never reads the other
		/// object's name.
		/// </summary>
		public string OrganizationName => "Offline Organization";

		public void CopyFrom(IPMSOrganizationInfo other)
		{
			OrganizationServerID = other.OrganizationServerID;
		}
	}
}
