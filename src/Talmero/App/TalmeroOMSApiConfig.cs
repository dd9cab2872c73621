namespace Talmero.App
{
	/// <summary>
	/// 메디 OMS Web 서버 api 구성 객체 정의
	/// </summary>
	public class TalmeroOMSApiConfig
	{
		/// <summary>
		/// API 서버 접속주소
		/// </summary>
		public string ApiBase
		{
			get
			{
				// Every endpoint property goes through ApiBase, so SetDevServer switches all
				// routes at once, and the serverBase setting replaces both addresses.
				if (!string.IsNullOrEmpty(ApiSettings.ServerBase())) return ApiSettings.ServerBase();
				if (!devServer) return apiBase;
				return apiBaseDev;
			}
		}

		/// <summary>
		/// API 서버 접속토큰 교환 라우팅 경로 설정
		/// </summary>
		public string ExchangeTokenEndPoint
		{
			// Routes begin with '/', so the base address must not end with one or the joined URL
			// gets a double slash.
			get { return ApiBase + exchangeRoute; }
		}

		/// <summary>
		/// API 서버 접속토큰 갱생 라우팅 경로 설정
		/// </summary>
		public string RefreshTokenEndPoint
		{
			get { return ApiBase + refreshRoute; }
		}

		/// <summary>
		/// 관리계정 정보 기반으로 api 서버에 로그인을 시도하여 Exchange Code 발급 자동화 여부 (불필요할 수 있음)
		/// </summary>
		public bool AutoLogin
		{
			get { return autoLogin; }
		}

		/// <summary>
		/// api 서버 로그인 실패시 재시도 회수
		/// </summary>
		public int AutoLoginRetryCount
		{
			get { return autoLoginRetryCount; }
		}

		/// <summary>
		/// api 서버 요청 실패시 재시도 회수
		/// </summary>
		public int ApiRetryCount
		{
			get { return apiRetryCount; }
		}

		/// <summary>
		/// Takes effect on the next property read; endpoints are built fresh each time, not cached.
		/// </summary>
		public void SetDevServer(bool dev)
		{
			devServer = dev;
		}


		private bool        devServer         = false;
		private string      apiBase           = "https://api.oms-service.example";
		private string      apiBaseDev        = "https://api-dev.oms-service.example";
		private string      exchangeRoute     = "/token/exchange";
		private string      refreshRoute      = "/access-token/refresh";
		private bool        autoLogin         = true;
		private int         autoLoginRetryCount = 5;
		private int         apiRetryCount       = 3;
	}
}
