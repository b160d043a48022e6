/*
 * One line of a points assignment: a quantity plus point values as doubles, tied to its event,
 * group and item by id.
 */
namespace ObraLor.DTOs
{
    public class PointsAssignmentDetailEventItem
    {
        public string PointsAssignmentEventId { get; set; }
        public string PointsAssignmentGroupId { get; set; }
        public string PointsAssignmentItemId { get; set; }
        public int Quantity { get; set; }
        public double PointsEquivalent { get; set; }
        public double Points { get; set; }
    }
}
