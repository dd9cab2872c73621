namespace Talmero.App
{
	/// <summary>
	/// 메디 PMS Web 서버 로그인 정보 객체 정의
	/// </summary>
	public class TalmeroPMSLoginInfo
	{
		/// <summary>
		/// Holds the plain password alongside the tokens; all fields start null until login fills
		/// them.
		/// </summary>
		public string email        = null;
		public string password     = null;
		public string refreshToken = null;
		public string accessToken  = null;
	}
}
