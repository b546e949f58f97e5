using System.Collections.Generic;
using System.Threading.Tasks;
using NoticeboardReachSyncEngine.Model.NoticeboardModel;
using NoticeboardReachSyncEngine.Model.ReachModel;

namespace NoticeboardReachSyncEngine.Managers
{
  /// <summary>
  /// Mirrors noticeboard post create, update and delete into the external news app.
  /// </summary>
  public interface INewsSyncManager
  {
    /// <summary>
    /// Posts the noticeboard item with reach.
    /// </summary>
    /// <param name="post">The post.</param>
    /// <returns></returns>
    Task<List<ReachNews>> PostNoticeboardItemWithReach(NoticeboardNews post);
    /// <summary>
    /// Updates the noticeboard item with reach.
    /// </summary>
    /// <param name="post">The post.</param>
    /// <returns></returns>
    Task<List<ReachNews>> UpdateNoticeboardItemWithReach(NoticeboardNews post);
    /// <summary>
    /// Deletes the noticeboard item with reach.
    /// </summary>
    /// <param name="post">The post.</param>
    /// <returns></returns>
    Task<bool> DeleteNoticeboardItemWithReach(NoticeboardNews post);
  }
}
