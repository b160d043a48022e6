/*
 * Records a points assignment to a card by a provider and an assigner, with old, new and assigned
 * counts and per-item detail lines.
 */
using System.Collections.Generic;

namespace ObraLor.DTOs
{
    public class PointsAssignmentEventItem
    {
        public string Id { get; set; }
        public string CardId { get; set; }
        public string ProviderId { get; set; }
        public string AssignerId { get; set; }
        public int OldPointsCount { get; set; }
        public int NewPointsCount { get; set; }
        public int PointsAssigned { get; set; }
        public List<PointsAssignmentDetailEventItem> PointsAssignmentDetailEventItems { get; set; }
        /// <summary>
        /// Returns an anonymous object with only the scalar fields and leaves out the detail list.
        /// </summary>
        public object GetLogItem()
        {
            return new
            {
                Id,
                CardId,
                ProviderId,
                AssignerId,
                OldPointsCount,
                NewPointsCount,
                PointsAssigned
            };
        }

    }
}
