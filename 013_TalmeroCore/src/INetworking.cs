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

    public enum TalmeroRequestStatus
    {
        Success,
    }
}
