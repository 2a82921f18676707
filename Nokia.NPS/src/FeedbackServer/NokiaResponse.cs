/*
 * Models an XML reply whose root element is "response", for XmlSerializer.
 */
namespace Nokia.NPS.FeedbackServer
{
    using System.Xml.Serialization;

    [XmlRoot("response")]
    public class NokiaResponse
    {
        /// <summary>
        /// By default, each property maps to a child element with exactly its lowercase name.
        /// </summary>
        public string message { get; set; }
        public string status { get; set; }
        public string code { get; set; }
        public string rowId { get; set; }
    }
}
