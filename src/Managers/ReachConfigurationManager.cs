/*
 * Reads the integration settings from two sources. App settings hold the API base URI and key. The
 * XML configuration under ReachEngineConfigBaseAddress holds the enabled flag, display URL, sync
 * view id and channel mappings. The constructor sets ApiUri, while every other reader fetches its
 * value again on each call. ReadReachChannels joins ApiUri with the shared authenticated client to
 * fetch the remote channel list. Several readers turn bad or missing values into false, null or an
 * empty string, but the mapping readers throw on unparsable ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.XPath;
using Newtonsoft.Json;
using NoticeboardReachSyncEngine.Model.ReachIntegrationConfig;
using NoticeboardReachSyncEngine.Model.ReachModel;
using NoticeboardReachSyncEngine.Utility.Interfaces;
using Wizdom365.BLL.Managers;

namespace NoticeboardReachSyncEngine.Managers
{
    public class ReachConfigurationManager : IReachConfigurationManager
    {
        private readonly ILogger _logger;
        private readonly IConfigurationManager _configurationManager;
        private readonly IAppSettingsManager _appSettingsManager;
        private readonly IReachAuthenticatedHttpClient _reachClient;

        /// <summary>
        /// Base URI without a trailing slash, so endpoint constants can be appended. It is empty
        /// when the app setting could not be read.
        /// </summary>
        public string ApiUri { get; set; }

        public ReachConfigurationManager(ILogger logger, IConfigurationManager configurationManager,
            IAppSettingsManager appSettingsManager, IReachAuthenticatedHttpClient reachClient)
        {
            _logger = logger;
            _configurationManager = configurationManager;
            _appSettingsManager = appSettingsManager;
            _reachClient = reachClient;

            // If the setting is null or its lookup throws, the error is logged at info level
            // instead of failing construction, and ApiUri is left empty.
            try
            {
                ApiUri = _appSettingsManager.GetAppSetting(Constants.ReachApiUri).TrimEnd('/');
            }
            catch (Exception ex)
            {
                _logger.Info($"Reach integration can not get api uri, the module may not be enabled: {ex.Message}");
                ApiUri = string.Empty;
            }
        }

        public string ReadReachApiKey()
        {
            // Reads the key again from app settings on every call; nothing is cached here.
            return _appSettingsManager.GetAppSetting(Constants.ReachApiKey);
        }

        public IEnumerable<Mappings> ReadChannelMappings(IEnumerable<int> channels)
        {
            // Each mappings element is parsed in order: the wizdom channel id as an int, kept only
            // if it is in channels, then the reach channelId and groupId as Guids. A missing
            // wizdom id becomes int.Parse("") and throws FormatException for any element, while
            // missing reach ids throw only for kept elements. For channels {3} and mappings for 3
            // and 7, one Mappings with WizdomMapping.ChannelId 3 is returned. ToList makes all
            // parsing happen inside this call.
            return _configurationManager.GetWizdomConfiguration(false)
                .XPathSelectElements(Constants.ReachEngineConfigBaseAddress + "mappings")
                .Select(mapping => new
                {
                    mapping,
                    noticeboardChannelId = int.Parse(mapping.XPathSelectElement("wizdom/channelId")?.Value ?? string.Empty)
                })
                .Where(c => channels.Contains(c.noticeboardChannelId))
                .Select(c => new
                {
                    c.mapping,
                    c.noticeboardChannelId,
                    reachChannelId = Guid.Parse(c.mapping.XPathSelectElement("reach/channelId")?.Value ?? string.Empty)
                })
                .Select(c => new
                {
                    c.noticeboardChannelId,
                    c.reachChannelId,
                    reachGroupId = Guid.Parse(c.mapping.XPathSelectElement("reach/groupId")?.Value ?? string.Empty)
                })
                .Select(c => new Mappings
                {
                    WizdomMapping = new WizdomMapping { ChannelId = c.noticeboardChannelId },
                    ReachMapping = new ReachMapping { ChannelId = c.reachChannelId, GroupId = c.reachGroupId }
                }).ToList();
        }

        public IEnumerable<Mappings> ReadAllChannelMappings()
        {
            // Parses the same way as ReadChannelMappings but without the channel filter, so every
            // mappings element must carry valid ids or the call throws.
            return _configurationManager.GetWizdomConfiguration(false)
                .XPathSelectElements(Constants.ReachEngineConfigBaseAddress + "mappings")
                .Select(mapping => new
                {
                    mapping,
                    noticeboardChannelId = int.Parse(mapping.XPathSelectElement("wizdom/channelId")?.Value ?? string.Empty)
                })
                .Select(c => new
                {
                    c.mapping,
                    c.noticeboardChannelId,
                    reachChannelId = Guid.Parse(c.mapping.XPathSelectElement("reach/channelId")?.Value ?? string.Empty)
                })
                .Select(c => new
                {
                    c.noticeboardChannelId,
                    c.reachChannelId,
                    reachGroupId = Guid.Parse(c.mapping.XPathSelectElement("reach/groupId")?.Value ?? string.Empty)
                })
                .Select(c => new Mappings
                {
                    WizdomMapping = new WizdomMapping { ChannelId = c.noticeboardChannelId },
                    ReachMapping = new ReachMapping { ChannelId = c.reachChannelId, GroupId = c.reachGroupId }
                }).ToList();
        }

        public bool ReadSyncEngineEnabled()
        {
            var val = _configurationManager.GetWizdomConfiguration(false)
                .XPathSelectElement(Constants.ReachEngineConfigBaseAddress + "enabled")
                ?.Value;
            // A missing or empty enabled element counts as disabled.
            if (string.IsNullOrEmpty(val))
            {
                return false;
            }

            try
            {
                // Convert.ToBoolean accepts only "true" or "false", in any case and with
                // surrounding spaces. Values such as "1" or "yes" throw, are logged, and return
                // false.
                var b = Convert.ToBoolean(val);
                _logger.Info($"sync engine found enabled = {b}");
                return b;
            }
            catch (Exception ex)
            {
                _logger.Error("Incorrect Integration enabled value", ex);
                return false;
            }
        }

        public string ReadSubscriptionSyncViewId()
        {
            // Returns null when the element is missing; the value itself is not checked.
            return _configurationManager.GetWizdomConfiguration(false)
                .XPathSelectElement(Constants.ReachEngineConfigBaseAddress + Constants.ReachSubscriptionSyncViewId)
                ?.Value;
        }

        public string ReadDisplayUrlFromConfig()
        {
            try
            {
                var urlString = _configurationManager.GetWizdomConfiguration(false)
                    .XPathSelectElement(Constants.ReachEngineConfigBaseAddress + Constants.DisplayUrl)
                    ?.Value;
                _logger.Info("Sync Engine display url found to be " + urlString);
                if (!string.IsNullOrEmpty(urlString))
                {
                    // Drops a trailing slash, so a value ending in "/news/" comes back ending in
                    // "/news".
                    return urlString.TrimEnd('/');
                }
                else
                {
                    // Throwing here sends a missing value into the same catch as configuration
                    // errors, so the caller gets an empty string either way.
                    throw new NullReferenceException("A display url is not configured for the Reach Noticeboard integration");
                }
            }
            catch (Exception exception)
            {
                _logger.Error("Incorrect Integration displayURL value", exception);
                return string.Empty;
            }
        }

        public async Task<List<Channel>> ReadReachChannels()
        {
            try
            {
                // Any failure, including a body that does not deserialize to a list, is logged and
                // becomes null. The response status code is not inspected.
                var targetUrl = ApiUri + Constants.ChannelsEndpoint;
                var reachChannelsResponse = await _reachClient.Get(targetUrl);
                return JsonConvert.DeserializeObject<List<Channel>>(await reachChannelsResponse.Content.ReadAsStringAsync());
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                return null;
            }
        }
    }
}
