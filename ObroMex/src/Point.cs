/*
 * Mutable pair of integer coordinates, used as an object's location; the default value is (0, 0).
 */
namespace ObroMex
{
    /// <summary>
    /// Base.Location returns a copy of this struct, so moving an object means assigning a new
    /// Point.
    /// </summary>
    public struct Point
    {
        private int x, y;

        public Point (int x1, int y1)
        {
            this.x = x1;
            this.y = y1;
        }

        public int X
        {
            get
            {
                return this.x;
            }

            set
            {
                this.x = value;
            }
        }

        public int Y
        {
            get
            {
                return this.y;
            }

            set
            {
                this.y = value;
            }
        }
    }
}
