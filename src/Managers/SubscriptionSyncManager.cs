using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using NoticeboardReachSyncEngine.Model;
using NoticeboardReachSyncEngine.Model.ReachIntegrationConfig;
using NoticeboardReachSyncEngine.Model.ReachModel;
using NoticeboardReachSyncEngine.Utility.Interfaces;
using Wizdom365.BLL.Managers;

namespace NoticeboardReachSyncEngine.Managers
{

  /// <summary>
  /// Merges a user's current subscriptions to unmapped channels with the channels mapped from their
  /// targeted noticeboard channels, then PUTs the whole list as that user.
  /// </summary>
  public class SubscriptionSyncManager: ISubscriptionSyncManager
  {
    /// <summary>
    /// The _logger
    /// </summary>
    private readonly ILogger _logger;
    /// <summary>
    /// The _configuration manager
    /// </summary>
    private readonly IReachConfigurationManager _configurationManager;
    /// <summary>
    /// The _reach client
    /// </summary>
    private readonly IReachAuthenticatedHttpClient _reachClient;
    /// <summary>
    /// Initializes a new instance of the <see cref="SubscriptionSyncManager"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="configurationManager">The configuration manager.</param>
    /// <param name="reachClient">The reach client.</param>
    public SubscriptionSyncManager(ILogger logger, IReachConfigurationManager configurationManager, IReachAuthenticatedHttpClient reachClient)
    {
      _logger = logger;
      _configurationManager = configurationManager;
      _reachClient = reachClient;
    }
    /// <summary>
    /// Updates the reach subscriptions.
    /// </summary>
    /// <param name="channelSubscriptionConfiguration">The channel subscription configuration.</param>
    /// <returns></returns>
    public async Task<bool> UpdateReachSubscriptions(NoticeboardChannelSubscriptionConfig channelSubscriptionConfiguration)
    {
      // Every failure is logged and rethrown, so callers see exceptions rather than a false result
      // for errors.
      try
      {
        _logger.Info("Reach sync engine is about to sync channel subscriptions PUT.");
        // A false return means the sync was skipped by configuration or had nothing to map, not
        // that a request failed.
        if(_configurationManager.ReadSyncEngineEnabled() == false)
        {
          return false;
        }
        // Only the one configured view triggers subscription sync; requests from any other view
        // are ignored.
        if(_configurationManager.ReadSubscriptionSyncViewId() != channelSubscriptionConfiguration.ViewId)
        {
          return false;
        }
        var allMappings = _configurationManager.ReadAllChannelMappings().ToList();
        // With no mappings there is nothing to reconcile, so the user's subscriptions are left
        // untouched.
        if(!allMappings.Any())
        {
          _logger.Warn("No Reach mappings subscription sync is impossible");
          return false;
        }
        var user = await GetUserInfo(channelSubscriptionConfiguration.UserUpn);
        // The helper returns null when every current subscription is mapped, so an empty list is
        // substituted before adding.
        var currentNonSyncedSubscriptions = await GetUsersNonSyncedChannels(user, allMappings) ?? new List<ChannelSubscription>();
        // Channels are read before the PUT because the PUT replaces the whole list; anything
        // missing here would be dropped.
        var channelsToSync = await GetUsersChannelsToSync(user, channelSubscriptionConfiguration.TargetedNoticeboardChannelIds);
        if(channelsToSync != null)
        {
          currentNonSyncedSubscriptions.AddRange(channelsToSync);
        }
        // Mapped channels the user no longer targets are absent from this list, which is how they
        // get removed.
        return await UpdateReachChannelSubscriptions(user.Id, currentNonSyncedSubscriptions);
      }
      catch(Exception e)
      {
        _logger.Error("Failed to update Reach channel subscriptions", e);
        throw;
      }
    }
    /// <summary>
    /// Gets the users non synced channels.
    /// </summary>
    /// <param name="user">The user.</param>
    /// <param name="allReachMappings">All reach mappings.</param>
    /// <returns></returns>
    private async Task<List<ChannelSubscription>> GetUsersNonSyncedChannels(UserInfo user, List<Mappings> allReachMappings)
    {
      try
      {
        var currentSubscriptions = await GetUsersCurrentSubscriptions(user.Id);
        if(!currentSubscriptions.Any())
        {
          _logger.Info(user.Id + " has no subscriptions");
          return new List<ChannelSubscription>();
        }
        // Mapped channels are stripped out so only subscriptions outside the mapping survive;
        // mapped ones are rebuilt from the targeted ids.
        foreach(var mapping in allReachMappings)
        {
          // Find returns null when the user lacks this channel, and Remove(null) then removes
          // nothing.
          var foundChannel = currentSubscriptions.Find(cs => mapping.ReachMapping.ChannelId == cs.Id);
          currentSubscriptions.Remove(foundChannel);
        }
        // Null, not an empty list, signals that all current subscriptions were mapped.
        return currentSubscriptions.Any() ? currentSubscriptions : null;
      }
      catch(Exception e)
      {
        _logger.Error("Failed to get Reach channel that are not synced. Unsafe to continue for user " + user.DisplayName + ",ID " + user.Id, e);
        throw;
      }
    }
    /// <summary>
    /// Gets the users channels to synchronize.
    /// </summary>
    /// <param name="user">The user.</param>
    /// <param name="noticeboardChannelIds">The noticeboard channel ids.</param>
    /// <returns></returns>
    private async Task<List<ChannelSubscription>> GetUsersChannelsToSync(UserInfo user, List<int> noticeboardChannelIds)
    {
      try
      {
        var relevantMappings = _configurationManager.ReadChannelMappings(noticeboardChannelIds);
        List<ChannelSubscription> channelsToSync;
        // This GET is not impersonated, so the channel list comes from the client's own identity
        // rather than the user's.
        using(var allChannels = await _reachClient.Get(_configurationManager.ApiUri +
                                                       Constants.ChannelsEndpoint))
        {
          var allChannelsList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ChannelSubscription>>(await allChannels.Content.ReadAsStringAsync());
          channelsToSync = new List<ChannelSubscription>();
          foreach(var mapping in relevantMappings)
          {
            var channel = allChannelsList.FirstOrDefault(c => c.Id == mapping.ReachMapping.ChannelId);
            // Several noticeboard channels may map to one app channel; the duplicate check adds it
            // only once.
            if(channel != null && channelsToSync.All(cs => channel.Id != cs.Id))
            {
              // Pinning and notifications are forced on for every mapped channel, overriding what
              // the app returned.
              channel.IsPinnedToNavigation = true;
              channel.SendNotifications = true;
              channelsToSync.Add(channel);
            }
          }
        }
        // Null when no mapping matched an available channel; the caller treats that as nothing to
        // add.
        return channelsToSync.Any() ? channelsToSync : null;
      }
      catch(Exception e)
      {
        _logger.Error("Failed to get get channels to sync. Unable to continue for user " + user.DisplayName + ",ID " + user.Id, e);
        throw;
      }
    }
    /// <summary>
    /// Gets the user info.
    /// </summary>
    /// <param name="wizdomUpn">The wizdom upn.</param>
    /// <returns></returns>
    private async Task<UserInfo> GetUserInfo(string wizdomUpn)
    {
      try
      {
        // The upn goes straight into the path, so a user unknown to the app surfaces as an error
        // status, which is thrown.
        using(var userInfo = await _reachClient.Get(_configurationManager.ApiUri + "/api/v1/users/" + wizdomUpn + "/info"))
        {
          userInfo.EnsureSuccessStatusCode();
          var contents = await userInfo.Content.ReadAsStringAsync();
          return Newtonsoft.Json.JsonConvert.DeserializeObject<UserInfo>(contents);
        }
      }
      catch(Exception e)
      {
        _logger.Error("Reach sync could not find reach equivalent for " + wizdomUpn, e);
        throw;
      }
    }
    /// <summary>
    /// Gets the users current subscriptions.
    /// </summary>
    /// <param name="userId">The user unique identifier.</param>
    /// <returns></returns>
    private async Task<List<ChannelSubscription>> GetUsersCurrentSubscriptions(string userId)
    {
      try
      {
        var currentSubscriptions = await _reachClient.GetImpersonated(_configurationManager.ApiUri + "/api/v1/users/current", userId);
        var contents = await currentSubscriptions.Content.ReadAsStringAsync();
        // Only the "channels" property of the user object is used; a response without it makes
        // channelsToken null and ToObject throws.
        var channelsToken = Newtonsoft.Json.Linq.JObject.Parse(contents)["channels"];
        return channelsToken.ToObject<List<ChannelSubscription>>();
      }
      catch(Exception e)
      {
        Console.WriteLine(e);
        throw;
      }
    }
    /// <summary>
    /// Updates the reach channel subscriptions.
    /// </summary>
    /// <param name="userId">The user unique identifier.</param>
    /// <param name="subscriptions">The subscriptions.</param>
    /// <returns></returns>
    private async Task<bool> UpdateReachChannelSubscriptions(string userId, List<ChannelSubscription> subscriptions)
    {
      var payload = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(subscriptions), Encoding.UTF8, "application/json");
      var res = await _reachClient.PutHttpContentImpersonated(_configurationManager.ApiUri + "/api/v1/users/current/channels", payload, userId);
      if(!res.IsSuccessStatusCode)
      {
        // Failure is reported through the return value and the logged response body, not an
        // exception.
        _logger.Warn("Sync of Reach channel subscriptions did not occur. " + res.ReasonPhrase + " :Content " + await res.Content.ReadAsStringAsync());
      }
      return res.IsSuccessStatusCode;
    }
  }
}
