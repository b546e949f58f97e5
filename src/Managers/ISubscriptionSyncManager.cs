using System.Threading.Tasks;
using NoticeboardReachSyncEngine.Model;

namespace NoticeboardReachSyncEngine.Managers
{
  /// <summary>
  /// Entry point for pushing a user's channel subscriptions to the app.
  /// </summary>
  public interface ISubscriptionSyncManager
  {
    /// <summary>
    /// Updates the reach subscriptions.
    /// </summary>
    /// <param name="channelSubscriptionConfiguration">The channel subscription configuration.</param>
    /// <returns></returns>
    Task<bool> UpdateReachSubscriptions(NoticeboardChannelSubscriptionConfig channelSubscriptionConfiguration);
  }
}
