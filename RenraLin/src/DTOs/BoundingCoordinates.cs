/*
 * Rectangle of map edges in degrees plus its center, compared and ordered by size. Equality checks
 * only the four edges and ignores the center, while ordering uses the diagonal length from Size.
 */
using System;

namespace RenraLin.DTOs
{
    public class BoundingCoordinates : IEquatable<BoundingCoordinates>, IComparable<BoundingCoordinates>
    {
        public double Top { get; set; }
        public double Left { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public double CenterLat { get; set; }
        public double CenterLong { get; set; }

        public bool Equals(BoundingCoordinates other)
        {
            return other != null && Top == other.Top && Left == other.Left && Right == other.Right && Bottom == other.Bottom;
        }

        /// <summary>
        /// Straight-line distance between the two top-left corners (Left, Top) in degree units, not
        /// along the earth's surface; a null argument counts as zero distance.
        /// </summary>
        public double Distance(BoundingCoordinates coordinates)
        {
            if (coordinates == null)
            {
                return 0;
            }

            var dx = Math.Pow(coordinates.Left - Left, 2);
            var dy = Math.Pow(coordinates.Top - Top, 2);

            return Math.Sqrt(dx + dy);
        }

        /// <summary>
        /// Diagonal length in degrees: Top 10, Bottom 0, Left 0, Right 5 gives sqrt(25 + 100),
        /// about 11.18.
        /// </summary>
        public double Size
        {
            get
            {
                var dx = Math.Pow(Left - Right, 2);
                var dy = Math.Pow(Top - Bottom, 2);
                return Math.Sqrt(dx + dy);
            }
        }

        public double Width
        {
            get
            {
                return Math.Abs(Left - Right);
            }
        }

        public double Height
        {
            get
            {
                return Math.Abs(Top - Bottom);
            }
        }

        /// <summary>
        /// Orders by Size only, so different boxes with equal diagonals compare as 0, as does a
        /// null other.
        /// </summary>
        public int CompareTo(BoundingCoordinates other)
        {
            if (other == null)
            {
                return 0;
            }

            var result = 0;
            double size = Size;
            double otherSize = other.Size;

            if (size > otherSize)
            {
                result = 1;
            }
            else if (size < otherSize)
            {
                result = -1;
            }

            return result;
        }
    }
}
