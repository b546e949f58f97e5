/*
 * Pairs a user UPN and a view id with a list of targeted noticeboard channel ids.
 */
using System.Collections.Generic;

namespace NoticeboardReachSyncEngine.Model
{
    public class NoticeboardChannelSubscriptionConfig
    {
        public List<int> TargetedNoticeboardChannelIds { get; set; }
        public string UserUpn { get; set; }
        public string ViewId { get; set; }
    }
}
