using Newtonsoft.Json;

namespace Solritra
{
    /// <summary>
    /// An image or banner: src is its address; attachment carries a new picture as base64 on
    /// upload, or a banner's link.
    /// </summary>
    public class JsonImage
    {
        public int id { get; set; }
        public string src { get; set; }
        public string attachment { get; set; }
        public int position { get; set; }
        public string title { get; set; }
        /// <summary>
        /// The picked photo's bytes, kept on the device until they are sent as attachment.
        /// </summary>
        [JsonIgnore]
        public byte[] imageByte { get; set; }
    }
}
