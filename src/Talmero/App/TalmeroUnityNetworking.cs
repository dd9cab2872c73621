/*
 * Turns TalmeroRequest objects into UnityWebRequest calls and their results into TalmeroResponse
 * objects. RequestAsync and Request pick one of three paths in the same order: a file download
 * when DownloadFile is set, a multipart POST when both upload bytes and a non-empty JSON body are
 * given, otherwise a plain request. Each path has a builder, an async and a blocking sender, and a
 * response builder, and exceptions raised while sending are converted into a response. Validation
 * ArgumentExceptions come from the builders and ChangeMultipart, outside the try blocks, so they
 * reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Talmero.Core;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;

namespace Talmero.App
{
    /// <summary>
    /// Adapts UnityWebRequest to INetworking; routes each request to a download, multipart or plain
    /// path and always returns a TalmeroResponse instead of throwing for transport failures.
    /// </summary>
    public class TalmeroUnityNetworking : INetworking
    {
        /// <summary>
        /// Any result not listed, for example a value added in a later engine, falls back to
        /// NetworkError.
        /// </summary>
        private Talmero.Core.TalmeroRequestStatus ToTalmeroStatus(UnityWebRequest.Result result)
        {
            switch (result)
            {
                case UnityWebRequest.Result.InProgress:
                    return TalmeroRequestStatus.InProgress;
                case UnityWebRequest.Result.Success:
                    return TalmeroRequestStatus.Success;
                case UnityWebRequest.Result.ConnectionError:
                    return TalmeroRequestStatus.NetworkError;
                case UnityWebRequest.Result.ProtocolError:
                    return TalmeroRequestStatus.HttpError;
                case UnityWebRequest.Result.DataProcessingError:
                    return TalmeroRequestStatus.DecodeError;
                default:
                    return TalmeroRequestStatus.NetworkError;
            }
        }

        /// <summary>
        /// An empty or null prefix falls back to the fixed TalmeroNetworkHandler tag.
        /// </summary>
        private void APILogging(string url, string method, string prefix)
        {
            if (string.IsNullOrEmpty(prefix))
            {
                TalmeroDebug.Log($"[TalmeroNetworkHandler]{method} request start, url: {url}");
            }
            else
            {
                TalmeroDebug.Log($"[{prefix}]{method} request start, url: {url}");
            }
        }
        /// <summary>
        /// This overload logs the method and exception but not the URL.
        /// </summary>
        private void APILogging(string url, string method, string prefix, Exception ex)
        {
            if (string.IsNullOrEmpty(prefix))
            {
                TalmeroDebug.Log($"[TalmeroNetworkHandler]{method} request occur error: {ex}");
            }
            else
            {
                TalmeroDebug.Log($"[{prefix}]{method} request occur error: {ex}");
            }
        }


        /// <summary>
        /// Method names are matched exactly and case-sensitively, so "get" throws like any unknown
        /// method.
        /// </summary>
        private void CheckValidRequest(TalmeroRequest req)
        {
            if (req == null)
                throw new ArgumentNullException(nameof(req), "TalmeroRequest cannot be null");
            switch (req.Method)
            {
                case "GET":
                case "POST":
                case "PUT":
                case "DELETE":
                case "PATCH":
                    break;
                default:
                    throw new ArgumentException("Invalid HTTP method: " + req.Method);
            }
        }

        /// <summary>
        /// Default timeout in seconds, used when the request's Tiemout is zero.
        /// </summary>
        private int _timeout = 30;
        /// <summary>
        /// Positive values are used as given, negative values become 0, which UnityWebRequest
        /// treats as no timeout, and zero selects _timeout (30).
        /// </summary>
        private void SetTimeout(TalmeroRequest req, UnityWebRequest ureq)
        {
            if (req.Tiemout > 0)
            {
                ureq.timeout = req.Tiemout;
            }
            else if (req.Tiemout < 0)
            {
                ureq.timeout = 0;
            }
            else
            {
                ureq.timeout = _timeout;
            }
        }

        /// <summary>
        /// Only reached when no HTTP status was received, so StatusCode is always 0 here.
        /// Cancellation maps to Cancelled regardless of req.result; any other exception takes its
        /// status from req.result and its message from the exception.
        /// </summary>
        private TalmeroResponse BuildErrorResponse(TalmeroRequest request, UnityWebRequest req, Exception ex)
        {
            if (ex is OperationCanceledException)
            {
                APILogging(request.Url, request.Method, request.LogPrefix, ex);
                return new TalmeroResponse()
                {
                    Status = TalmeroRequestStatus.Cancelled,
                    StatusCode = 0,
                    ErrorMessage = "Request was canceled.",
                    RawText = string.Empty,
                    Data = null,
                    ResponseHeaders = null
                };
            }
            else
            {
                APILogging(request.Url, request.Method, request.LogPrefix, ex);
                return new TalmeroResponse()
                {
                    Status = ToTalmeroStatus(req.result),
                    StatusCode = 0,
                    ErrorMessage = ex.Message,
                    RawText = string.Empty,
                    Data = null,
                    ResponseHeaders = null
                };
            }
        }

        /// <summary>
        /// A non-empty JSON body wins over TextBody; an empty JObject counts as no JSON, so
        /// TextBody is then used.
        /// </summary>
        private string RequestBodyText(TalmeroRequest request)
        {
            if (request.JsonBody != null && request.JsonBody.Count > 0)
            {
                return request.JsonBody.ToString();
            }
            else if (!string.IsNullOrEmpty(request.TextBody))
            {
                return request.TextBody;
            }
            else
            {
                return string.Empty;
            }
        }
        private UnityWebRequest BuildRequest(TalmeroRequest request)
        {
            CheckValidRequest(request);

            string body = RequestBodyText(request);
            bool hasBody = body.Length != 0;
            // Upload bytes and body text are judged separately; bytes take precedence in
            // UploadingBytes below.
            bool hasUploadedBytes = request.UploadBytes != null && request.UploadBytes.Length > 0;

            var ureq = new UnityWebRequest(request.Url, request.Method);

            APILogging(request.Url, request.Method, request.LogPrefix);
            if (request.Headers != null)
            {
                foreach (var kv in request.Headers)
                {
                    ureq.SetRequestHeader(kv.Key, kv.Value);
                }
            }

            // A request with neither bytes nor body text gets no upload handler at all.
            if (hasUploadedBytes || hasBody)
            {
                ureq.uploadHandler = new UploadHandlerRaw(UploadingBytes());
                ureq.disposeUploadHandlerOnDispose = true;
            }
            SetTimeout(request, ureq);

            ureq.downloadHandler = new DownloadHandlerBuffer();
            ureq.disposeDownloadHandlerOnDispose = true;
            // Local function capturing hasUploadedBytes and body. When both bytes and a TextBody
            // are set (no JSON, so not multipart) only the bytes are sent and the text is dropped.
            byte[] UploadingBytes()
            {
                return hasUploadedBytes ?
                        request.UploadBytes : Encoding.UTF8.GetBytes(body);
            }

            return ureq;
        }

        /// <summary>
        /// An exception with a nonzero response code means an HTTP reply arrived, so the full
        /// response is still built from the request, keeping for example a 404's status code,
        /// headers and body.
        /// </summary>
        private TalmeroResponse BuildResponse(TalmeroRequest request, UnityWebRequest req, Exception ex = null)
        {
            if (ex != null && req.responseCode == 0)
            {
                return BuildErrorResponse(request, req, ex);
            }

            var contentType = req.GetResponseHeader("Content-Type") ?? string.Empty;
            // Text covers JSON types and any text/ type. For example "application/json;
            // charset=utf-8" and "application/problem+json" are text and JSON, "text/html" is text
            // only, and "image/png" is neither.
            bool isTextContentType = contentType.IndexOf("application/json", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   contentType.IndexOf("+json", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   contentType.StartsWith("text/", StringComparison.OrdinalIgnoreCase);
            bool isJsonContent = contentType.IndexOf("application/json", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   contentType.IndexOf("+json", StringComparison.OrdinalIgnoreCase) >= 0;

            string rawText = null;
            byte[] rawData = null;
            JObject jsonBody = null;
            // Text responses fill RawText, others fill Data, so exactly one of the two is read
            // from the download handler.
            if (isTextContentType)
            {
                rawText = req.downloadHandler?.text;
                if (isJsonContent && !string.IsNullOrEmpty(rawText))
                {
                    // A JSON parse failure is swallowed and leaves Body null while RawText keeps
                    // the raw reply.
                    try { jsonBody = SerializeObject.Deserialize(rawText); } catch { }
                }
            }
            else
            {
                rawData = req.downloadHandler?.data;
            }

            return new TalmeroResponse
            {
                Status = ToTalmeroStatus(req.result),
                StatusCode = req.responseCode,
                ErrorMessage = req.error,
                RawText = rawText,
                Data = rawData,
                Body = jsonBody,
                ResponseHeaders = req.GetResponseHeaders()
            };
        }



        /// <summary>
        /// Returns true only when both upload bytes and a non-empty JSON body are present, and then
        /// requires POST, throwing for any other method.
        /// </summary>
        private bool ChangeMultipart(TalmeroRequest request)
        {
            bool hasUploadedBytes = request.UploadBytes != null && request.UploadBytes.Length > 0;
            bool hasUploadedJson = request.JsonBody != null && request.JsonBody.Count > 0;
            if (hasUploadedBytes && hasUploadedJson)
            {
                if (request.Method != "POST")
                    throw new ArgumentException("Cannot upload both bytes and JSON body with method other than POST");
                else
                    return true;
            }
            return false;
        }

        public async Task<TalmeroResponse> RequestAsync(TalmeroRequest request)
        {
            if(request.DownloadFile)
            {
                return await DownloadFileAsync(request);
            }
            if (ChangeMultipart(request))
            {
                return await MultipartRequestAsync(request);
            }
            // The using block disposes the request and, through the dispose flags set in
            // BuildRequest, its upload and download handlers.
            using (var req = BuildRequest(request))
            {
                try
                {
                    // Progress and cancellation come from the request; a cancelled token surfaces
                    // as OperationCanceledException and becomes a Cancelled response.
                    await req.SendWebRequest().ToUniTask(
                        request.Progress,
                        Cysharp.Threading.Tasks.PlayerLoopTiming.Update,
                        request.Cancellation);

                    return BuildResponse(request, req);
                }
                catch (Exception ex)
                {
                    return BuildResponse(request, req, ex);
                }
            }
        }
        /// <summary>
        /// Blocking counterpart of RequestAsync with the same path choice and response building,
        /// but without cancellation or progress reporting.
        /// </summary>
        public TalmeroResponse Request(TalmeroRequest request)
        {
            if (request.DownloadFile)
            {
                return DownloadFile(request);
            }
            if(ChangeMultipart(request))
            {
                return MultipartRequest(request);
            }
            using (var req = BuildRequest(request))
            {
                try
                {
                    req.SendWebRequest();

                    // Spins on the calling thread until the request reports done.
                    while (!req.isDone)
                    {
                    }
                    return BuildResponse(request, req);
                }
                catch (Exception ex)
                {
                    return BuildResponse(request, req, ex);
                }
            }
        }

        /// <summary>
        /// Sends the JSON text as a "metadata" part and the bytes as a "file" part named by
        /// UploadFileName. UnityWebRequest.Post builds the multipart body and its boundary
        /// Content-Type, and the request's Method is not used beyond validation and logging.
        /// </summary>
        private UnityWebRequest BuildMultipartRequest(TalmeroRequest request)
        {
            CheckValidRequest(request);

            string body = RequestBodyText(request);


            var form = new List<IMultipartFormSection>
            {
                new MultipartFormDataSection("metadata",
                    Encoding.UTF8.GetBytes(body), "application/json"),
                new MultipartFormFileSection("file",
                    request.UploadBytes, request.UploadFileName, "application/octet-stream")
            };

            var ureq = UnityWebRequest.Post(request.Url, form);
            APILogging(request.Url, request.Method, request.LogPrefix);
            // Headers are applied after the form is built, so a Content-Type given here replaces
            // the multipart one.
            if (request.Headers != null)
            {
                foreach (var kv in request.Headers)
                {
                    ureq.SetRequestHeader(kv.Key, kv.Value);
                }
            }

            SetTimeout(request, ureq);

            ureq.disposeDownloadHandlerOnDispose = true;

            return ureq;
        }

        /// <summary>
        /// Same content-type handling as BuildResponse: JSON and text replies fill RawText and
        /// Body, others fill Data.
        /// </summary>
        private TalmeroResponse BuildMultipartResponse(TalmeroRequest request, UnityWebRequest req, Exception ex = null)
        {

            if (ex != null && req.responseCode == 0)
            {
                return BuildErrorResponse(request, req, ex);
            }

            var contentType = req.GetResponseHeader("Content-Type") ?? string.Empty;
            bool isTextContentType = contentType.IndexOf("application/json", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    contentType.IndexOf("+json", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    contentType.StartsWith("text/", StringComparison.OrdinalIgnoreCase);
            bool isJsonContent = contentType.IndexOf("application/json", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   contentType.IndexOf("+json", StringComparison.OrdinalIgnoreCase) >= 0;

            string rawText = null;
            byte[] rawData = null;
            JObject jsonBody = null;
            if (isTextContentType)
            {
                rawText = req.downloadHandler?.text;
                if (isJsonContent && !string.IsNullOrEmpty(rawText))
                {
                    try { jsonBody = SerializeObject.Deserialize(rawText); } catch { }
                }
            }
            else
            {
                rawData = req.downloadHandler?.data;
            }

            return new TalmeroResponse
            {
                Status = ToTalmeroStatus(req.result),
                StatusCode = req.responseCode,
                ErrorMessage = req.error,
                RawText = rawText,
                Data = rawData,
                Body = jsonBody,
                ResponseHeaders = req.GetResponseHeaders()
            };
        }

        /// <summary>
        /// Async multipart send, with the same progress, cancellation and exception handling as the
        /// plain path.
        /// </summary>
        private async Task<TalmeroResponse> MultipartRequestAsync(TalmeroRequest request)
        {
            using (var req = BuildMultipartRequest(request))
            {
                try
                {
                    await req.SendWebRequest().ToUniTask(
                       request.Progress,
                       Cysharp.Threading.Tasks.PlayerLoopTiming.Update,
                       request.Cancellation);

                    return BuildMultipartResponse(request, req);
                }
                catch (Exception ex)
                {
                    return BuildMultipartResponse(request, req, ex);
                }
            }
        }
        /// <summary>
        /// Blocking multipart send that spins until done, then builds the response the same way.
        /// </summary>
        private TalmeroResponse MultipartRequest(TalmeroRequest request)
        {
            using (var req = BuildMultipartRequest(request))
            {
                try
                {
                    req.SendWebRequest();

                    while (!req.isDone)
                    {
                    }

                    return BuildMultipartResponse(request, req);
                }
                catch (Exception ex)
                {
                    return BuildMultipartResponse(request, req, ex);
                }
            }
        }

        /// <summary>
        /// Upload bytes are rejected outright, and a text or JSON body is allowed only with POST or
        /// PUT.
        /// </summary>
        private UnityWebRequest BuildDownloadRequest(TalmeroRequest request)
        {
            CheckValidRequest(request);

            string body = RequestBodyText(request);
            bool hasBody = body.Length != 0;
            bool hasUploadedBytes = request.UploadBytes != null && request.UploadBytes.Length > 0;
            if (hasUploadedBytes) throw new ArgumentException("Cannot upload bytes or JSON body with file download request");

            var ureq = new UnityWebRequest(request.Url, request.Method);

            APILogging(request.Url, request.Method, request.LogPrefix);
            if (request.Headers != null)
            {
                foreach (var kv in request.Headers)
                {
                    ureq.SetRequestHeader(kv.Key, kv.Value);
                }
            }
            
            if(hasBody)
            {
                if(request.Method != "POST" && request.Method != "PUT")
                {
                    throw new ArgumentException("Cannot upload JSON body with method other than POST or PUT");
                }
                ureq.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(body));
                ureq.disposeUploadHandlerOnDispose = true;
            }

            SetTimeout(request, ureq);

            // With a DownloadStream the data goes into that stream through a 64 KiB buffer and the
            // handler reports progress; otherwise it is buffered in memory.
            if (request.DownloadStream != null)
            {
                var hnd = new DownloadHandlerStream(request.DownloadStream, 64 * 1024);
                hnd.SetProgressReporter(request.Progress);
                ureq.downloadHandler = hnd;
            }
            else
            {
                ureq.downloadHandler = new DownloadHandlerBuffer();
            }
            ureq.disposeDownloadHandlerOnDispose = true;

            return ureq;
        }

        /// <summary>
        /// Data is filled only for buffered downloads; with a DownloadStream it stays null, and
        /// RawText and Body are always null on this path.
        /// </summary>
        private TalmeroResponse BuildDownloadResponse(TalmeroRequest request, UnityWebRequest req, Exception ex = null)
        {
            if (ex != null && req.responseCode == 0)
            {
                return BuildErrorResponse(request, req, ex);
            }

            byte[] rawData = null;
            if(request.DownloadStream == null)
            {
                rawData = req.downloadHandler?.data;
            }

            return new TalmeroResponse
            {
                Status = ToTalmeroStatus(req.result),
                StatusCode = req.responseCode,
                ErrorMessage = req.error,
                RawText = null,
                Data = rawData,
                Body = null,
                ResponseHeaders = req.GetResponseHeaders()
            };
        }

        private async Task<TalmeroResponse> DownloadFileAsync(TalmeroRequest request)
        {
            using (var req = BuildDownloadRequest(request))
            {
                try
                {
                    // With a stream, progress is not passed to ToUniTask because the stream
                    // handler already reports it to the same reporter.
                    if(request.DownloadStream == null)
                        // stream이 없으면 바이트 리턴
                        await req.SendWebRequest().ToUniTask(
                        request.Progress,
                        Cysharp.Threading.Tasks.PlayerLoopTiming.Update,
                        request.Cancellation);
                    else
                        await req.SendWebRequest().ToUniTask(
                        null,
                        Cysharp.Threading.Tasks.PlayerLoopTiming.Update,
                        request.Cancellation);

                    return BuildDownloadResponse(request, req);
                }
                catch (Exception ex)
                {
                    return BuildDownloadResponse(request, req, ex);
                }
            }
        }
        /// <summary>
        /// Blocking download that reports progress while it spins, whether or not a DownloadStream
        /// is used.
        /// </summary>
        private TalmeroResponse DownloadFile(TalmeroRequest request)
        {
            using (var req = BuildDownloadRequest(request))
            {
                try
                {
                    req.SendWebRequest();
                    float old = 0f;
                    while (!req.isDone)
                    {
                        // Reports only when progress rises by more than 0.01 since the last
                        // report; for example after reporting 0.015 the next report needs more
                        // than 0.025.
                        if(req.downloadProgress > old + 0.01f)
                        {
                            request?.Progress?.Report(req.downloadProgress);
                            old = req.downloadProgress;
                        }
                        
                    }

                    return BuildDownloadResponse(request, req);
                }
                catch (Exception ex)
                {
                    return BuildDownloadResponse(request, req, ex);
                }
            }
        }
    }
}
