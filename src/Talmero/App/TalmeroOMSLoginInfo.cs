namespace Talmero.App
{
	/// <summary>
	/// 메디 OMS Web 서버 로그인 정보 객체 정의
	/// </summary>
	public class TalmeroOMSLoginInfo
	{
		public string exchangeCode   = null;
		public string refreshToken   = null;
		public string accessToken    = null;


		/// <summary>
		/// The exchange code is single-use, so it is cleared after being spent to stop it being
		/// sent again.
		/// </summary>
		public void ConsumeExchangeCode()
		{
			exchangeCode = null;
		}
	}
}
