/*
 * Runs the sync library end to end against the in-memory news app API and checks what reached the
 * app: posts per group, banners, stored post ids and user subscriptions. AppFixture starts the
 * server once for the class, points environment variables at it and at a temp item file, and
 * builds an enabled and a disabled Program over the same mappings. The tests share that server
 * state and item file, so each notice test uses its own notice id. Test parallelization is off for
 * the assembly, and the setup is held in process-wide environment variables. StoredIds parses a
 * notice's ExternalID as a map from group id to post id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AppApi;
using static NoticeboardReachSyncEngine.Tests.AppFixture;
using Example;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NoticeboardReachSyncEngine.Model;
using NoticeboardReachSyncEngine.Model.NoticeboardModel;
using NoticeboardReachSyncEngine.Model.ReachModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NoticeboardReachSyncEngine.Tests
{
    /// <summary>
    /// stubs/AppApi on a free loopback port with this seed, and the library joined by the example
    /// over a configuration that maps noticeboard channels 1, 2 and 3 to groups G1, G2 and G3.
    /// </summary>
    public sealed class AppFixture : IAsyncLifetime
    {
        /// <summary>
        /// These are the group ids that channels 1, 2 and 3 map to; StoredIds keys are compared
        /// with these strings.
        /// </summary>
        public const string G1 = "a0000000-0000-0000-0000-000000000001";
        public const string G2 = "a0000000-0000-0000-0000-000000000002";
        public const string G3 = "a0000000-0000-0000-0000-000000000003";
        /// <summary>
        /// This must equal reachSubscriptionSyncViewId in the configuration, or a subscription
        /// request is ignored.
        /// </summary>
        public const string ViewId = "view-1";

        /// <summary>
        /// Channel ...09 exists in the app but in no mapping. user-1 starts subscribed to it and to
        /// Beta, so the subscription tests can tell kept entries from replaced ones.
        /// </summary>
        private const string Seed = """
            {
              "apiKey": "test-key",
              "defaultLanguage": "da",
              "channels": [
                { "id": "c0000000-0000-0000-0000-000000000001", "name": "Alpha" },
                { "id": "c0000000-0000-0000-0000-000000000002", "name": "Beta" },
                { "id": "c0000000-0000-0000-0000-000000000003", "name": "Gamma" },
                { "id": "c0000000-0000-0000-0000-000000000009", "name": "Unmapped" }
              ],
              "users": [
                {
                  "upn": "user@intranet.test", "id": "user-1", "displayName": "Test User",
                  "channels": [
                    { "id": "c0000000-0000-0000-0000-000000000009", "name": "Unmapped", "sendNotifications": false, "isPinnedToNavigation": false },
                    { "id": "c0000000-0000-0000-0000-000000000002", "name": "Beta", "sendNotifications": true, "isPinnedToNavigation": true }
                  ]
                }
              ]
            }
            """;

        public WebApplication App { get; private set; }
        public AppApiState State { get; private set; }
        public Program Engine { get; private set; }
        public Program DisabledEngine { get; private set; }
        /// <summary>
        /// Stored banner bytes are compared with this array.
        /// </summary>
        public byte[] Image { get; } = { 137, 80, 78, 71, 1, 2, 3 };
        /// <summary>
        /// This is the file URL of the banner written in InitializeAsync, given to every notice as
        /// its ImageUrl.
        /// </summary>
        public string ImageUrl { get; private set; }

        public async Task InitializeAsync()
        {
            (App, State) = await AppApiServer.StartAsync("http://127.0.0.1:0", JObject.Parse(Seed));
            var folder = Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("ReachApiUri", App.Urls.First());
            // This must equal the seed's apiKey, or the server answers every call with 401.
            Environment.SetEnvironmentVariable("ReachApiKey", "test-key");
            // Every WizdomContainer opened by the tests and the library reads and writes this one
            // file.
            Environment.SetEnvironmentVariable("NB_ItemFile", Path.Combine(folder, "nb_items.json"));
            var imageFile = Path.Combine(folder, "banner.png");
            File.WriteAllBytes(imageFile, Image);
            ImageUrl = new Uri(imageFile).AbsoluteUri;

            // Channels 1 to 3 are mapped and the Unmapped channel is not.
            var mappings = ConfigurationRulesTests.Mapping("1", "c0000000-0000-0000-0000-000000000001", G1)
                + ConfigurationRulesTests.Mapping("2", "c0000000-0000-0000-0000-000000000002", G2)
                + ConfigurationRulesTests.Mapping("3", "c0000000-0000-0000-0000-000000000003", G3)
                + $"<displayURL>http://intranet.test/noticeboard</displayURL><reachSubscriptionSyncViewId>{ViewId}</reachSubscriptionSyncViewId>";
            // The two instances share the server, the item file and the mappings; only the enabled
            // flag differs.
            Engine = new Program(ConfigurationRulesTests.WriteConfig("<enabled>True</enabled>" + mappings));
            DisabledEngine = new Program(ConfigurationRulesTests.WriteConfig("<enabled>False</enabled>" + mappings));
        }

        public async Task DisposeAsync()
        {
            await App.DisposeAsync();
        }
    }

    /// <summary>
    /// One AppFixture, and with it one server state, is shared by every test in this class.
    /// </summary>
    public class JobTests : IClassFixture<AppFixture>
    {
        private readonly AppFixture _app;

        public JobTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// A notice in the given noticeboard channels, with the ExternalID its NB_Item row holds,
        /// as the host hands it to the library.
        /// </summary>
        private async Task<NoticeboardNews> Notice(int id, params int[] channels)
        {
            var notice = new NoticeboardNews
            {
                Id = id,
                Heading = "Notice " + id,
                Start = DateTimeOffset.Now,
                End = DateTimeOffset.Now.AddDays(1),
                Author = new Principal { DisplayName = "Author", LoginName = "author@intranet.test" },
                Channels = channels,
                ImageUrl = _app.ImageUrl
            };
            // Loading the ExternalID lets update and delete see the post ids that earlier jobs
            // stored for the same notice id.
            await Program.LoadExternalId(notice);
            return notice;
        }

        private static Dictionary<string, string> StoredIds(int noticeId)
        {
            // For example, after posting notice 1 to channels 1 and 2 this gives { G1: post id,
            // G2: post id }.
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(Program.ReadExternalId(noticeId));
        }

        private List<string> ChannelNames(string postId)
        {
            // These are the channel names inside the post body the library sent, as the server
            // stored it.
            return _app.State.Posts[postId]["Channels"].Select(c => (string)c["Name"]).ToList();
        }

        private List<ChannelSubscription> Subscriptions()
        {
            // Reads user-1's current subscriptions from server state, as last written by the
            // library.
            return _app.State.FindUser("id", "user-1")["channels"].ToObject<List<ChannelSubscription>>();
        }

        [Fact]
        public async Task PostCreatesOnePostPerGroupWithBannerAndStoresTheirIds()
        {
            // Channels 1 and 2 map to G1 and G2, so one post per group is created, each naming
            // only its own channel and each with the banner uploaded.
            var posts = await _app.Engine.News.PostNoticeboardItemWithReach(await Notice(1, 1, 2));

            Assert.Equal(2, posts.Count);
            var ids = StoredIds(1);
            Assert.Equal(new[] { G1, G2 }, ids.Keys.OrderBy(k => k));
            Assert.Equal(new[] { "Alpha" }, ChannelNames(ids[G1]));
            Assert.Equal(new[] { "Beta" }, ChannelNames(ids[G2]));
            Assert.All(ids.Values, id => Assert.Equal(_app.Image, _app.State.Banners[id].Bytes));
        }

        [Fact]
        public async Task UpdateKeepsDropsAndCreatesGroupPosts()
        {
            await _app.Engine.News.PostNoticeboardItemWithReach(await Notice(2, 1, 2));
            var before = StoredIds(2);

            var channels = _app.State.Seed["channels"];
            // With an error object in place of the channel list the update fails. The list is
            // restored before asserting, so later tests see it again.
            _app.State.Seed["channels"] = new JObject { ["error"] = "unavailable" };
            var failedUpdate = await _app.Engine.News.UpdateNoticeboardItemWithReach(await Notice(2, 1, 2));
            _app.State.Seed["channels"] = channels;
            // A failed update returns null, keeps the stored ids and leaves both posts in the app.
            Assert.Null(failedUpdate);
            Assert.Equal(before, StoredIds(2));
            Assert.All(before.Values, id => Assert.True(_app.State.Posts.ContainsKey(id)));

            // Moving from channels {1, 2} to {1, 3} keeps the G1 post under the same id, deletes
            // the G2 post and creates a G3 post for Gamma.
            var posts = await _app.Engine.News.UpdateNoticeboardItemWithReach(await Notice(2, 1, 3));

            Assert.Equal(2, posts.Count);
            var after = StoredIds(2);
            Assert.Equal(new[] { G1, G3 }, after.Keys.OrderBy(k => k));
            Assert.Equal(before[G1], after[G1]);
            Assert.False(_app.State.Posts.ContainsKey(before[G2]));
            Assert.Equal(new[] { "Gamma" }, ChannelNames(after[G3]));
        }

        [Fact]
        public async Task UpdateOutOfEveryMappingDeletesThePostsAndMovingBackCreatesThemAgain()
        {
            await _app.Engine.News.PostNoticeboardItemWithReach(await Notice(8, 1));
            var before = StoredIds(8);

            // Channel 9 maps to no group, so the update returns null and deletes the G1 post.
            Assert.Null(await _app.Engine.News.UpdateNoticeboardItemWithReach(await Notice(8, 9)));
            Assert.False(_app.State.Posts.ContainsKey(before[G1]));

            // Moving back to channel 1 creates a G1 post again, and its new id is stored.
            Assert.Single(await _app.Engine.News.UpdateNoticeboardItemWithReach(await Notice(8, 1)));
            Assert.True(_app.State.Posts.ContainsKey(StoredIds(8)[G1]));
        }

        [Fact]
        public async Task DeleteRemovesEveryPostOfTheNotice()
        {
            await _app.Engine.News.PostNoticeboardItemWithReach(await Notice(3, 1, 2));

            // StoredIds must still parse after the delete; each id it lists must be gone from the
            // app.
            Assert.True(await _app.Engine.News.DeleteNoticeboardItemWithReach(await Notice(3, 1, 2)));

            Assert.All(StoredIds(3).Values, id => Assert.False(_app.State.Posts.ContainsKey(id)));
        }

        [Fact]
        public async Task SubscribeKeepsUnmappedChannelsAndReplacesMappedOnes()
        {
            // Targets 1 and 3: Unmapped is kept in first place, Beta (mapped channel 2) is
            // dropped, and Alpha and Gamma are appended, pinned and with notifications on.
            var request = new NoticeboardChannelSubscriptionConfig { ViewId = ViewId, UserUpn = "user@intranet.test", TargetedNoticeboardChannelIds = new List<int> { 1, 3 } };

            Assert.True(await _app.Engine.Subscriptions.UpdateReachSubscriptions(request));

            var subscriptions = Subscriptions();
            Assert.Equal(new[] { "Unmapped", "Alpha", "Gamma" }, subscriptions.Select(s => s.Name));
            Assert.All(subscriptions.Skip(1), s => Assert.True(s.IsPinnedToNavigation && s.SendNotifications));
        }

        [Fact]
        public async Task ChannelsAreTheAppsChannels()
        {
            // All of the app's channels come back in the app's order, including the one no mapping
            // uses.
            var channels = await _app.Engine.Configuration.ReadReachChannels();

            Assert.Equal(new[] { "Alpha", "Beta", "Gamma", "Unmapped" }, channels.Select(c => c.Name));
        }

        [Fact]
        public async Task DisabledSyncLeavesTheAppUnchanged()
        {
            // Notice 4 is posted by the enabled engine first, so the disabled delete below has a
            // real post it could remove.
            await _app.Engine.News.PostNoticeboardItemWithReach(await Notice(4, 1));
            var posts = _app.State.Posts.Keys.ToList();
            var subscriptions = JsonConvert.SerializeObject(Subscriptions());
            var request = new NoticeboardChannelSubscriptionConfig { ViewId = ViewId, UserUpn = "user@intranet.test", TargetedNoticeboardChannelIds = new List<int> { 2 } };

            // When disabled, post gives null and delete and subscribe give false; the post keys
            // and user-1's subscriptions stay as they were.
            Assert.Null(await _app.DisabledEngine.News.PostNoticeboardItemWithReach(await Notice(5, 1)));
            Assert.False(await _app.DisabledEngine.News.DeleteNoticeboardItemWithReach(await Notice(4, 1)));
            Assert.False(await _app.DisabledEngine.Subscriptions.UpdateReachSubscriptions(request));

            Assert.Equal(posts, _app.State.Posts.Keys.ToList());
            Assert.Equal(subscriptions, JsonConvert.SerializeObject(Subscriptions()));
        }

        [Fact]
        public async Task SubscriptionFromAnotherViewIsIgnored()
        {
            var subscriptions = JsonConvert.SerializeObject(Subscriptions());
            var request = new NoticeboardChannelSubscriptionConfig { ViewId = "another-view", UserUpn = "user@intranet.test", TargetedNoticeboardChannelIds = new List<int> { 2 } };

            // A request from a view other than the configured one returns false and leaves the
            // subscriptions unchanged.
            Assert.False(await _app.Engine.Subscriptions.UpdateReachSubscriptions(request));

            Assert.Equal(subscriptions, JsonConvert.SerializeObject(Subscriptions()));
        }

        [Fact]
        public async Task NoticeInUnmappedChannelsCreatesNothing()
        {
            var posts = _app.State.Posts.Count;

            // Channel 9 maps to no group, so posting gives null and the post count stays the same.
            Assert.Null(await _app.Engine.News.PostNoticeboardItemWithReach(await Notice(6, 9)));

            Assert.Equal(posts, _app.State.Posts.Count);
        }

        [Fact]
        public async Task NeverSyncedNoticeHasNothingToDeleteAndIsCreatedOnUpdate()
        {
            // Notice 7 has never been synced, so delete returns false. The update then creates
            // posts for both groups, as a first post would.
            Assert.False(await _app.Engine.News.DeleteNoticeboardItemWithReach(await Notice(7, 1, 2)));

            var posts = await _app.Engine.News.UpdateNoticeboardItemWithReach(await Notice(7, 1, 2));

            Assert.Equal(2, posts.Count);
            Assert.All(StoredIds(7).Values, id => Assert.True(_app.State.Posts.ContainsKey(id)));
        }
    }
}
