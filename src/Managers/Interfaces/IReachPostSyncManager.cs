using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using NoticeboardReachSyncEngine.Model;
using NoticeboardReachSyncEngine.Model.NoticeboardModel;
using NoticeboardReachSyncEngine.Model.ReachModel;
using NoticeboardReachSyncEngine.Utility.Interfaces;
using Wizdom365.BLL.Managers;

namespace NoticeboardReachSyncEngine.Managers.Interfaces
{
  /// <summary>
  /// Performs the app-side writes for noticeboard post changes.
  /// </summary>
  public interface IReachPostSyncManager
  {
    /// <summary>
    /// Posts the reach item synced.
    /// </summary>
    /// <param name="post">The post.</param>
    /// <returns></returns>
    Task<List<ReachNews>> PostReachItemSynced(NoticeboardNews post);
    /// <summary>
    /// Updates the reach item synced.
    /// </summary>
    /// <param name="post">The post.</param>
    /// <returns></returns>
    Task<List<ReachNews>> UpdateReachItemSynced(NoticeboardNews post);
    /// <summary>
    /// Deletes the reach item synced.
    /// </summary>
    /// <param name="post">The post.</param>
    /// <returns></returns>
    Task<bool> DeleteReachItemSynced(NoticeboardNews post);
    /// <summary>
    /// Deletes the external ids.
    /// </summary>
    /// <param name="externalIds">The external ids.</param>
    /// <returns></returns>
    Task DeleteExternalIds(Dictionary<string, string> externalIds);
  }
}
