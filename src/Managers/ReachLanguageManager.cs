/*
 * Finds the default language of the Reach subscription and keeps it for the life of the process. A
 * static field holds the first non-empty answer, so later calls on any instance return it without
 * going to the cache. Otherwise the cache manager runs the subscriptions request under a fixed key
 * with a persistent duration. A failed request or an error status yields "en", which, being
 * non-empty, is then held in the static field like a real answer.
 */
using Wizdom365.BLL.Managers;

using NoticeboardReachSyncEngine.Model.ReachModel;
using NoticeboardReachSyncEngine.Utility.Interfaces;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using System;

namespace NoticeboardReachSyncEngine.Managers
{
    public class ReachLanguageManager : IReachLanguageManager
    {
        private readonly ICacheManager _cacheManager;
        private readonly ILogger _logger;
        private readonly IReachConfigurationManager _configurationManager;
        private readonly IReachAuthenticatedHttpClient _reachClient;

        public ReachLanguageManager(ILogger logger, ICacheManager cacheManager, IReachConfigurationManager configurationManager,
            IReachAuthenticatedHttpClient reachClient)
        {
            _logger = logger;
            _cacheManager = cacheManager;
            _configurationManager = configurationManager;
            _reachClient = reachClient;
        }

        /// <summary>
        /// Static, so one value is shared by every instance of this manager.
        /// </summary>
        private static string _defaultLanguage;

        public async Task<string> GetReachDefaultLanguage()
        {
            var cacheKey = "ReachDefaultLanguage";
            // Only a non-empty value short-circuits; an empty default language from Reach is not
            // held, so the next call goes through the cache again.
            if (!string.IsNullOrEmpty(_defaultLanguage))
            {
                return _defaultLanguage;
            }

            _defaultLanguage = await _cacheManager.ExecuteCachedAsync(async () =>
            {
                try
                {
                    var url = _configurationManager.ApiUri + Constants.SubscriptionsEndpoint;
                    var token = _configurationManager.ReadReachApiKey();
                    HttpResponseMessage response = await _reachClient.Get(url);
                    // A non-success status throws here and lands in the catch, which falls back to
                    // "en".
                    response.EnsureSuccessStatusCode();
                    // Anonymous template for the deserializer: only the defaultLanguage field of
                    // the response is read, and any other fields are ignored.
                    var subscriptionDefinition = new { defaultLanguage = "" };
                    var mapping = JsonConvert.DeserializeAnonymousType(await response.Content.ReadAsStringAsync(), subscriptionDefinition);
                    return mapping.defaultLanguage;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message, ex);
                    return "en";
                }
            }, CacheDuration.Persist, CacheDuration.Persist, cacheKey);
            return _defaultLanguage;
        }
    }
}
