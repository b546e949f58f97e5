/*
 * Central string constants: configuration XPath parts, app-setting keys, and API paths that get
 * appended to ApiUri.
 */
namespace NoticeboardReachSyncEngine
{
    public static class Constants
    {
        /// <summary>
        /// Ends in '/' so that element names such as "mappings" or "enabled" can be appended
        /// directly to form an XPath.
        /// </summary>
        public static string ReachEngineConfigBaseAddress => "/Config/Noticeboard/ReachMobileApp/";
        public static string DisplayUrl => "displayURL";
        public static string ReachSubscriptionSyncViewId => "reachSubscriptionSyncViewId";
        public static string ReachApiUri => "ReachApiUri";
        public static string ReachApiKey => "ReachApiKey";
        /// <summary>
        /// API paths start with '/' because ApiUri has its trailing slash trimmed before they are
        /// joined.
        /// </summary>
        public static string SubscriptionsEndpoint => "/api/v1/subscriptions/current";
        public static string NewsEndpoint => "/api/v1/news";
        public static string NewsEditorEndpoint => "/api/v1/editor/news/";
        public static string ChannelsEndpoint => "/api/v1/subscriptions/current/channels";
        public static string CondenseSource => "Noticeboard";
        public static string ReachContextParam => "NBShowItemFS=1";
        public static string BannerInfoImageType => "image";
    }
}
