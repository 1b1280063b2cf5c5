/*
 * Holds launcher settings deserialized from the JSON settings file by MainWindow.LoadSetting,
 * which reads only Ip and Port.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GarveRo
{
    public class Settings
    {
        // URL settings
        public string LinkSite { get; set; }
        public string LinkForum { get; set; }
        public string LinkDonate { get; set; }
        public string LinkLk { get; set; }
        public string LinkDs { get; set; }
        public string LinkInst { get; set; }
        public string LinkYt { get; set; }
        public string LinkTg { get; set; }
        public string LinkTt { get; set; }
        public string LinkSup { get; set; }
        public string LinkImgNews1 { get; set; }
        public string LinkImgNews2 { get; set; }
        public string LinkImgNews3 { get; set; }
        public string Ip { get; set; }
        /// <summary>
        /// Must be a JSON number; a quoted value fails deserialization under default options.
        /// </summary>
        public int Port { get; set; }
    }
}
