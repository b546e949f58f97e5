/*
 * Banner image reference. ReachImageSyncManager sets Type to "image" and ImageId to a new Guid.
 */
namespace NoticeboardReachSyncEngine.Model.ReachModel
{
    public class BannerInfo
    {
        public string Type { get; set; }
        public string ImageId { get; set; }
    }
}
