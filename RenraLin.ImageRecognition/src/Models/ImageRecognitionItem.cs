/*
 * Holds the JSON payload GetResult posts: provider name, raw image bytes, file name, user token
 * and optional preferences.
 */
using System.Collections.Generic;

namespace RenraLin.ImageRecognition.Models
{
    public class ImageRecognitionItem
    {
        public string Provider { get; set; }

        public byte[] Image { get; set; }

        public string ImageName { get; set; }

        public string UserToken { get; set; }

        public Dictionary<string, string> Preferences { get; set; }
    }
}
