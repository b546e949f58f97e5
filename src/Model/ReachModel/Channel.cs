/*
 * Remote channel as deserialized from the channels endpoint, identified by a Guid.
 */
using System;

namespace NoticeboardReachSyncEngine.Model.ReachModel
{
    public class Channel
    {
        public string Name { get; set; }
        public Guid Id { get; set; }
    }
}
