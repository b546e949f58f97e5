/*
 * Checks how the configuration manager reads the ReachMobileApp section: channel mappings, the
 * enabled flag and the display URL. Each case writes its XML into a new temp file and builds a
 * manager over it with no HTTP client. WriteConfig and Mapping are also used by JobTests to build
 * the full configuration.
 */
using System;
using System.IO;
using NoticeboardReachSyncEngine.Managers;
using Wizdom365.BLL.Managers;
using Xunit;

namespace NoticeboardReachSyncEngine.Tests
{
    public class ConfigurationRulesTests
    {
        /// <summary>
        /// Writes a host configuration whose ReachMobileApp element holds inner.
        /// </summary>
        public static string WriteConfig(string inner)
        {
            // Each call makes a new temp file, so the cases never share configuration.
            var path = Path.GetTempFileName();
            File.WriteAllText(path, $"<Config><Noticeboard><ReachMobileApp>{inner}</ReachMobileApp></Noticeboard></Config>");
            return path;
        }

        /// <summary>
        /// Builds one mappings element that pairs a noticeboard channel id with a channel id and a
        /// group id. Several elements are concatenated to map several channels.
        /// </summary>
        public static string Mapping(string noticeboardChannelId, string channelId, string groupId)
        {
            return $"<mappings><wizdom><channelId>{noticeboardChannelId}</channelId></wizdom><reach><channelId>{channelId}</channelId><groupId>{groupId}</groupId></reach></mappings>";
        }

        private static ReachConfigurationManager Manager(string inner)
        {
            return new ReachConfigurationManager(new ConsoleLogger(), new ConfigurationManager(WriteConfig(inner)), new AppSettingsManager(), null);
        }

        [Fact]
        public void ChannelMappingsKeepOnlyAskedChannelsAndThrowOnNonNumericIds()
        {
            var channel = Guid.NewGuid();
            var group = Guid.NewGuid();
            var manager = Manager(Mapping("1", Guid.NewGuid().ToString(), Guid.NewGuid().ToString()) + Mapping("2", channel.ToString(), group.ToString()));

            // Channel 1 is not asked for and 3 has no mapping, so only channel 2's mapping comes
            // back, with its ids parsed into Guids.
            var mapping = Assert.Single(manager.ReadChannelMappings(new[] { 2, 3 }));
            Assert.Equal(2, mapping.WizdomMapping.ChannelId);
            Assert.Equal(channel, mapping.ReachMapping.ChannelId);
            Assert.Equal(group, mapping.ReachMapping.GroupId);

            // A non-numeric noticeboard channel id throws FormatException rather than being
            // skipped.
            var broken = Manager(Mapping("two", channel.ToString(), group.ToString()));
            Assert.Throws<FormatException>(() => broken.ReadChannelMappings(new[] { 2 }));
        }

        /// <summary>
        /// True enables sync; 1 and an absent element both read as disabled.
        /// </summary>
        [Theory]
        [InlineData("<enabled>True</enabled>", true)]
        [InlineData("<enabled>1</enabled>", false)]
        [InlineData("", false)]
        public void SyncEngineIsEnabledOnlyByTrue(string inner, bool expected)
        {
            Assert.Equal(expected, Manager(inner).ReadSyncEngineEnabled());
        }

        /// <summary>
        /// A trailing slash is removed, and an absent element gives an empty string rather than
        /// null.
        /// </summary>
        [Theory]
        [InlineData("<displayURL>http://intranet.test/noticeboard/</displayURL>", "http://intranet.test/noticeboard")]
        [InlineData("", "")]
        public void DisplayUrlLosesTrailingSlashAndIsEmptyWhenAbsent(string inner, string expected)
        {
            Assert.Equal(expected, Manager(inner).ReadDisplayUrlFromConfig());
        }
    }
}
