/*
 * Attaches a banner image to a remote news post. GenerateBannerInfoForReachPost gives the post a
 * new image id. SendBannerImageForReachPost later downloads the source image and uploads it to the
 * editor endpoint under the post Id and that image id, so the post needs both Id and BannerInfo
 * set first. Upload failures are only logged.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using NoticeboardReachSyncEngine.Managers.Interfaces;
using NoticeboardReachSyncEngine.Model.ReachModel;
using NoticeboardReachSyncEngine.Utility.Interfaces;
using Wizdom365.BLL.Managers;

namespace NoticeboardReachSyncEngine.Managers
{
    public class ReachImageSyncManager : IReachImageSyncManager
    {
        private readonly ILogger _logger;
        private readonly IReachConfigurationManager _configurationManager;
        private readonly IReachAuthenticatedHttpClient _reachAuthenticatedHttpClient;

        public ReachImageSyncManager(ILogger logger, IReachConfigurationManager configurationManager, IReachAuthenticatedHttpClient reachAuthenticatedHttpClient)
        {
            _logger = logger;
            _configurationManager = configurationManager;
            _reachAuthenticatedHttpClient = reachAuthenticatedHttpClient;
        }

        public async Task SendBannerImageForReachPost(ReachNews postToReceiveImage, string imageUrl)
        {
            // With no image URL there is nothing to upload, so the call returns quietly.
            if (string.IsNullOrEmpty(imageUrl))
            {
                return;
            }
            
            // For ApiUri "X", Id "42" and ImageId "abc", this builds
            // "X/api/v1/editor/news/42/images/abc/original". It runs outside the try, so a null
            // BannerInfo throws to the caller.
            var targetUrl = _configurationManager.ApiUri + Constants.NewsEditorEndpoint + postToReceiveImage.Id + "/images/" + postToReceiveImage.BannerInfo.ImageId + "/original";
            try
            {
                var image = await _reachAuthenticatedHttpClient.DownloadData(imageUrl);
                // The last path segment names the file, so "banner.png" gives file name
                // "banner.png" and form field name "banner".
                var imageName = imageUrl.Split('/').Last();
                var formData = new MultipartFormDataContent();
                formData.Add(new ByteArrayContent(image, 0, image.Length), imageName.Split('.').First(), imageName);
                var attachmentResponse = await _reachAuthenticatedHttpClient.PostFormContent(targetUrl, formData);
                // A non-success response is logged as a warning with its reason phrase and is not
                // thrown.
                if (!attachmentResponse.IsSuccessStatusCode)
                {
                    _logger.Warn(attachmentResponse.ReasonPhrase);
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Unable to attach image to reach post", e);
            }
        }

        /// <summary>
        /// Each call creates a new Guid, so calling it twice gives a post two different image ids.
        /// </summary>
        public BannerInfo GenerateBannerInfoForReachPost()
        {
            return new BannerInfo
            {
                ImageId = Guid.NewGuid().ToString(),
                Type = Constants.BannerInfoImageType
            };
        }
    }
}
