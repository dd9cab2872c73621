/*
 * Organization record from the server holding its server id and name, settable through the
 * two-argument constructor or the properties.
 */
namespace Talmero.App
{
    public class PMSWebOrganizationInfo : IPMSOrganizationInfo
    {
        public PMSWebOrganizationInfo() { }

        public PMSWebOrganizationInfo(string id, string name)
        {
            OrganizationServerID = id;
            OrganizationName = name;
        }

        public string OrganizationServerID { get; set; } = default;
        public string OrganizationName { get; set; } = default;
    }
}
