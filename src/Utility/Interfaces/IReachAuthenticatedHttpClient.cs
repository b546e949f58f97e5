/*
 * Declares the HTTP calls made against the Reach API. Most return the raw response, so callers
 * check its status themselves. The shown subscription sync uses Get, GetImpersonated and
 * PutHttpContentImpersonated.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace NoticeboardReachSyncEngine.Utility.Interfaces
{
  public interface IReachAuthenticatedHttpClient
  {
    Task<HttpResponseMessage> Get(string endpoint);
    /// <summary>
    /// The shown caller passes the Reach user id from the user info lookup and targets the
    /// "users/current" endpoints.
    /// </summary>
    Task<HttpResponseMessage> GetImpersonated(string endpoint, string userId);
    Task<HttpResponseMessage> PutHttpContentImpersonated(string endpoint, HttpContent body, string userId);
    Task<HttpResponseMessage> PostHttpContent(string endpoint, HttpContent body);
    Task<HttpResponseMessage> PostFormContent(string endpoint, MultipartFormDataContent body);
    Task<HttpResponseMessage> PutHttpContent(string endpoint, HttpContent body);
    Task<HttpResponseMessage> Delete(string endpoint);
    Task<byte[]> DownloadData(string targetUrl);
  }
}
