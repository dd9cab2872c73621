using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Talmero.Core
{
    /// <summary>
    /// Result returned by the handler; which of Body, Data and RawText are filled depends on the
    /// handler.
    /// </summary>
    public sealed class TalmeroResponse
    {
        public TalmeroRequestStatus Status { get; set; }    // 요청 상태
        /// <summary>
        /// Typed as long rather than int.
        /// </summary>
        public long StatusCode { get; set; }                 // HTTP 상태 코드
        public string ErrorMessage { get; set; }             // 상세 에러 메시지

        public JObject Body { get; set; }                    // JSON 응답
        public byte[] Data { get; set; }                     // 다운로드 데이터
        public string RawText { get; set; }                  // 일반 텍스트 응답

        public Dictionary<string, string> ResponseHeaders { get; set; } // 응답 헤더
    }   
}
