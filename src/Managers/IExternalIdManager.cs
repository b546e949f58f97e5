using System.Collections.Generic;
using System.Threading.Tasks;
using NoticeboardReachSyncEngine.Model.NoticeboardModel;
using NoticeboardReachSyncEngine.Model.ReachModel;

namespace NoticeboardReachSyncEngine.Managers
{
  /// <summary>
  /// Links one noticeboard post to the app news items created from it.
  /// </summary>
  public interface IExternalIdManager
  {
    /// <summary>
    /// Creates the external ids string.
    /// </summary>
    /// <param name="externalNewsitems">The external newsitems.</param>
    /// <param name="noticeboardNews">The noticeboard news.</param>
    /// <returns></returns>
    Task CreateExternalIdsString(List<ReachNews> externalNewsitems, NoticeboardNews noticeboardNews);
    /// <summary>
    /// Reads the external ids string.
    /// </summary>
    /// <param name="externalId">The external identifier.</param>
    /// <returns></returns>
    Dictionary<string, string> ReadExternalIdsString(string externalId);
  }
}
