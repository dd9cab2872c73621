namespace Talmero.App
{
	/// <summary>
	/// 메디 PMS Web 서버 api 구성 객체 정의
	/// </summary>
	public class TalmeroPMSApiConfig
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
				if (!_devServer) return _apiBase;
				return _apiBaseDev;
			}
		}

		/// <summary>
		/// API 서버 로그인 라우팅 경로 설정
		/// </summary>
		public string LoginEndPoint
		{
			// Routes begin with '/', so the base address must not end with one or the joined URL
			// gets a double slash.
			get { return ApiBase + _loginRoute; }
		}

		/// <summary>
		/// API 서버 로그아웃 라우팅 경로 설정
		/// </summary>
		public string LogoutEndPoint
		{
			get { return ApiBase + _logoutRoute; }
		}

		/// <summary>
		/// API 서버 접속토큰 갱생 라우팅 경로 설정
		/// </summary>
		public string RefreshEndPoint
		{
			get { return ApiBase + _refreshRoute; }
		}

		/// <summary>
		/// API 서버 프로필정보 요청 라우팅 경로 설정
		/// </summary>
		public string ProfileEndPoint
		{
			get { return ApiBase + _profileRoute; }
		}
		
		/// <summary>
		/// CS 엔드포인트 정보를 요청하는 CS 엔드포인트 라우팅 경로 설정
		/// </summary>
		public string CsInfoEndPoint
		{
			get { return ApiBase + _csInfoRoute; }
		}

		/// <summary>
		/// 관리계정 정보 기반으로 api 서버에 로그인을 시도하여 Exchange Code 발급 자동화 여부 (불필요할 수 있음)
		/// </summary>
		public bool AutoLogin
		{
			get { return _autoLogin; }
		}

		/// <summary>
		/// api 서버 로그인 실패시 재시도 회수
		/// </summary>
		public int AutoLoginRetryCount
		{
			get { return _autoLoginRetryCount; }
		}

		/// <summary>
		/// api 서버 요청 실패시 재시도 회수
		/// </summary>
		public int ApiRetryCount
		{
			get { return _apiRetryCount; }
		}

		/// <summary>
		/// Takes effect on the next property read; endpoints are built fresh each time, not cached.
		/// </summary>
		public void SetDevServer(bool dev)
		{
			_devServer = dev;
		}


		private bool        _devServer          = false;
		private string      _apiBase            = "https://api.pms-service.example";
		private string      _apiBaseDev         = "https://api-dev.pms-service.example";
		private string      _loginRoute         = "/iam/members/login";
		private string      _logoutRoute        = "/iam/members/logout";
		private string      _refreshRoute       = "/iam/auth/access-token/refresh";
		private string      _profileRoute       = "/iam/members/profile";
		private string      _csInfoRoute        = "/iam/auth/cs-key";
		private bool        _autoLogin          = true;
		private int         _autoLoginRetryCount = 5;
		private int         _apiRetryCount       = 3;
	}
}
