/*
 * Holds a recognition response with its scored categories; the same object is the body SaveResult
 * sends back.
 */
using System.Collections.Generic;
using System.Linq;

namespace RenraLin.ImageRecognition.Models
{
    public class ImageRecognitionResult
    {
        public ImageRecognitionItem ImageRecognitionItem { get; set; }

        public List<Category> Categories { get; set; }

        public string Image { get; set; }

        public double ConfidenceThreshold { get; set; }

        public bool Success { get; set; }

        public string Error { get; set; }

        public string Correction { get; set; }

        public Category GetMostConfidentCategory()
        {
            // Returns null when Categories is null or empty. Because OrderByDescending is stable,
            // a tie goes to whichever category comes first in the list.
            return Categories?.OrderByDescending((c) => c.Confidence)?.FirstOrDefault();
        }
    }

    public class Category
    {
        public string Id { get; set; }

        public double Confidence { get; set; }
    }
}
