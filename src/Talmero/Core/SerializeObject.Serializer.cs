/*
 * Base class for objects that save themselves as one JSON file and load back into the same
 * instance. Write stamps savedVersion with the current Version, serializes this through
 * SerializeObject and writes UTF-8 text to GetFilePath(baseDir). Read populates this from that
 * file, compares the stored version with Version, and calls Migration when the file is older.
 * Subclasses supply FileName, Version, the directory and the migration, and may hook WriteAfter
 * and ReadAfter, whose exceptions are logged without changing the result.
 */
using System;
using System.IO;
using System.Text;

namespace Talmero.Core
{
    /// <summary>
    /// 모든 데이터 구조 클래스는 이를 상속받아 정의됩니다.
    /// </summary>
    [Serializable]
    public abstract class TalmeroSerializer
    {// 끝에 파일 형식 꼭 적을 것
        public abstract string FileName { get; }
        public virtual string FileExtension { get; } = "json";
        public abstract int Version { get; }
        /// <summary>
        /// Tagged so the contract resolver includes this protected field in the JSON. A value of -1
        /// means no version has been read or written yet.
        /// </summary>
        [TalmeroSerializable]
        protected int savedVersion = -1;

        protected abstract void Migration(int prevVersion, string json);

        protected abstract string GetDirectoryPath();

        public virtual bool Write() => Write(GetDirectoryPath());

        /// <summary>
        /// writing data..  
        /// </summary>
        /// <param name="baseDir">without file name.</param>
        public virtual bool Write(string baseDir)
        {
            if (string.IsNullOrWhiteSpace(baseDir))
            {
                TalmeroDebug.LogError($"Base directory is null or empty");
                return false;
            }

            try
            {
                // Set before serializing so that the file records the version the data was written
                // under, which Read later compares against.
                savedVersion = Version;


                string data = SerializeObject.Serialize(this, indented: true);


                string path = GetFilePath(baseDir);
                if (string.IsNullOrEmpty(path))
                {
                    TalmeroDebug.LogError($"Generate file path failed: dir-[{baseDir}]");
                    return false;
                }
                var dir = (baseDir);
                // A failed directory creation is only logged and the write is still attempted. If
                // the write then throws, the outer catch logs it and returns false.
                if (!CreateDirectory(dir))
                {
                    TalmeroDebug.LogError($"Generate directory failed: [{dir}]");
                }

                File.WriteAllText(path, data, System.Text.Encoding.UTF8);

                try
                {
                    // 후속 작업
                    WriteAfter(baseDir);
                }
                catch (Exception e)
                {
                    TalmeroDebug.LogError($"writting {FileName} after work failed, ex: {e}");
                }
                return true;
            }
            catch (Exception e)
            {
                TalmeroDebug.LogError($"write {FileName} config failed: {e}");
                return false;
            }
        }

        public virtual bool Read() => Read(GetDirectoryPath());
          

        /// <summary>
        /// reading data..
        /// </summary>
        /// <param name="baseDir">without file name.</param>
        /// <returns></returns>
        public virtual bool Read(string baseDir)
        {
            if (string.IsNullOrWhiteSpace(baseDir))
            {
                TalmeroDebug.LogError($"Base directory is null or empty");
                return false;
            }
            try
            {
                string path = GetFilePath(baseDir);
                // A missing file returns false without logging and leaves this instance untouched.
                if (File.Exists(path))
                {
                    string data = File.ReadAllText(path, System.Text.Encoding.UTF8);

                    SerializeObject.Populate(data, this);

                    // Populate only overwrites members present in the file, so a file without
                    // savedVersion keeps the earlier value. On a fresh instance that value is -1,
                    // which is treated as version 0. For example, such a file read with Version 2
                    // leads to Migration(0, data).
                    if (savedVersion < 0)
                    {
                        savedVersion = 0;
                    }
                    
                    if (Version != savedVersion)
                    {// 버전이 업데이트 되었다면(Version이 최신), 마이그레이션 시도.
                        if (Version < savedVersion)
                        {//불가능한 상황, 최신 버전과 대조 실패. 버전 세팅하는 과정에서 문제가 있는듯.
                            TalmeroDebug.LogError($"saved version is newer than current version. saved:{savedVersion}, current:{Version}");
                            return false;
                        }
                        else if (Version > savedVersion)
                        {
                            TalmeroDebug.Log($"saved version is older than current version. saved:{savedVersion}, current:{Version}");
                            // Migration gets the raw JSON together with the old version number,
                            // after Populate has already filled every member that matches.
                            // savedVersion itself is left at the old value here.
                            Migration(savedVersion, data);
                        }
                    }
                    try
                    {
                        // 후속 작업
                        ReadAfter(baseDir);
                    }
                    catch (Exception e)
                    {
                        TalmeroDebug.LogError($"readding {FileName} after work failed: {e}");
                    }
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                TalmeroDebug.LogError($"read {FileName} config failed: {e}");
                return false;
            }
        }

        public string GetFilePath() => GetFilePath(GetDirectoryPath());

        public string GetFilePath(string directory)
        {
            if (string.IsNullOrEmpty(directory)) return "";
            if (string.IsNullOrEmpty(FileName)) return "";
            
            // A leading dot in FileExtension is kept as given; otherwise one is inserted. FileName
            // "layout" with "json" or ".json" both give directory/layout.json. An empty directory
            // or FileName yields an empty string, which Write treats as a failure.
            if (FileExtension.StartsWith(".")) return Path.Combine(directory, FileName + FileExtension);
            else return Path.Combine(directory, FileName + "." + FileExtension);
        }

        protected bool CreateDirectory(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    if (!Directory.CreateDirectory(path).Exists)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                TalmeroDebug.LogError($"Create directory failed: {e}");
                return false;
            }

        }
        protected virtual void ReadAfter(string readDir) { }
        protected virtual void WriteAfter(string writeDir) { }
    }
}
