/*
 * Turns a noticeboard news item into Reach news posts, one per Reach group its channels map to,
 * and creates, updates or deletes them through the authenticated Reach client. Create and update
 * both go through SendNoticeboardPostToReach, which converts the notice with
 * ConvertNoticeboardToReachNewsPosts and SetMappedReachNewsTarget. It then POSTs new posts or PUTs
 * existing ones, whose Reach ids come from the notice's external id string keyed by group id.
 * While mapping, posts for groups the notice no longer maps to are deleted. Deletes go to the news
 * editor endpoint with the post id appended, and a rejected delete is only logged.
 */
using Wizdom365.BLL.Managers;
using NoticeboardReachSyncEngine.Managers.Interfaces;
using NoticeboardReachSyncEngine.Utility.Interfaces;
using NoticeboardReachSyncEngine.Model.NoticeboardModel;
using NoticeboardReachSyncEngine.Model.ReachIntegrationConfig;
using NoticeboardReachSyncEngine.Model.ReachModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using Newtonsoft.Json;
using System.Net.Http.Headers;
using Channel = NoticeboardReachSyncEngine.Model.ReachModel.Channel;

namespace NoticeboardReachSyncEngine.Managers
{
    public class ReachPostSyncManager : IReachPostSyncManager
    {
        private readonly ILogger _logger;
        private readonly IReachConfigurationManager _configurationManager;
        private readonly IReachLanguageManager _languageManager;
        private readonly IExternalIdManager _externalIdManager;
        private readonly IReachImageSyncManager _imageSyncManager;
        private readonly IReachAuthenticatedHttpClient _reachClient;

        public ReachPostSyncManager(ILogger logger,
            IReachConfigurationManager configurationManager,
            IReachLanguageManager languageManager,
            IExternalIdManager externalIdManager,
            IReachImageSyncManager imageSyncManager,
            IReachAuthenticatedHttpClient reachClient)
        {
            _logger = logger;
            _configurationManager = configurationManager;
            _languageManager = languageManager;
            _externalIdManager = externalIdManager;
            _imageSyncManager = imageSyncManager;
            _reachClient = reachClient;
        }

        /// <summary>
        /// Unlike the update and delete methods, this does not read the sync-enabled setting; it
        /// only requires a configured API URI and returns null without one.
        /// </summary>
        public async Task<List<ReachNews>> PostReachItemSynced(NoticeboardNews post)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(_configurationManager.ApiUri))
                {
                    return null;
                }

                return await SendNoticeboardPostToReach(post, false);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Returns null when sync is off or no API URI is set, and otherwise whatever the shared
        /// send path produces.
        /// </summary>
        public async Task<List<ReachNews>> UpdateReachItemSynced(NoticeboardNews post)
        {
            try
            {
                _logger.Info($"Reach sync engine is about to sync news PUT.");
                var syncEnabled = _configurationManager.ReadSyncEngineEnabled();
                if (!syncEnabled)
                {
                    return null;
                }

                if (string.IsNullOrWhiteSpace(_configurationManager.ApiUri))
                {
                    return null;
                }

                return await SendNoticeboardPostToReach(post, true);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Each value of the id dictionary read from the notice is a Reach post id; the keys (group
        /// ids) are not used here.
        /// </summary>
        public async Task<bool> DeleteReachItemSynced(NoticeboardNews post)
        {
            try
            {
                _logger.Info($"Reach sync engine is about to sync news DELETE.");
                var syncEnabled = _configurationManager.ReadSyncEngineEnabled();
                if (!syncEnabled)
                {
                    return false;
                }

                if (string.IsNullOrWhiteSpace(_configurationManager.ApiUri))
                {
                    return false;
                }

                Dictionary<string, string> ids;
                if (!string.IsNullOrEmpty(post.ExternalId))
                {
                    ids = _externalIdManager.ReadExternalIdsString(post.ExternalId);
                }
                else
                {
                    _logger.Warn($"No external Id to target for reach");
                    return false;
                }
                // The endpoint is the base for each delete; DeleteReachItem appends the post id to
                // it.
                var url = _configurationManager.ApiUri + Constants.NewsEditorEndpoint;
                var token = _configurationManager.ReadReachApiKey();
                foreach (var item in ids)
                {
                    await DeleteReachItem(token, url, item.Value);
                }
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Sends one delete per value. An empty dictionary only logs and sends nothing. Individual
        /// failures are warnings, so this does not report which deletes succeeded.
        /// </summary>
        public async Task DeleteExternalIds(Dictionary<string, string> externalIds)
        {
            if (!externalIds.Any())
            {
                _logger.Info($"ReachIntegration no externalIds to delete");
            }

            var url = _configurationManager.ApiUri + Constants.NewsEditorEndpoint;
            var token = _configurationManager.ReadReachApiKey();
            foreach (var item in externalIds)
            {
                await DeleteReachItem(token, url, item.Value);
            }
        }

        /// <summary>
        /// Builds one ReachNews per group, each carrying the channels of that group. Returns null
        /// rather than an empty list when no group maps. A failure is thrown, so that an update
        /// does not take it for "no group maps" and delete the notice's posts.
        /// </summary>
        private async Task<List<ReachNews>> ConvertNoticeboardToReachNewsPosts(NoticeboardNews noticeboardPost)
        {
            try
            {
                // The language code and the external URL are computed once and shared by every
                // group's post.
                var languageCode = await _languageManager.GetReachDefaultLanguage();
                // For notice Id 42 this gives the configured display URL followed by "?newsId=42&"
                // and the Reach context parameter.
                var externalUrl = string.Format("{0}?newsId={1}&{2}", _configurationManager.ReadDisplayUrlFromConfig(), noticeboardPost.Id, Constants.ReachContextParam);
                // Besides building the groups, this deletes the Reach posts of groups that are no
                // longer mapped, so that happens before anything is sent. On a first create the
                // external id string is empty and nothing is deleted.
                var channelMappings = await SetMappedReachNewsTarget(noticeboardPost.Channels, noticeboardPost.ExternalId);
                // Starts as an empty banner, so the ImageId check below leaves BannerInfo unset
                // when the notice has no image.
                var banner = new BannerInfo();
                if (!string.IsNullOrEmpty(noticeboardPost.ImageUrl))
                {
                    // One banner object is generated and attached to every group's post.
                    banner = _imageSyncManager.GenerateBannerInfoForReachPost();
                }
                var output = new List<ReachNews>();
                // channelMappings is null when no group maps, which gives the null result below.
                if (channelMappings != null)
                {
                    foreach (var groupMapping in channelMappings)
                    {
                        var reachItem = new ReachNews(noticeboardPost, languageCode, externalUrl);
                        reachItem.Channels = groupMapping.Value;
                        // The group id is stored as Guid.ToString() text, the same form used as
                        // the key when stored ids are matched on update.
                        reachItem.GroupId = groupMapping.Key.ToString();
                        if (!string.IsNullOrEmpty(banner.ImageId))
                        {
                            reachItem.BannerInfo = banner;
                        }
                        output.Add(reachItem);
                    }
                }
                if (output.Any())
                {
                    return output;
                }
                else
                {
                    _logger.Info($"Could not convert any reach posts to sync with current post {noticeboardPost.Id}");
                    return null;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Groups the Reach channels mapped from the notice's channels by Reach group id, dropping
        /// duplicates within a group. Mappings to channels not found in Reach are skipped. Null
        /// means no group maps; a failure, such as an unreadable channel list, is thrown.
        /// </summary>
        private async Task<Dictionary<Guid, List<Channel>>> SetMappedReachNewsTarget(IEnumerable<int> channels, string externalIds)
        {
            try
            {
                // An empty Reach channel list counts as "no group maps", so an update then deletes
                // all of the notice's Reach posts instead of throwing.
                var reachChannels = await _configurationManager.ReadReachChannels();
                if (!reachChannels.Any())
                {
                    return null;
                }

                // The same holds when none of the notice's channels have a mapping configured.
                var mappings = _configurationManager.ReadChannelMappings(channels).ToList();
                if (!mappings.Any())
                {
                    return null;
                }

                // Compared against the configured mappings rather than against the channels found
                // below, so a group whose mapped channels are all missing from Reach keeps its
                // existing post but gets no new one.
                await DeleteExcessExternalIds(externalIds, mappings);
                var output = new Dictionary<Guid, List<Channel>>();
                foreach (var mapping in mappings)
                {
                    // Mappings whose channel id is not in Reach's channel list are skipped.
                    var channel = reachChannels.FirstOrDefault(c => c.Id == mapping.ReachMapping.ChannelId);
                    if (channel != null)
                    {
                        if (output.ContainsKey(mapping.ReachMapping.GroupId))
                        {
                            // Drops repeats within a group. For example, mappings A→(G1,c1),
                            // B→(G1,c1) and C→(G2,c2) give {G1:[c1], G2:[c2]}.
                            if (!output[mapping.ReachMapping.GroupId].Contains(channel))
                            {
                                output[mapping.ReachMapping.GroupId].Add(channel);
                            }
                        }
                        else
                        {
                            output.Add(mapping.ReachMapping.GroupId, new List<Channel> { channel });
                        }
                    }
                }

                if (output.Count > 0)
                {
                    // Count here is the number of groups, not channels.
                    _logger.Info($"there is {output.Count} reach channels that map onto the noticeboard post channels");
                    return output;
                }

                return null;

            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                throw;
            }
        }

        private async Task<List<ReachNews>> SendNoticeboardPostToReach(NoticeboardNews post, bool isUpdate)
        {
            try
            {
                // A failure in conversion is thrown and lands in this method's catch, which
                // returns null without deleting anything.
                var newsPosts = await ConvertNoticeboardToReachNewsPosts(post);
                var outputPosts = new List<ReachNews>();
                // Null means no group maps: a create only warns, while an update removes
                // everything already synced.
                if (newsPosts == null)
                {
                    if (!isUpdate)
                    {
                        _logger.Warn($"no reach posts were possible for noticeboard post {post.Id}, no sync will occur");
                    }
                    else
                    {
                        // An update whose notice no longer maps to any group deletes all of its
                        // Reach posts and clears their stored ids, so a later update creates anew.
                        await DeleteExcessExternalIds(post.ExternalId);
                        // Passing an empty list rebuilds the notice's id string from no posts,
                        // clearing the stored ids.
                        await _externalIdManager.CreateExternalIdsString(new List<ReachNews>(), post);
                        _logger.Info($"All posts were unlinked from noticeboard post {post.Id}, and subsequently deleted");
                    }
                    return null;
                }

                _logger.Info($"The noticeboard post {post.Id} results in {newsPosts.Count} Reach posts");
                Dictionary<string, string> idDict = null;
                if (isUpdate)
                {
                    // A missing id string becomes an empty dictionary, so every group then takes
                    // the create branch below.
                    idDict = _externalIdManager.ReadExternalIdsString(post.ExternalId) ?? new Dictionary<string, string>();
                }
                foreach (var reachPost in newsPosts)
                {
                    // An update with no stored ids (never synced) creates every group's post, as
                    // for a group new to the mapping.
                    if (isUpdate == true)
                    {
                        if (idDict != null)
                        {
                            // A matching group key reuses the stored Reach post id, so the PUT
                            // below targets that post.
                            if (idDict.ContainsKey(reachPost.GroupId))
                            {
                                reachPost.Id = idDict[reachPost.GroupId];
                            }
                            else
                            {
                                //we need to create this new post, and then just move on
                                var newcontent = new StringContent(JsonConvert.SerializeObject(reachPost));
                                newcontent.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
                                // A group new to the mapping is POSTed as a new post, and continue
                                // skips the PUT for it.
                                outputPosts.Add(await AddOrUpdateNews(false, _configurationManager.ApiUri + Constants.NewsEndpoint, newcontent));
                                continue;
                            }
                        }
                    }

                    var content = new StringContent(JsonConvert.SerializeObject(reachPost));
                    content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");

                    // On update, a post with id X is sent to the API URI, the news editor endpoint
                    // and X, followed by "?createLease=true"; on create, all posts go to the news
                    // endpoint.
                    var url = isUpdate ? _configurationManager.ApiUri + Constants.NewsEditorEndpoint + reachPost.Id + "?createLease=true" : _configurationManager.ApiUri + Constants.NewsEndpoint;
                    // AddOrUpdateNews returns null on failure, so the list can hold nulls
                    // alongside the posts Reach returned.
                    outputPosts.Add(await AddOrUpdateNews(isUpdate, url, content));
                }
                if (outputPosts.Any())
                {
                    _logger.Info($"noticeboard post {post.Id} has just sent off {outputPosts.Count} to reach");
                    return outputPosts;
                }
                else
                {
                    _logger.Info($"no reach posts were possible for noticeboard post {post.Id}, no sync will occur");
                    return null;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Sends the content with PUT or POST and reads back the post Reach returns. An error
        /// status, like any other failure, yields null.
        /// </summary>
        private async Task<ReachNews> AddOrUpdateNews(bool isUpdate, string uri, HttpContent content)
        {
            try
            {
                HttpResponseMessage response;
                if (isUpdate)
                {
                    response = await _reachClient.PutHttpContent(uri, content);
                }
                else
                {
                    response = await _reachClient.PostHttpContent(uri, content);
                }
                // Disposes the response once its body has been read.
                using (response)
                {
                    response.EnsureSuccessStatusCode();
                    // The post Reach returns, not the one sent, is handed back, since it carries
                    // the id Reach assigned.
                    return JsonConvert.DeserializeObject<ReachNews>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Only a non-success status is caught here, as a warning; an exception from the client
        /// propagates to the caller.
        /// </summary>
        private async Task DeleteReachItem(string token, string uri, string targetId)
        {

            var response = await _reachClient.Delete(uri + targetId);
            if (!response.IsSuccessStatusCode)
            {
                _logger.Warn($"could not delete external reach post " + targetId);
            }
        }

        /// <summary>
        /// Deletes the stored posts whose group key matches no mapping's group id. Example: stored
        /// {G1:p1, G3:p3} with mappings for G1 and G2 deletes only p3. Keys are compared to
        /// Guid.ToString() text, the form written by the conversion above. Null mappings delete
        /// every stored post.
        /// </summary>
        private async Task DeleteExcessExternalIds(string externalIds, List<Mappings> channelMappings)
        {
            if (string.IsNullOrEmpty(externalIds))
            {
                return;
            }

            var idDict = _externalIdManager.ReadExternalIdsString(externalIds);
            var url = _configurationManager.ApiUri + Constants.NewsEditorEndpoint;
            var token = _configurationManager.ReadReachApiKey();
            if (channelMappings != null)
            {
                foreach (var externalId in idDict)
                {
                    //find idDict item in the list 
                    if (channelMappings.FindIndex(c => c.ReachMapping.GroupId.ToString() == externalId.Key) < 0)
                    {
                        //delete
                        await DeleteReachItem(token, url, externalId.Value);
                        continue;
                    }
                }
            }
            else
            {
                //just delete all external ids
                foreach (var item in idDict)
                {
                    await DeleteReachItem(token, url, item.Value);
                }
            }
        }
        /// <summary>
        /// Passes null mappings, so every post recorded in the id string is deleted.
        /// </summary>
        private async Task DeleteExcessExternalIds(string externalId)
        {
            await DeleteExcessExternalIds(externalId, null);

        }
    }
}
