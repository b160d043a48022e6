/*
 * Pairs a string MessageType tag with an untyped Content payload.
 */
namespace RenraLin.DTOs
{
    public class ViewModelToViewMessage
    {
        public string MessageType { get; set; }

        public object Content { get; set; }
    }
}
