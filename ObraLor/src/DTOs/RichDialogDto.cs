/*
 * Content for a rich dialog: title, body, image, a link with text and URI, an image link URI, and
 * an AvoidHide flag.
 */
using System;

namespace ObraLor.DTOs
{
    public class RichDialogDto
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public string ImageUrl { get; set; }
        public string LinkText { get; set; }
        public Uri LinkUri { get; set; }
        public Uri ImageLinkUri { get; set; }
        public bool AvoidHide { get; set; }
    }
}
