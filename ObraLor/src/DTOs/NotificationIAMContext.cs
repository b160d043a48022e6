/*
 * Tags a loosely typed content object with a kind, either OpenMap or Other.
 */
namespace ObraLor.DTOs
{
    public class NotificationIAMContext
    {
        public NotificationIAMContextType Type { get; set; }
        public object Content { get; set; }
    }

    public enum NotificationIAMContextType
    {
        OpenMap,
        Other
    }
}
