using System.Collections.Generic;
using NoticeboardReachSyncEngine.Model;
using NoticeboardReachSyncEngine.Model.ReachIntegrationConfig;
using System.Threading.Tasks;
using ChannelReach = NoticeboardReachSyncEngine.Model.ReachModel.Channel;
namespace NoticeboardReachSyncEngine.Managers
{
  /// <summary>
  /// Configuration source for the sync, including channel mappings between noticeboard and app
  /// channels.
  /// </summary>
  public interface IReachConfigurationManager
  {
    /// <summary>
    /// Reads the channel mappings.
    /// </summary>
    /// <param name="channels">The channels.</param>
    /// <returns></returns>
    IEnumerable<Mappings> ReadChannelMappings(IEnumerable<int> channels);
    /// <summary>
    /// Reads all channel mappings.
    /// </summary>
    /// <returns></returns>
    IEnumerable<Mappings> ReadAllChannelMappings();
    /// <summary>
    /// Reads the reach API uri.
    /// </summary>
    string ApiUri { get; set; }
    /// <summary>
    /// Reads the sync engine enabled.
    /// </summary>
    /// <returns></returns>
    bool ReadSyncEngineEnabled();
    /// <summary>
    /// Reads the display URL from configuration.
    /// </summary>
    /// <returns></returns>
    string ReadDisplayUrlFromConfig();
    /// <summary>
    /// Reads the reach API key.
    /// </summary>
    /// <returns></returns>
    string ReadReachApiKey();
    /// <summary>
    /// Reads the reach channels.
    /// </summary>
    /// <returns></returns>
    Task<List<ChannelReach>> ReadReachChannels();
    /// <summary>
    /// Reads the subscription synchronize view id.
    /// </summary>
    /// <returns></returns>
    string ReadSubscriptionSyncViewId();
  }
}
