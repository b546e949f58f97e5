/*
 * Post shape for the remote news API. The parameterless constructor serves deserialization. The
 * other constructor builds an approved post that links to an external URL instead of carrying body
 * text, and leaves Id, GroupId, Channels and BannerInfo for the caller to set.
 */
using System;
using System.Collections.Generic;
using NoticeboardReachSyncEngine.Model.NoticeboardModel;

namespace NoticeboardReachSyncEngine.Model.ReachModel
{
    public class ReachNews
    {
        public string Id { get; set; }
        public string Source { get; set; }
        /// <summary>
        /// Keyed by language code, with the same code repeated in each Content.Language.
        /// </summary>
        public Dictionary<string, Content> Contents { get; set; }
        public string GroupId { get; set; }
        public Owner Owner { get; set; }
        public List<Channel> Channels { get; set; }
        public string Status { get; set; }
        public bool UseExternalContent { get; set; }
        public DateTime ExpiryDate { get; set; }
        public DateTime PublishingDate { get; set; }
        public BannerInfo BannerInfo { get; set; }

        public ReachNews()
        {            
        }

        public ReachNews(NoticeboardNews noticeboardPost, string languageCode,
            string externalUrl)
        {
            this.Source = Constants.CondenseSource;
            // For language "en" and a post headed "Lunch", Contents holds one entry "en" with
            // Title "Lunch" and the given ExternalUrl.
            this.Contents = new Dictionary<string, Content>
            {
                {
                    languageCode, new Content
                    {
                        Active = true,
                        ExternalUrl = externalUrl,
                        Title = noticeboardPost.Heading,
                        Language = languageCode
                    }
                }
            };
            this.Owner = new Owner
            {
                DisplayName = noticeboardPost.Author.DisplayName,
                UserPrincipalName = noticeboardPost.Author.LoginName,
            };
            this.Status = "approved";
            this.UseExternalContent = true;
            // Taking .DateTime drops the offset, so a Start of 09:00 at +02:00 becomes 09:00 with
            // no offset attached.
            this.PublishingDate = noticeboardPost.Start.DateTime;
            this.ExpiryDate = noticeboardPost.End.DateTime;
        }
    }
}
