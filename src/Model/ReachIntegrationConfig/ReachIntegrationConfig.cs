/*
 * XmlSerializer classes for the ReachMobileApp configuration element: an enabled flag, a display
 * URL and repeated mappings. Each mapping pairs a reach channelId and groupId with a wizdom
 * channelId. ReachConfigurationManager builds Mappings objects from the same element names through
 * XPath.
 */
using System.Xml.Serialization;

namespace NoticeboardReachSyncEngine.Model.ReachIntegrationConfig
{
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "ReachMobileApp")]
    public class ReachIntegrationConfig
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "enabled")]
        public string Enabled { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "displayURL")]
        public string DisplayURL { get; set; }
        /// <summary>
        /// XmlElement on an array makes each mappings element a direct child of the root, with no
        /// wrapping element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "mappings")]
        public Mappings[] Mappings { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "mappings")]
    public class Mappings
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "reach")]
        public ReachMapping ReachMapping { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "wizdom")]
        public WizdomMapping WizdomMapping { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "reach")]
    public class ReachMapping
    {
        /// <summary>
        /// Must hold valid Guid text, both here and when parsed by the XPath readers.
        /// </summary>
        [XmlElement(ElementName = "channelId")]
        public System.Guid ChannelId { get; set; }
        [XmlElement(ElementName = "groupId")]
        public System.Guid GroupId { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "wizdom")]
    public class WizdomMapping
    {
        [XmlElement(ElementName = "channelId")]
        public int ChannelId { get; set; }
    }
}
