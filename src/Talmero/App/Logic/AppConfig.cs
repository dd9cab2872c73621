using Talmero.Core;

using System;
using System.IO;


namespace Talmero.App.Logic
{
    [Serializable]
    public class AppConfig : TalmeroSerializer
    {
        /// <summary>
        /// Not serialized; Configure sets it before every Read and Write so the file lives under
        /// the brand config folder.
        /// </summary>
        [TalmeroIgnore]
        public string directoryPath = AppData.DEFAULT_PATH;
        /// <summary>
        /// 프로그램의 기준 폴더
        /// </summary>
        public string appBasePath = AppData.DEFAULT_PATH;
        /// <summary>
        /// 프레임워크에서 정한 규칙대로, 실제로 사용할 경로입니다.
        /// ReadAfter에서 appBasePath 값을 참조해, 값을 잡습니다.
        /// </summary>

        [TalmeroIgnore]
        public AppPaths appPath = new AppPaths();

        /// <summary>
        /// Defaults below apply whenever no saved file is found or a field is absent from it.
        /// </summary>
        public TalmeroTheme theme = TalmeroTheme.Dark;


        public string locale = TalmeroLocale.KR;

        public bool autoUpdate = false;

        /// <summary>
        /// The plan list's feature switches (FeatureSettings): the lab edit button and the confirm
        /// end button before the plan is confirmed. Off unless the saved file turns them on.
        /// </summary>
        public bool labAppeared = false;
        public bool confirmComplete = false;

        /// <summary>
        /// Not serialized: null until the logo download ends, then the logo file, or empty for the
        /// built-in logo.
        /// </summary>
        [TalmeroIgnore]
        public string AppLogoFilePath;


        public override string FileName => Constant.APP_CONFIG_NAME;
        public override string FileExtension => Constant.JSON_EXTENSION;
        /// <summary>
        /// Raising this makes older saved files pass through Migration, which currently does
        /// nothing.
        /// </summary>
        public override int Version => 0;
        protected override string GetDirectoryPath()
        {
            return directoryPath;
        }

        /// <summary>
        /// Runs after loading; appPath is ignored by the serializer, so it may come back null and
        /// is recreated here.
        /// </summary>
        protected override void ReadAfter(string readDir)
        {
            if (appPath == null)
            {
                appPath = new AppPaths();
            }

            // A blank or non-existent saved base folder leaves the brand paths as Configure set
            // them instead of pointing them at a missing folder.
            if (string.IsNullOrWhiteSpace(appBasePath)) return;
            if (!Directory.Exists(appBasePath)) return;

            appPath.SetDefaultDirectory(appBasePath);
        }

        /// <summary>
        /// Empty on purpose at version 0; fill in when Version is raised.
        /// </summary>
        protected override void Migration(int prevVersion, string json)
        {

        }
    }
}
