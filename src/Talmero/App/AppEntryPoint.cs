/*
 * Boots the Unity application in two stages. Static load hooks run before any scene object exists:
 * SubsystemRegistration, which Unity runs before the other two hooks, sets logging, reads
 * configuration, sets up versioning and decides the splash flag, and AfterAssembliesLoaded and
 * BeforeSplashScreen then read that flag. Awake, ordered early by its execution order attribute,
 * wires networking, camera, input, materials, render managers, localization, UI, commands and API
 * login, then hands off to RunStartupAsync. RunStartupAsync opens the canvases, keeps the splash
 * up for a minimum time, checks that session data exists, prepares the treatment view and fits the
 * camera zoom. Render managers are cloned from one serialized template, and per-session clones are
 * tracked by handler so they can be destroyed when their session closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Talmero.App.Logic;
using Talmero.App.Render;
using Talmero.Core;
using Talmero.Render;
using StringTables;
using UnityEngine;

namespace Talmero.App
{
	/// <summary>
	/// 應用程式進入點，負責初始化與啟動流程
	/// </summary>
	[DefaultExecutionOrder(-1000)]
	public class AppEntryPoint : MonoBehaviour
	{
		#region MonoBehaviour

		#region Const

		/// <summary>
		/// RunStartupAsync measures this from its own start; if opening the canvases took 1.2
		/// seconds, it waits another 1.8.
		/// </summary>
		private const int MinSplashSeconds = 3;
		/// <summary>
		/// This caps WaitForStableCameraAsync; at the 60 fps target set in InitializeVersioning it
		/// is about two seconds before it gives up with a warning.
		/// </summary>
		private const int MaxStableWaitFrames = 120;
		/// <summary>
		/// Used only in the Editor, as the key passed to TestEnvironment.Read.
		/// </summary>
		private static readonly string ConfigKey = LazyStringTable.GetLiteral36();

		#endregion

		#region SerializeField

		[SerializeField]
		private TalmeroUnityCameraInitializer _talmeroCamera;

		[SerializeField]
		private CanvasManager _canvasManager;

		/// <summary>
		/// Serves as a template: OnRenderHandlerAdded and CreateMainRenderManager instantiate
		/// clones under its parent, and only the clones are linked to handlers.
		/// </summary>
		[SerializeField]
		private RenderManager _renderManager;

		[SerializeField]
		private MaterialProvider _materialProvider;

		[SerializeField]
		private TalmeroUnityInputSystem _inputSystem;

		[SerializeField]
		private DebugViewer _debugViewer;

		[SerializeField]
		private TalmeroSplash _splashWindow;

		/// <summary>
		/// RunStartupAsync raises this to at least 800 (and the height to at least 600) before
		/// applying it as the window minimum.
		/// </summary>
		[SerializeField]
		private int _minWindowWidth = 1508;

		[SerializeField]
		private int _minWindowHeight = 1030;

		#endregion

		#region Private

		/// <summary>
		/// Lets OnRenderHandlerRemoved find the clone created for a session's handler so it can
		/// unlink and destroy it.
		/// </summary>
		private Dictionary<RenderHandler, RenderManager> _linkedRenderManagers = new();

		/// <summary>
		/// The clone linked to AppData's renderer, kept apart from the per-session clones in the
		/// dictionary.
		/// </summary>
		private RenderManager _mainRenderManager;

		#endregion

		#region Unity lifecycle

		/// <summary>
		/// Unity 載入時呼叫的初始化方法
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
		private static void BeforeSplashScreen()
		{
			// Because SubsystemRegistration runs earlier, useSplash already reflects the app
			// variant here.
			if (TalmeroSplash.useSplash)
			{
				AppWindowManager.Hide();
				AppWindowManager.DisableBorder();
			}
			TalmeroDebug.Log(LazyStringTable.GetLiteral35());
		}

		/// <summary>
		/// Unity 載入時呼叫的初始化方法
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
		private static void AfterAssembliesLoaded()
		{
			// Repeats the BeforeSplashScreen hiding at this earlier load stage, under the same
			// flag.
			if (TalmeroSplash.useSplash)
			{
				AppWindowManager.Hide();
				AppWindowManager.DisableBorder();
			}
			TalmeroDebug.Log(LazyStringTable.GetLiteral34());
		}

		/// <summary>
		/// Unity 載入時呼叫的初始化方法
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
		private static void SubsystemRegistration()
		{
			// Earliest of the three hooks, so the order below matters: configuration must be read
			// before useSplash is set from ApiSettings.AppVariant, and the later hooks depend on
			// that flag.
			if (Application.isEditor == false)
			{
				TalmeroDebug.SetLogger(new TalmeroUnityLogger(true));
			}

			if (Application.isEditor == true)
			{
				// 在 Unity Editor 中，Log 與 Warning 只保留腳本的 Stack Trace 訊息
				Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.ScriptOnly);
				Application.SetStackTraceLogType(LogType.Warning, StackTraceLogType.ScriptOnly);
			}
			else
			{
				// Standalone 執行時，Log 與 Warning 不產生 Stack Trace 訊息，避免 Log 過長
				Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
				Application.SetStackTraceLogType(LogType.Warning, StackTraceLogType.None);
			}

			// 載入設定檔
			InitializeCommandLineArguments();

			// 初始化版號
			InitializeVersioning();

			// 是否啟用開場畫面
			TalmeroSplash.useSplash = ApiSettings.AppVariant() != AppVariant.Sales;

			TalmeroDebug.Log(LazyStringTable.GetLiteral33());
		}

		/// <summary>
		/// Declared async void, so Unity regains control at the first await that does not complete
		/// immediately; Start, and with it the splash, may then run while localization and UI setup
		/// are still pending.
		/// </summary>
		private async void Awake()
		{
			// 輸出專案基本資訊
			TalmeroDebug.Log(LazyStringTable.GetLiteral0());

			// 顯示啟動器版本資訊
			if (_debugViewer != null)
			{
				// The version, variant and build date lines are drawn only when a debug viewer is
				// assigned.
				_debugViewer.SetDrawStringArray(new string[]
				{
					LazyStringTable.GetLiteral1() + TalmeroAppInfo.Version,
					string.Format(LazyStringTable.GetLiteral2(), ApiSettings.AppVariant()),
					string.Format(LazyStringTable.GetLiteral3(), ApiSettings.ApiVariant()),
					LazyStringTable.GetLiteral4() + TalmeroAppInfo.BuildDate
				});
			}

			// 設定 HTTP webrequest 方式為 Unity 使用者端
			// 必須在下載 Logo 前先把 HTTP method 設定好
			TalmeroNetworking.SetNetworking(new TalmeroUnityNetworking());

			TalmeroDebug.Log(LazyStringTable.GetLiteral5());

			// 下載 Logo
			ApiSettings.DownloadLogo(default).Forget();

			// 將相機管理員初始化器指派給本專案使用的自動生成初始化器
			SingletonBase<TalmeroUnityCameraManager>.Instance.SetInitializer(_talmeroCamera);

			// 註冊相機適配距離更新
			CameraFitting.RegisterFitDistanceUpdate();
			TalmeroDebug.Log(LazyStringTable.GetLiteral6());

			// 記錄 Unity 的主執行緒 SynchronizationContext 用於跨緒呼叫
			MeshBootstrap.InitializeMesh(SynchronizationContext.Current);
			TalmeroDebug.Log(LazyStringTable.GetLiteral7());

			// 初始化輸入處理
			InputSystemSetup.InitializeInputHandlers(_inputSystem, SingletonBase<AppData>.Instance.InputSettings);
			TalmeroDebug.Log(LazyStringTable.GetLiteral8());

			// 初始化 MaterialProvider
			_materialProvider.Initialize();

			// The session events are subscribed before the main render manager is created, so
			// sessions opened from here on get their own clone.
			TalmeroDebug.Log(LazyStringTable.GetLiteral9());

			// 註冊渲染處理器的新增與移除事件
			RegisterRenderHandlerEvents();

			TalmeroDebug.Log(LazyStringTable.GetLiteral10());

			// 建立與初始化管理渲染管線的管理者
			CreateMainRenderManager();

			TalmeroDebug.Log(LazyStringTable.GetLiteral11());

			// 初始化 localization 等待初始化完成
			await LocaleHelper.InitializeLocalization();

			// 初始化既有的 Theme 和 Locale
			ThemeHelper.InitThemeLocale();

			// Theme and locale initialization runs only after the awaited localization setup has
			// completed.
			TalmeroDebug.Log(LazyStringTable.GetLiteral12());

			// 註冊 ViewModel
			ViewModelRegistration.RegisterAllViewModelsAgain();

			// 註冊命令處理器
			CommandHandlerRegistry.RegisterDefaultCommandHandlers();

			// 初始化 Canvas 管理員
			await _canvasManager.InitializeUI();

			TalmeroDebug.Log(LazyStringTable.GetLiteral13());

			// 套用 Commandline
			ApplyCommandLineLogin();

			// Command-line credentials are written into AppData's login info before the API
			// managers receive their getters below.
			TalmeroDebug.Log(LazyStringTable.GetLiteral14());

			// 套用 PMS Api 管理員的 Config 和 LoginInfo
			SingletonBase<TalmeroPMSApiManager>.Instance.InjectAPIConfigFunc(SingletonBase<AppData>.Instance.GetPmsApiConfig);
			// Getters rather than values are passed, so each manager reads AppData's config and
			// login info whenever it invokes them.
			SingletonBase<TalmeroPMSApiManager>.Instance.InjectLoginInfoFunc(SingletonBase<AppData>.Instance.GetPmsLoginInfo);

			// 套用 OMS Api 管理員的 Config 和 LoginInfo
			SingletonBase<TalmeroOMSApiManager>.Instance.InjectAPIConfigFunc(SingletonBase<AppData>.Instance.GetOmsApiConfig);
			SingletonBase<TalmeroOMSApiManager>.Instance.InjectLoginInfoFunc(SingletonBase<AppData>.Instance.GetOmsLoginInfo);

			TalmeroPhysicsInjector.Inject();

			// 套用保存設定
			_canvasManager.SetTargetLocale(SingletonBase<AppData>.Instance.Config.locale, true, true);
			// Saved settings are applied to the canvases and the camera, the same pair that
			// ApplyTheme updates later.
			_canvasManager.SetTargetTheme(SingletonBase<AppData>.Instance.Config.theme, true, true);
			_talmeroCamera.SetTheme(SingletonBase<AppData>.Instance.Config.theme);

			// 畫布顯示時套用主題與語系
			TalmeroCanvas<CanvasName>.SetApplyThemeAction(ApplyTheme);
			// Canvases invoke these callbacks when they are shown, so later theme or locale
			// changes go through ApplyTheme and ApplyLocale.
			TalmeroCanvas<CanvasName>.SetApplyLocaleAction(ApplyLocale);

			// 設定應用程式的結束保護、生命週期與外部連結處理
			TalmeroApplication.SetGuard(new ApplicationQuitGuard());
			// Unity cancels exitCancellationToken when the application quits, which gives other
			// code a shutdown signal.
			TalmeroApplication.SetLifetimeToken(Application.exitCancellationToken);
			TalmeroApplication.SetOpenURLHandler(Application.OpenURL);

			// 管理附加檔案
			SingletonBase<AttachManager>.Instance.SetAttachDirectory(Path.Combine(SingletonBase<AppData>.Instance.AppPaths.RootPath, LazyStringTable.GetLiteral15()));

			// 管理橋體件檔案
			SingletonBase<PonticManager>.Instance.SetPonticDirectory(Path.Combine(SingletonBase<AppData>.Instance.AppPaths.RootPath, LazyStringTable.GetLiteral16()));

			// 程式完成啟動流程
			await RunStartupAsync();
		}

		/// <summary>
		/// Shows the splash window; Awake may still be awaiting at this point, and RunStartupAsync
		/// hides the window later.
		/// </summary>
		private void Start()
		{
			_splashWindow.Show();
		}

		/// <summary>
		/// Releases resources in a fixed order: view models and caches, then sessions, then file
		/// locks, and only after that the attachment and pontic managers that own directories.
		/// </summary>
		private void OnApplicationQuit()
		{
			// 釋放系統資源

			// 清空 ViewModel 實體
			SingletonBase<ViewModelManager>.Instance.DisposeAllViewModels();

			// 清空快取資料
			SingletonBase<CacheManager>.Instance.Clear();

			// 關閉渲染處理器
			SingletonBase<OrthoSessionManager>.Instance.DisposeAll();

			// 釋放所有檔案的鎖定
			IOUtils.UnlockAll(true);

			SingletonBase<AttachManager>.Instance.Dispose();

			SingletonBase<PonticManager>.Instance.Dispose();
			if (TalmeroSplash.useSplash)
			{
				// The window state is pinned only when the splash was in use, matching the hide
				// and border changes made by the load hooks.
				TalmeroSplash.PinStartupWindowState();
			}
		}

		#endregion

		#region Private methods

		private void RegisterRenderHandlerEvents()
		{
			// SessionOpened and SessionClosed drive the creation and destruction of per-session
			// render managers.
			SingletonBase<OrthoSessionManager>.Instance.SessionOpened += OnRenderHandlerAdded;
			SingletonBase<OrthoSessionManager>.Instance.SessionClosed += OnRenderHandlerRemoved;
		}

		/// <summary>
		/// A session without a renderer gets no manager. Otherwise the template is cloned,
		/// activated, placed under the template's parent with identity local position, rotation and
		/// unit scale, linked to the renderer, and recorded by handler.
		/// </summary>
		private void OnRenderHandlerAdded(OrthoSession args)
		{
			if (args.Renderer is null)
			{
				return;
			}
			var renderManager = UnityEngine.Object.Instantiate(_renderManager);
			renderManager.gameObject.SetActive(true);
			renderManager.transform.SetParent(_renderManager.transform.parent);
			renderManager.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
			renderManager.transform.localScale = Vector3.one;
			renderManager.LinkRenderHandler(args.Renderer);
			_linkedRenderManagers[args.Renderer] = renderManager;
		}

		/// <summary>
		/// The zoom is reset for every closed session, including one without a renderer; a handler
		/// with no recorded clone is logged as an error.
		/// </summary>
		private void OnRenderHandlerRemoved(OrthoSession args)
		{
			SingletonBase<CameraZoomController>.Instance.ResetZoom();
			if (args.Renderer is null)
			{
				return;
			}
			// The manager's gameObject is destroyed and the dictionary entry for the handler
			// is removed.
			if (_linkedRenderManagers.TryGetValue(args.Renderer, out var renderManager) == true)
			{
				// Unity defers Destroy to the end of the frame, so the manager is unlinked from
				// its handler first.
				renderManager.UnlinkHandler();
				UnityEngine.Object.Destroy(renderManager.gameObject);
				_linkedRenderManagers.Remove(args.Renderer);
			}
			else
			{
				TalmeroDebug.LogError(LazyStringTable.GetLiteral37());
			}
		}

		/// <summary>
		/// 使用者選擇語系後的套用回呼
		/// </summary>
		private void ApplyLocale(string locale)
		{
			// Both flags are set the same way as during the startup application of saved settings.
			_canvasManager.SetTargetLocale(locale, true, true);
		}

		/// <summary>
		/// Keeps the canvas theme and the camera theme in step.
		/// </summary>
		private void ApplyTheme(TalmeroTheme theme)
		{
			_canvasManager.SetTargetTheme(theme, true, true);
			_talmeroCamera.SetTheme(theme);
		}

		/// <summary>
		/// Uses the same clone setup as OnRenderHandlerAdded, but links the clone to AppData's
		/// renderer and keeps it in _mainRenderManager instead of the dictionary.
		/// </summary>
		private void CreateMainRenderManager()
		{
			// 建立實體與關聯設備渲染管線
			var renderManager = UnityEngine.Object.Instantiate(_renderManager);
			renderManager.gameObject.SetActive(true);
			renderManager.transform.SetParent(_renderManager.transform.parent);
			renderManager.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
			renderManager.transform.localScale = Vector3.one;
			renderManager.LinkRenderHandler(SingletonBase<AppData>.Instance.Renderer);
			_mainRenderManager = renderManager;
		}

		/// <summary>
		/// Only non-empty values overwrite stored login fields. PMS takes mock email, password and
		/// refresh token; OMS takes only the embedded exchange code; other variants change nothing.
		/// </summary>
		private void ApplyCommandLineLogin()
		{
			// Mock 分支
			if (ApiSettings.ApiVariant() == ApiVariant.PMS)
			{
				if (string.IsNullOrEmpty(ApiSettings.GetMockEmail()) == false)
				{
					SingletonBase<AppData>.Instance.GetPmsLoginInfo().email = ApiSettings.GetMockEmail();
				}
				if (string.IsNullOrEmpty(ApiSettings.GetMockPassword()) == false)
				{
					SingletonBase<AppData>.Instance.GetPmsLoginInfo().password = ApiSettings.GetMockPassword();
				}
				if (string.IsNullOrEmpty(ApiSettings.GetMockRefreshToken()) == false)
				{
					SingletonBase<AppData>.Instance.GetPmsLoginInfo().refreshToken = ApiSettings.GetMockRefreshToken();
				}
			}

			// Embedded 分支
			if (ApiSettings.ApiVariant() == ApiVariant.OMS)
			{
				if (string.IsNullOrEmpty(ApiSettings.GetEmbeddedExchangeCode()) == false)
				{
					SingletonBase<AppData>.Instance.GetOmsLoginInfo().exchangeCode = ApiSettings.GetEmbeddedExchangeCode();
				}
			}
		}

		/// <summary>
		/// The splash text lives in the MessageDialogVM instance; if none is registered, the method
		/// returns without setting anything.
		/// </summary>
		private void InitializeSplashInfo()
		{
			// 嘗試取得這個 ViewModel 實體
			var splashViewModel = SingletonBase<ViewModelManager>.Instance.GetViewModel<MessageDialogVM>();
			if (splashViewModel is null)
			{
				return;
			}

			// 設定專案顯示名
			splashViewModel.TitleVM.Text = TalmeroAppInfo.ProgramName;

			if (ApiSettings.IsExperimental())
			{
				// Experimental builds show the full Version; other builds show VersionXXX.
				splashViewModel.MessageVM.Text = LazyStringTable.GetLiteral25() + TalmeroAppInfo.Version;
			}
			else
			{
				splashViewModel.MessageVM.Text = LazyStringTable.GetLiteral25() + TalmeroAppInfo.VersionXXX;
			}

			splashViewModel.FooterVM.Text = TalmeroAppInfo.BuildDate;
		}

		/// <summary>
		/// Opens the base canvases, enforces the minimum splash time, hides the splash, sets the
		/// window minimum and checks for updates. It then either quits when session data is missing
		/// or sets up the treatment view and fits the zoom.
		/// </summary>
		private async UniTask RunStartupAsync()
		{
			// 顯示開場畫面 ViewModel
			InitializeSplashInfo();

			// 記錄開場畫面開始時間
			float splashStartTime = Time.unscaledTime;

			// 顯示各主要畫布
			await CommandInvoker.InvokeCommand(new ChangeCanvasCommand(CanvasName.Progress, true));
			// The remaining canvases open one after another; each ChangeCanvasCommand is awaited so
			// the next sees the state the previous one left.
			await CommandInvoker.InvokeCommand(new ChangeCanvasCommand(CanvasName.MainFrame, true));
			await CommandInvoker.InvokeCommand(new ChangeCanvasCommand(CanvasName.MessageBox, true));
			await CommandInvoker.InvokeCommand(new ChangeCanvasCommand(CanvasName.Tooltip, true));
			await CommandInvoker.InvokeCommand(new FlagCommand(true));

			// The view models and session data are fetched here but checked only after the splash
			// is hidden and the update check has finished.
			var chartViewModel = SingletonBase<ViewModelManager>.Instance.GetViewModel<TreatmentPlanListViewModel>();

			var cameraViewModel = SingletonBase<ViewModelManager>.Instance.GetViewModel<TreatmentViewModel>();

			var orthoData = SingletonBase<OrthoSessionManager>.Instance.GetFirst()?.Data;

			// Unscaled time is used, so a changed timeScale cannot stretch or shorten the splash.
			float elapsed = Time.unscaledTime - splashStartTime;

			// 若是不足 3 秒，等待至 3 秒
			if (elapsed < MinSplashSeconds)
			{
				await UniTask.Delay(TimeSpan.FromSeconds(MinSplashSeconds - elapsed));
			}

			// 輸出開場畫面經過時間
			TalmeroDebug.Log(string.Format(LazyStringTable.GetLiteral19(), Time.unscaledTime - splashStartTime));

			// 隱藏 Splash 畫布
			await _splashWindow.HideSmooth();

			// 設定程式視窗最小值限制
			AppWindowManager.SetMinimumSize(Math.Max(800, _minWindowWidth), Math.Max(600, _minWindowHeight));

			// Runs before the data check, so the update check also happens on a start that ends in
			// a forced quit.
			await CommandInvoker.InvokeCommand(UpdateCommand.CheckUpdateCommand());

			// 資料無法取得時，提示後強制退出
			if (orthoData is null || chartViewModel is null || cameraViewModel is null)
			{
				// Missing session data or a missing view model ends the run: the user acknowledges
				// the alert, then the application force-quits.
				var messageBox = MessageBoxFactory.CreateAlertMessageBox();
				messageBox.SetInformation(LazyStringTable.GetLiteral20());
				messageBox.SetButtonTheme(1, MessageBoxButtonType.Type1);
				messageBox.SetButtonText(1, LazyStringTable.GetLiteral21(), LazyStringTable.GetLiteral22());
				await messageBox.Wait();
				TalmeroDebug.LogError(LazyStringTable.GetLiteral23());
				TalmeroApplication.ForceQuit();
				return;
			}
			else
			{
				// 無 CBCT 骨骼資料時停用控制
				if (orthoData.cbctData is null)
				{
					// Without CBCT data, or when either bone is missing, the model view dropdown
					// is disabled; otherwise its state is left unchanged.
					cameraViewModel.ModelViewDropdown.Interactable = false;
				}
				else
				{
					if (orthoData.cbctData.lowerBone is null || orthoData.cbctData.upperBone is null)
					{
						cameraViewModel.ModelViewDropdown.Interactable = false;
					}
				}
			}

			// With the data confirmed, the IPR canvas opens, both jaws are displayed, attachment,
			// pontic and IPR functions are toggled on, and the last plan in the list is selected.
			await CommandInvoker.InvokeCommand(new ChangeCanvasCommand(CanvasName.IPR, true));
			await CommandInvoker.InvokeCommand(new DisplayStateCommand(ModelType.Both));
			await CommandInvoker.InvokeCommand(new ModelViewCommand(cameraViewModel));
			await CommandInvoker.InvokeCommand(new ToggleFunctionCommand(cameraViewModel, FunctionType.Attachment, true));
			await CommandInvoker.InvokeCommand(new ToggleFunctionCommand(cameraViewModel, FunctionType.Pontic, true));
			await CommandInvoker.InvokeCommand(new ToggleFunctionCommand(cameraViewModel, FunctionType.IPR, true));
			await CommandInvoker.InvokeCommand(PlanCommand.CreateItemSelect(chartViewModel.Plans.Last()));

			// 調整相機縮放
			await FitCameraZoomAsync();
		}

		/// <summary>
		/// Returns once the same positive aspect has been read on four consecutive frames. For
		/// aspects 0, 1.6, 1.6, 1.6, 1.6, frame one resets, frame two records 1.6, and frames three
		/// to five count 1, 2 and 3, so it returns. A non-positive aspect restarts the count; after
		/// 120 frames it warns and continues anyway.
		/// </summary>
		private static async UniTask WaitForStableCameraAsync()
		{
			// 等待相機畫面比例連續數個畫面保持不變
			int stableCount = 0;
			float lastAspect = -1f;
			for (int frame = 0; frame < MaxStableWaitFrames; frame++)
			{
				await UniTask.NextFrame();
				float aspect = CameraFitting.GetCameraAspectOrZero();
				if (aspect <= 0f)
				{
					stableCount = 0;
					lastAspect = -1f;
				}
				else if (Mathf.Approximately(aspect, lastAspect))
				{
					stableCount++;
					if (stableCount >= 3)
					{
						return;
					}
				}
				else
				{
					stableCount = 0;
					lastAspect = aspect;
				}
			}
			TalmeroDebug.LogWarning(LazyStringTable.GetLiteral24());
		}

		/// <summary>
		/// Fit bounds come from slot 0 of the first session's context, read once with false and
		/// once with true. If there is no session or the controller is invalid, the camera is left
		/// as is; otherwise camera 0 gets the Single view zoom as its orthographic size.
		/// </summary>
		private async UniTask FitCameraZoomAsync()
		{
			await WaitForStableCameraAsync();

			var content = SingletonBase<OrthoSessionManager>.Instance.GetFirst()?.Context;
			if (content is null)
			{
				return;
			}

			var zoomController = SingletonBase<CameraZoomController>.Instance;
			zoomController.SetFitBounds(content.GetSlotBounds(0, false), content.GetSlotBounds(0, true));
			if (zoomController.IsValid() == false)
			{
				TalmeroDebug.LogWarning(LazyStringTable.GetLiteral17());
				return;
			}

			TalmeroDebug.Log(string.Format(LazyStringTable.GetLiteral18(), zoomController.GetMinZoom(), zoomController.GetMaxZoom(), zoomController.GetDefaultZoom()), Colorf.orangeRed);

			var camera = SingletonBase<TalmeroCameraManager>.Instance.GetCamera(0);
			if (camera is not null)
			{
				camera.OrthographicSize = zoomController.ResolveZoomForView(CameraZoomView.Single);
			}
		}

		/// <summary>
		/// 初始化版號
		/// </summary>
		private static void InitializeVersioning()
		{
			// Debug mode is on in the Editor, in debug builds, or when the secure key entry is
			// empty.
			var productName = Application.productName;
			var companyName = Application.companyName;
			var version = Application.version;
			var distributionPath = LazyStringTable.GetLiteral27();
			var secureKey = LazyStringTable.GetLiteral28();

			var debug = Application.isEditor || Debug.isDebugBuild || String.IsNullOrEmpty(secureKey);

			TalmeroAppInfo.InitializeVersioning(version, distributionPath, secureKey, productName, companyName, debug);

			// 設定檔案管理模組的根目錄
			SingletonBase<AppData>.Instance.Configure(Application.persistentDataPath, Application.streamingAssetsPath, Application.dataPath.Substring(0, Application.dataPath.LastIndexOf('/')), GetLanguageString());

			// Update frame rate
			Application.targetFrameRate = 60;
			// Keeps updating when the window loses focus; with vSyncCount set to 0 below, Unity
			// follows targetFrameRate instead of the display refresh.
			Application.runInBackground = true;

			// 設定關閉 Vsync 機制
			QualitySettings.vSyncCount = 0;
		}

		/// <summary>
		/// All three Chinese system languages map to one table entry; any language not listed falls
		/// back to the default entry.
		/// </summary>
		private static string GetLanguageString()
		{
			return Application.systemLanguage switch
			{
				SystemLanguage.Korean => LazyStringTable.GetLiteral29(),
				SystemLanguage.Japanese => LazyStringTable.GetLiteral30(),
				SystemLanguage.Chinese or SystemLanguage.ChineseSimplified or SystemLanguage.ChineseTraditional => LazyStringTable.GetLiteral31(),
				_ => LazyStringTable.GetLiteral32()
			};
		}

		/// <summary>
		/// 初始化命令列設定
		/// </summary>
		private static void InitializeCommandLineArguments()
		{
			// 在 Editor 中讀取測試環境設定
			if (Application.isEditor == true)
			{
				// In the Editor, an empty test environment value leaves the config uninitialized
				// by this branch, and only the command-line step below applies. In either case the
				// arguments are applied after the base config.
				var value = TestEnvironment.Read(ConfigKey, LazyStringTable.GetLiteral26());
				if (String.IsNullOrEmpty(value) == false)
				{
					ApiSettings.InitializeConfig(value);
				}
			}
			else
			{
				ApiSettings.InitializeConfig();
			}

			// 套用命令列參數
			ApiSettings.InitializeConfigFromArguments();
		}

		#endregion

		#endregion
	}
}
