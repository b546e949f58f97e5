/*
 * Post owner, filled by ReachNews from the noticeboard author's display name and login name.
 */
namespace NoticeboardReachSyncEngine.Model.ReachModel
{
    public class Owner
    {
        public string DisplayName { get; set; }
        public string UserPrincipalName { get; set; }
    }
}
