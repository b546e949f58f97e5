/*
 * Joins the sync library's managers over console logging, environment-variable app settings and an
 * XML configuration file, then runs one command from the command line. The constructor builds one
 * logger, one app settings reader and one authenticated HTTP client, and hands them on to the
 * configuration, language, image, post, news and subscription managers. For notice commands, Main
 * reads the notice JSON and loads the ExternalID stored on its item row before calling the news
 * manager. It prints each result as indented JSON and, after a notice command, the ExternalID the
 * row holds once the job is done.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NoticeboardReachSyncEngine.Managers;
using NoticeboardReachSyncEngine.Model;
using NoticeboardReachSyncEngine.Model.NoticeboardModel;
using NoticeboardReachSyncEngine.Utility;
using Wizdom365.BLL.Managers;
using Wizdom365.DAL.EF.DAL;

namespace Example
{
    /// <summary>
    /// Does the intranet host's part: creates the library's classes over the host stand-ins, joins
    /// them as the host does, and runs one job.
    /// dotnet run --project example -- config.xml (post|update|delete notice.json | subscribe subscription.json | channels)
    /// </summary>
    public class Program
    {
        /// <summary>
        /// The tests call these on a fully joined instance, so they can drive jobs without going
        /// through Main.
        /// </summary>
        public NewsSyncManager News { get; }
        public SubscriptionSyncManager Subscriptions { get; }
        public ReachConfigurationManager Configuration { get; }

        public Program(string configFile)
        {
            // Construction order follows the constructor arguments: configuration comes before
            // language, images and posts, and posts, external ids and images come before the news
            // manager. The same client instance goes to the configuration, language, image, post
            // and subscription managers.
            var logger = new ConsoleLogger();
            var appSettings = new AppSettingsManager();
            var client = new ReachAuthenticatedHttpClient(logger, appSettings);
            Configuration = new ReachConfigurationManager(logger, new ConfigurationManager(configFile), appSettings, client);
            var language = new ReachLanguageManager(logger, new CacheManager(), Configuration, client);
            var externalIds = new ExternalIdManager(logger);
            var images = new ReachImageSyncManager(logger, Configuration, client);
            var posts = new ReachPostSyncManager(logger, Configuration, language, externalIds, images, client);
            News = new NewsSyncManager(logger, Configuration, posts, externalIds, images);
            Subscriptions = new SubscriptionSyncManager(logger, Configuration, client);
        }

        public static async Task Main(string[] args)
        {
            // args[0] is the configuration file and args[1] the command. Too few arguments throws
            // IndexOutOfRangeException before any job runs.
            var program = new Program(args[0]);
            // subscribe and channels need no notice and no item row, so they return before any
            // notice file is read.
            if (args[1] == "subscribe")
            {
                Print(await program.Subscriptions.UpdateReachSubscriptions(Read<NoticeboardChannelSubscriptionConfig>(args[2])));
                return;
            }
            if (args[1] == "channels")
            {
                Print(await program.Configuration.ReadReachChannels());
                return;
            }

            // An unknown command still reads the notice and creates its item row before the switch
            // throws.
            var notice = Read<NoticeboardNews>(args[2]);
            // The manager must see the ExternalID already stored for this notice; for a first job
            // on a notice it is null.
            await LoadExternalId(notice);
            switch (args[1])
            {
                case "post":
                    Print(await program.News.PostNoticeboardItemWithReach(notice));
                    break;
                case "update":
                    Print(await program.News.UpdateNoticeboardItemWithReach(notice));
                    break;
                case "delete":
                    Print(await program.News.DeleteNoticeboardItemWithReach(notice));
                    break;
                default:
                    throw new ArgumentException("Unknown command " + args[1]);
            }
            // This reads through a new context, so it shows what the job saved to the item file,
            // not the notice object in memory.
            Console.WriteLine("ExternalID: " + ReadExternalId(notice.Id));
        }

        /// <summary>
        /// As the host does before a job: makes sure the notice's NB_Item row exists and gives the
        /// notice the ExternalID stored on it.
        /// </summary>
        public static async Task LoadExternalId(NoticeboardNews notice)
        {
            // A missing row is created and saved at once, so a later ReadExternalId finds it.
            using (var db = new WizdomContainer())
            {
                var item = db.NB_Item.FirstOrDefault(i => i.ItemID == notice.Id);
                if (item == null)
                {
                    item = new NB_Item { ItemID = notice.Id };
                    db.NB_Item.Add(item);
                    await db.SaveChangesAsync();
                }
                notice.ExternalId = item.ExternalID;
            }
        }

        /// <summary>
        /// First throws InvalidOperationException when no row has itemId. Main calls this only
        /// after LoadExternalId has made sure the row exists.
        /// </summary>
        public static string ReadExternalId(int itemId)
        {
            using (var db = new WizdomContainer())
            {
                return db.NB_Item.First(i => i.ItemID == itemId).ExternalID;
            }
        }

        /// <summary>
        /// The whole file is deserialized as T; a missing file throws from File.ReadAllText.
        /// </summary>
        private static T Read<T>(string file)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(file));
        }

        private static void Print(object result)
        {
            // Bool and list results are printed alike, and a null result prints as null.
            Console.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented));
        }
    }
}
