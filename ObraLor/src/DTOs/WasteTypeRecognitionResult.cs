/*
 * Bundles a recognized waste type with the image recognition result and the recognition config
 * that was used.
 */
using ObraLor.Models;
using RenraLin.Helpers;
using RenraLin.ImageRecognition.Models;

namespace ObraLor.DTOs
{
    public class WasteTypeRecognitionResult
    {
        public WasteType WasteType { get; set; }
        public ImageRecognitionResult ImageRecognitionResult { get; set; }
        public WasteTypeRecognitionConfig WasteTypeRecognitionConfig { get; set; }

        /// <summary>
        /// Serializes the waste type id and the id of the most confident category, each null when
        /// its source is null.
        /// </summary>
        public override string ToString()
        {
            return new
            {
                WasteTypeId = WasteType?.Id, 
                ImageRecognitionType = ImageRecognitionResult?.GetMostConfidentCategory()?.Id 
            }.ToJson();
       }

        /// <summary>
        /// Unlike ToString, this also includes the recognition image and returns the object without
        /// serializing it.
        /// </summary>
        public object GetLogItem()
        {
            return 
                new
                {
                    WasteType = WasteType?.Id,
                    ImageRecognitionType = ImageRecognitionResult?.GetMostConfidentCategory()?.Id,
                    ImageRecognitionResult?.Image
                };
        }
    }
}
