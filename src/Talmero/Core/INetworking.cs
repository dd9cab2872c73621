using System.Threading.Tasks;

namespace Talmero.Core
{
    /// <summary>
    /// The transport behind TalmeroNetworking.
    /// </summary>
    public interface INetworking
    {
        Task<TalmeroResponse> RequestAsync(TalmeroRequest request);
        TalmeroResponse Request(TalmeroRequest request);
    }

    /// <summary>
    /// How a request ended: HttpError is a server's error status, NetworkError a failure to reach
    /// it, DecodeError a reply that could not be read.
    /// </summary>
    public enum TalmeroRequestStatus
    {
        InProgress,
        Success,
        NetworkError,
        HttpError,
        DecodeError,
        Cancelled,
    }
}
