/*
 * Holds a list of remote channels together with one remote group id.
 */
using NoticeboardReachSyncEngine.Model.ReachModel;
using System.Collections.Generic;

namespace NoticeboardReachSyncEngine.Model
{
    public class ReachNewsConfigurationOutput
    {
        public List<Channel> ReachChannels { get; set; }
        public string ReachGroupId { get; set; }
    }
}
