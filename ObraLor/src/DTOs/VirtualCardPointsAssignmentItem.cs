/*
 * Links a card id with the points assignment event made for it.
 */
namespace ObraLor.DTOs
{
    public class VirtualCardPointsAssignmentItem
    {
        public string CardId { get; set; }
        public PointsAssignmentEventItem PointsAssignmentEventItem { get; set; }
    }
}
