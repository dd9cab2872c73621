using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Talmero.Core
{
    /// <summary>
    /// Settings for one call passed unchanged to the handler; which body fields it uses is decided
    /// there.
    /// </summary>
    public sealed class TalmeroRequest
    {
        public string Url { get; set; }                     // 요청 URL
        public string Method { get; set; }                   // HTTP 메서드
        public string LogPrefix { get; set; }                // 로그 메시지 앞에 붙는 prefix (예: 클래스명)

        public JObject JsonBody { get; set; }               // JSON body (GET/POST)
        public string TextBody { get; set; }                // 일반 문자열 body
        public byte[] UploadBytes { get; set; }             // Upload용 바이너리 데이터 (파일, 이미지 등)
        /// <summary>
        /// Defaults to empty rather than null.
        /// </summary>
        public string UploadFileName { get; set; } = "";    // Upload 파일 이름 (서버에 HttpPost로 업로드할 때)
        /// <summary>
        /// Starts as an empty dictionary so callers can add headers without creating one.
        /// </summary>
        public Dictionary<string, string> Headers { get; set; } = new Dictionary<string, string>();  // 추가 헤더
        
        public IProgress<float> Progress { get; set; }      // 업로드/다운로드 진행률
        /// <summary>
        /// Default token is never cancelled.
        /// </summary>
        public CancellationToken Cancellation { get; set; } // 요청 취소 토큰

        public bool DownloadFile { get; set; } = false;     // 다운로드할 파일 여부
        /// <summary>
        /// Null unless the caller supplies a stream for downloaded data.
        /// </summary>
        public Stream DownloadStream { get; set; } = null; // 파일 다운로드할 스트림

        public int Tiemout { get; set; }
    }
}
