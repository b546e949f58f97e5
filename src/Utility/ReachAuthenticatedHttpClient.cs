/*
 * Wraps one HttpClient, which carries the API key as a default Bearer header, and one WebClient
 * for raw downloads. The constructor creates both and logs and rethrows any failure. Request
 * methods forward to the HttpClient and, on failure, log the initialisation flag and rethrow. The
 * impersonated variants build their own request message, read the key again and add the user id
 * header. Delete alone has no logging wrapper.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using NoticeboardReachSyncEngine.Utility.Interfaces;
using Wizdom365.BLL.Managers;

namespace NoticeboardReachSyncEngine.Utility
{
    public class ReachAuthenticatedHttpClient : IReachAuthenticatedHttpClient
    {
        private HttpClient _httpClient;
        /// <summary>
        /// WebClient runs only one operation at a time, so concurrent DownloadData calls on this
        /// instance throw NotSupportedException.
        /// </summary>
        private WebClient _webClient;
        /// <summary>
        /// These flags are set before the clients are created, so they stay true even if creation
        /// fails.
        /// </summary>
        private bool _isHttpClientInitialized;
        private bool _isWebClientInitialized;
        private readonly ILogger _logger;
        private readonly IAppSettingsManager _appSettingsManager;

        public ReachAuthenticatedHttpClient(ILogger logger, IAppSettingsManager appSettingsManager)
        {
            _logger = logger;
            _appSettingsManager = appSettingsManager;
            try
            {
                InitialiseHttpClient();
                InitialiseWebClient();
            }
            catch (Exception exception)
            {
                _logger.Error("Unable to initialise a reach client", exception);
                throw;
            }
        }

        public async Task<HttpResponseMessage> Get(string endpoint)
        {
            try
            {
                // A null endpoint is replaced with an empty string; any failure is logged and
                // rethrown unchanged.
                return await _httpClient.GetAsync(endpoint ?? "");    
            }
            catch (Exception ex)
            {
                _logger.Error($"The Reach client failed while the initialization status was: {_isHttpClientInitialized}.", ex);
                throw;
            }
        }

        public async Task<HttpResponseMessage> GetImpersonated(string endpoint, string userId)
        {
            try
            {
                // A new request message is used because the impersonation header should apply to
                // this one call only, not to the shared client.
                var msg = new HttpRequestMessage();
                var apiKey = _appSettingsManager.GetAppSetting(Constants.ReachApiKey);
                msg.Headers.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
                msg.Headers.Add("X-Condense-ImpersonateUser", userId);
                // new Uri needs an absolute address, so a relative or null endpoint throws before
                // sending and lands in the catch.
                msg.RequestUri = new Uri(endpoint);
                msg.Method = HttpMethod.Get;
                return await _httpClient.SendAsync(msg);
            }
            catch
            {
                // The bare catch logs without the exception itself, so only the flag is recorded.
                _logger.Error($"The Reach client failed while the initialization status was: {_isHttpClientInitialized}.");
                throw;
            }
        }

        public async Task<HttpResponseMessage> PostHttpContent(string endpoint, HttpContent body)
        {
            try
            {
                return await _httpClient.PostAsync(endpoint ?? "", body);    
            }
            catch
            {
                _logger.Error($"The Reach client failed while the initialization status was: {_isHttpClientInitialized}.");
                throw;
            }
        }


        public async Task<HttpResponseMessage> PutHttpContent(string endpoint, HttpContent body)
        {
            try
            {
                return await _httpClient.PutAsync(endpoint ?? "", body);    
            }
            catch
            {
                _logger.Error($"The Reach client failed while the initialization status was: {_isHttpClientInitialized}.");
                throw;
            }
        }

        public async Task<HttpResponseMessage> PutHttpContentImpersonated(string endpoint, HttpContent body, string userId)
        {
            try
            {
                var msg = new HttpRequestMessage();
                var apiKey = _appSettingsManager.GetAppSetting(Constants.ReachApiKey);
                msg.Headers.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
                // Unlike GetImpersonated, a null endpoint becomes "", which new Uri still rejects.
                msg.RequestUri = new Uri(endpoint ?? "");
                msg.Headers.Add("X-Condense-ImpersonateUser", userId);
                msg.Method = HttpMethod.Put;
                msg.Content = body;
                return await _httpClient.SendAsync(msg);
            }
            catch (Exception ex)
            {
                _logger.Error($"The Reach client failed while the initialization status was: {_isHttpClientInitialized}.", ex);
                throw;
            }
        }
        public async Task<HttpResponseMessage> PostFormContent(string endpoint, MultipartFormDataContent body)
        {
            try
            {
                return await _httpClient.PostAsync(endpoint ?? "", body);    
            }
            catch
            {
                _logger.Error($"The Reach client failed while the initialization status was: {_isHttpClientInitialized}.");
                throw;
            }
        }

        /// <summary>
        /// Has no try/catch, so failures reach the caller without being logged here.
        /// </summary>
        public async Task<HttpResponseMessage> Delete(string endpoint)
        {
            return await _httpClient.DeleteAsync(endpoint);
        }

        public async Task<byte[]> DownloadData(string targetUrl)
        {
            try
            {  
                // The WebClient has no Authorization header, so the image is fetched without the
                // API key.
                return await _webClient.DownloadDataTaskAsync(new Uri(targetUrl));
            }
            catch
            {
                _logger.Error($"The Reach client failed while the initialization status was: {_isHttpClientInitialized}.");
                throw;
            }
        }

        private void InitialiseHttpClient()
        {
            if (_isHttpClientInitialized)
            {
                return;
            }

            _isHttpClientInitialized = true; // ensure we can't accidentally get in a loop if something fails below
            // The key is read only once here, so later changes to the setting reach the default
            // header only through a new instance. The impersonated methods read it on every call.
            var apiKey = _appSettingsManager.GetAppSetting(Constants.ReachApiKey);
            _httpClient = new HttpClient();
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
        }

        private void InitialiseWebClient()
        {
            if (_isWebClientInitialized)
            {
                return;
            }

            _isWebClientInitialized = true; // ensure we can't accidentally get in a loop if something fails below
            _webClient = new WebClient();
        }
    }
}
