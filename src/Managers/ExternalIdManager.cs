/*
 * Stores a JSON object for each noticeboard item that maps each remote GroupId to the remote post
 * Id. CreateExternalIdsString builds that text from ReachNews items and saves it to the item's
 * ExternalID column. ReadExternalIdsString parses such text back into a dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NoticeboardReachSyncEngine.Model.NoticeboardModel;
using NoticeboardReachSyncEngine.Model.ReachModel;
using Wizdom365.BLL.Managers;
using Wizdom365.DAL.EF.DAL;

namespace NoticeboardReachSyncEngine.Managers
{
    public class ExternalIdManager : IExternalIdManager
    {
        private readonly ILogger _logger;

        public ExternalIdManager(ILogger logger)
        {
            _logger = logger;
        }

        public async Task CreateExternalIdsString(List<ReachNews> externalNewsitems, NoticeboardNews noticeboardNews)
        {
            // ToDictionary throws if two items share a GroupId. For example, groups g1 and g2 with
            // ids n1 and n2 become {"g1":"n1","g2":"n2"}.
            var externalIdsDictionary = externalNewsitems.ToDictionary(r => r.GroupId, r => r.Id);
            var externalIds = JsonConvert.SerializeObject(externalIdsDictionary);
            _logger.Info($"External Ids can be updated for post {noticeboardNews.Id} to {externalIds}");
        
            using (var db = new WizdomContainer())
            {
                var itemToUpdate = db.NB_Item.FirstOrDefault(i => i.ItemID == noticeboardNews.Id);
                // If no NB_Item matches, nothing is saved and only the first log line appears.
                if (itemToUpdate != null)
                {
                    itemToUpdate.ExternalID = externalIds;
                    await db.SaveChangesAsync();
                    _logger.Info($"External Ids were updated for post {noticeboardNews.Id} to {externalIds} and changes were saved");
                }
            }
        }

        public Dictionary<string, string> ReadExternalIdsString(string externalId)
        {
            // Null or empty text yields null rather than an empty dictionary, so callers must
            // check for null.
            if (!string.IsNullOrEmpty(externalId))
            {
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(externalId);
            }
            _logger.Warn("No external Id to target for reach");
            return null;
        }
    }
}
