/*
 * Coordinates creating, updating and deleting a noticeboard news item's Reach posts. Each public
 * method first reads the sync-enabled setting and returns null or false when it is off. Create and
 * update hand the notice to the post sync manager, then pass the returned posts and the notice to
 * the external id manager so their Reach ids are recorded, and send a banner image for each
 * returned post that carries one. Delete reads those recorded ids back and hands them to the post
 * sync manager. Failures are logged and turned into null or false rather than thrown.
 */
using Wizdom365.BLL.Managers;
using NoticeboardReachSyncEngine.Managers.Interfaces;
using NoticeboardReachSyncEngine.Model.NoticeboardModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NoticeboardReachSyncEngine.Managers
{
    public class NewsSyncManager : INewsSyncManager
    {
        private readonly ILogger _logger;
        private readonly IReachConfigurationManager _configurationManager;
        private readonly IReachPostSyncManager _reachPostSyncManager;
        private readonly IExternalIdManager _externalIdManager;
        private readonly IReachImageSyncManager _reachImageSyncManager;

        public NewsSyncManager(ILogger logger,
            IReachConfigurationManager configurationManager, 
            IReachPostSyncManager reachPostSyncManager,
            IExternalIdManager externalIdManager,
            IReachImageSyncManager reachImageSyncManager)
        {
            _logger = logger;
            _configurationManager = configurationManager;
            _externalIdManager = externalIdManager;
            _reachPostSyncManager = reachPostSyncManager;
            _reachImageSyncManager = reachImageSyncManager;
        }

        /// <summary>
        /// Returns the posts Reach sent back, or null when sync is off, nothing could be created,
        /// or any step failed.
        /// </summary>
        public async Task<List<Model.ReachModel.ReachNews>> PostNoticeboardItemWithReach(NoticeboardNews post)
        {
            try
            {
                _logger.Info($"Reach sync engine is about to sync news POST.");
                var syncEnabled = _configurationManager.ReadSyncEngineEnabled();
                if (!syncEnabled)
                {
                    return null;
                }

                // A null list from the post sync manager makes Any throw here, and the catch below
                // logs it and returns null.
                var ret = await _reachPostSyncManager.PostReachItemSynced(post);
                if (ret.Any())
                {
                    // Ids are recorded from the posts Reach returned rather than from the ones
                    // sent, because only the returned posts carry the ids Reach assigned.
                    await _externalIdManager.CreateExternalIdsString(ret, post);
                    foreach (var item in ret)
                    {
                        // The same notice image URL is sent for every post whose returned banner
                        // has an image id; posts without one get no image request.
                        if (item.BannerInfo != null && !string.IsNullOrEmpty(item.BannerInfo.ImageId))
                        {
                            await _reachImageSyncManager.SendBannerImageForReachPost(item, post.ImageUrl);
                        } 
                    }
                }
                return ret;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Follows the same steps as create, but goes through the update path, which PUTs posts
        /// already recorded on the notice and POSTs posts for newly mapped groups.
        /// </summary>
        public async Task<List<Model.ReachModel.ReachNews>> UpdateNoticeboardItemWithReach(NoticeboardNews post)
        {
            try
            {
                _logger.Info($"Reach sync engine is about to sync news PUT.");
                var syncEnabled = _configurationManager.ReadSyncEngineEnabled();
                if (!syncEnabled)
                {
                    return null;
                }

                // The update path reads the sync-enabled setting a second time before doing any
                // work.
                var ret = await _reachPostSyncManager.UpdateReachItemSynced(post);
                if (ret.Any())
                {
                    await _externalIdManager.CreateExternalIdsString(ret, post);
                    foreach (var item in ret)
                    {
                        if (item.BannerInfo != null && !string.IsNullOrEmpty(item.BannerInfo.ImageId))
                        {
                            await _reachImageSyncManager.SendBannerImageForReachPost(item, post.ImageUrl);
                        }
                    }
                }
                return ret;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// True means delete requests were sent for every recorded id; a delete that Reach rejects
        /// is only logged as a warning further down, so it still yields true.
        /// </summary>
        public async Task<bool> DeleteNoticeboardItemWithReach(NoticeboardNews post)
        {
            try
            {
                _logger.Info($"Reach sync engine is about to sync news DELETE.");
                var syncEnabled = _configurationManager.ReadSyncEngineEnabled();
                if (!syncEnabled)
                {
                    return false;
                }

                // The delete targets come only from the id string stored on the notice. A null or
                // empty result means nothing was ever synced, which is reported as false.
                var ids = _externalIdManager.ReadExternalIdsString(post.ExternalId);
                if (ids == null || !ids.Any())
                {
                    _logger.Info($"ReachIntegration no externalIds to delete");
                    return false;
                }

                await _reachPostSyncManager.DeleteExternalIds(ids);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                return false;
            }
        }
    }
}
