/*
 * Streams an HTTP download from UnityWebRequest into a caller-supplied Stream chunk by chunk,
 * optionally reporting progress as a fraction from 0 to 1. Unity calls ReceiveContentLengthHeader,
 * then ReceiveData for each chunk, then CompleteContent; progress is reported per chunk only when
 * a positive Content-Length arrived.
 */
using System;
using System.IO;
using UnityEngine.Networking;

using Talmero.Core;
namespace Talmero.App
{
    public sealed class DownloadHandlerStream : DownloadHandlerScript
    {
        readonly Stream _stream;
        long _received;
        IProgress<float> _progress;
        long _total = -1; // Content-Length

        /// <summary>
        /// The byte array given to the base is the reusable chunk buffer, 64 KiB by default; the
        /// stream is never closed or disposed here.
        /// </summary>
        public DownloadHandlerStream(Stream stream, int bufferSize = 64 * 1024)
            : base(new byte[bufferSize])
        {
            _stream = stream ?? throw new ArgumentNullException(nameof(stream));
        }

        /// <summary>省略可能：外から進捗を差し込む</summary>
        public void SetProgressReporter(IProgress<float> progress) => _progress = progress;

        // サーバが Content-Length を投げてくれたらここで受け取れる
        protected override void ReceiveContentLengthHeader(ulong contentLength)
        {
            _total = (long)contentLength;
            // -1 marks an unknown length and turns off per-chunk progress.
            if (_total <= 0) _total = -1; // 0 や負数なら未知扱い
        }

        // バッファが渡ってくるので自前ストリームへ書くだけ
        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            if (data == null || dataLength <= 0) return true;

            try
            {
                _stream.Write(data, 0, dataLength);
                _received += dataLength;

                // e.g. 500 of 2000 bytes received reports 0.25.
                if (_progress != null && _total > 0)
                    _progress.Report((float)_received / _total);

                return true; // 継続
            }
            catch (Exception ex)
            {
                TalmeroDebug.LogError("[StreamDownloadHandler::ReceiveData] Error writing to stream: " + ex.Message);
                // Returning false tells Unity to abort the request.
                return false; // ← 中断
            }
        }

        /// <summary>
        /// Reports 1 even when the length was unknown, so a listener still sees completion.
        /// </summary>
        protected override void CompleteContent()
        {
            // 念押しで最終 100% を報告
            if (_progress != null) _progress.Report(1f);
        }
    }
}
