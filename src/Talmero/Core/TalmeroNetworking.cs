/*
 * Holds one process-wide INetworking handler and forwards each request to it after checking that a
 * handler is set and the request is not null. SetNetworking must run before any request, and a
 * later call replaces the handler for every caller.
 */
using System;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Talmero.Core
{
    public static class TalmeroNetworking
    {
        private static INetworking _networking;

        /// <summary>
        /// 외부에서 네트워크 핸들러를 설정합니다.
        /// </summary>
        public static void SetNetworking(INetworking networking)
        {
            if (networking == null)
                throw new ArgumentNullException(nameof(networking), "Networking handler cannot be null.");

            _networking = networking;
        }

        private static void EnsureHandler()
        {
            if (_networking == null)
                throw new InvalidOperationException("Networking handler not set.");
        }

        private static void ValidateRequest(TalmeroRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request), "Request cannot be null.");
        }

        /// <summary>
        /// 비동기 요청
        /// </summary>
        public static async Task<TalmeroResponse> RequestAsync(TalmeroRequest request)
        {
            // The handler is checked first, so a missing handler raises InvalidOperationException
            // even when the request is also null.
            EnsureHandler();
            ValidateRequest(request);
            // The handler's task is awaited and its response returned unchanged; any exception it
            // throws reaches the caller.
            return await _networking.RequestAsync(request);
        }

        /// <summary>
        /// 동기 요청
        /// </summary>
        public static TalmeroResponse Request(TalmeroRequest request)
        {
            EnsureHandler();
            ValidateRequest(request);
            return _networking.Request(request); // 실패 포함 항상 결과 반환
        }
    }
}
