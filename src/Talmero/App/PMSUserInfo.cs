/*
 * Plain holder of a user's email and user name in public fields.
 */
using Talmero.Core;
using Newtonsoft.Json.Linq;

namespace Talmero.App
{
    public class PMSUserInfo
    {
        public string email;
        public string userName;
    }
}
