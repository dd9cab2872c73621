using UnityEngine;
using Talmero.Core;
using Talmero.IData;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.IO;

namespace Talmero.App
{
    public class DebugViewer : MonoBehaviour
    {
        [SerializeField, Range(30, 300)]
        private int _editorTargetFrameRate = 60;
        [SerializeField]
        private TalmeroUnityInputSystem _input;
        [SerializeField, ReadOnlyAttribute]
        private float deltaTime;
        private string[] addDrawString;
        private string dirPath;
        private string version;

        private void OnValidate()
        {
            ApplyFrameRate();
        }

        private void ApplyFrameRate()
        {
#if UNITY_EDITOR
            Application.targetFrameRate = _editorTargetFrameRate;
#endif
        }
        
        public void SetDrawStringArray(string[] str)
        {
            this.addDrawString = str;
        }
        public void SetDirectoryPath(string path)
        {
            this.dirPath = path;
        }
        public void SetVersion(string version)
        {
            this.version = version;
        }

        void KeyEvent(TalmeroKeyCode key, TalmeroInputStatus stat)
        {
            if (stat == TalmeroInputStatus.Down)
            {
                if (key == TalmeroKeyCode.F12)
                {
                    this.gameObject.SetActive(!this.gameObject.activeSelf);
                }
            }
        }
        private void Awake()
        {
            ApplyFrameRate();
        }

        private void Start()
        {
            _input.keyEvents -= this.KeyEvent;
            _input.keyEvents += this.KeyEvent;

            this.gameObject.SetActive(false);
        }


        private void Update()
        {
            this.deltaTime = this.deltaTime * 0.9f + 0.1f * Time.unscaledDeltaTime;
        }

        void OnGUI()
        {
            this.DrawDebugger();
        }

        private void DrawDebugger()
        {
            float msec = this.deltaTime * 1000.0f;
            float fps = 1.0f / this.deltaTime;
            string text = string.Format("{0:0.0}\u00A0ms\u00A0({1:0.}\u00A0fps)", msec, fps);

            
            this.DrawString(text, Color.red, 0);
            this.DrawString(version ?? "", Color.green, 1);
            if (addDrawString == null)
            {
                return;
            }

            int cnt = 2;
            for (int i = 0; i < addDrawString.Length; i++)
            {
                this.DrawString(addDrawString[i], Color.cyan, i + cnt);
            }

            DrawOpenFolderButton(cnt + addDrawString.Length);
            
        }

        private void DrawString(string str, Color textColor, int idx)
        {
            int width = Screen.width, height = Screen.height;
            GUIStyle style = new GUIStyle();

            int devSize = height * 2 / 100;
            style.alignment = TextAnchor.UpperLeft;
            style.fontSize = devSize;
            style.normal.textColor = textColor;

            Rect rect = new Rect(0, idx * devSize, width, devSize);
            GUI.Label(rect, str, style);
        }

        private void DrawOpenFolderButton(int index)
        {
            int width = Screen.width, height = Screen.height;
            GUIStyle style = new GUIStyle();

            int devSize = height * 2 / 100;
            style.alignment = TextAnchor.UpperLeft;
            style.fontSize = devSize;

            Rect rect = new Rect(0, index * devSize, 200, devSize * 2);

            if (!string.IsNullOrEmpty(dirPath) && GUI.Button(rect, "Folder"))
            {
                OpenFolder(dirPath); // 폴더 열기 호출
            }
        }

        private void OpenFolder(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return;
            try
            {
                if (!Directory.Exists(path)) return;
                path = path.Replace('/', '\\');

                System.Diagnostics.Process.Start("explorer.exe", "\"" + path + "\"");
            }
            catch (System.Exception e)
            {
                Debug.LogError($"OpenFolder failed: {path}\n{e}");
            }
        }
    }
}
