/*
 * Noticeboard-side data shapes: a post with its author, integer channel ids and start and end
 * times, plus a channel with an integer id.
 */
using System.Collections.Generic;

namespace NoticeboardReachSyncEngine.Model.NoticeboardModel
{
    /// <summary>
    /// Shares its name with ReachModel.Channel, which uses a Guid id, so code that imports both
    /// namespaces must qualify it.
    /// </summary>
    public class Channel
    {
        public string Name { get; set; }
        public int Id { get; set; }
    }

    public class ExtendedProperties
    {
    }

    public class NoticeboardNews
    {
        public System.DateTimeOffset Start { get; set; }
        public System.DateTimeOffset End { get; set; }
        public string Content { get; set; }
        public string Heading { get; set; }
        public IEnumerable<int> Channels { get; set; }
        public int Id { get; set; }
        public ExtendedProperties ExtendedProperties { get; set; }
        public object AlternateAuthor { get; set; }
        /// <summary>
        /// The ReachNews constructor reads DisplayName and LoginName from this, so it must be set
        /// before that constructor runs.
        /// </summary>
        public Principal Author { get; set; }
        public string Summary { get; set; }
        public List<object> Translations { get; set; }
        public string ExternalId { get; set; }
        public string ImageUrl { get; set; }
    }

    public class Principal
    {
        public string DisplayName { get; set; }
        public string LoginName { get; set; }
    }
}
