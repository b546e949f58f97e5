/*
 * One language version of a post's text. ReachNews fills in Title and an ExternalUrl for linked
 * content.
 */
namespace NoticeboardReachSyncEngine.Model.ReachModel
{
    public class Content
    {
        public bool Active { get; set; }
        public string Language { get; set; }
        public string Title { get; set; }
        public string ExternalUrl { get; set; }
    }
}
