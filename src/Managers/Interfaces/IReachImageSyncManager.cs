using System.Threading.Tasks;
using NoticeboardReachSyncEngine.Model.ReachModel;

namespace NoticeboardReachSyncEngine.Managers.Interfaces
{
  /// <summary>
  /// Builds and uploads banner images for app news posts.
  /// </summary>
  public interface IReachImageSyncManager
  {
    /// <summary>
    /// Downloads the image at imageUrl and attaches it to an already created app post.
    /// </summary>
    Task SendBannerImageForReachPost(ReachNews postToReceiveImage, string imageUrl);
    /// <summary>
    /// Generates the banner information for reach post.
    /// </summary>
    /// <returns></returns>
    BannerInfo GenerateBannerInfoForReachPost();
  }
}
