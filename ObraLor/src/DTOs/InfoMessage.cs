/*
 * Pairs a rich dialog with a plain text share message.
 */
namespace ObraLor.DTOs
{
    public class InfoMessage
    {
        public RichDialogDto RichDialog { get; set; }
        public string ShareMessage { get; set; }
    }
}
