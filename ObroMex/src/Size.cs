namespace ObroMex
{
    /// <summary>
    /// The width (X) and height (Y) of a canvas object on the printer's display, in screen
    /// coordinates. UI.cs passes -1 for a dimension that is left unspecified.
    /// </summary>
    public struct Size
    {
        private int x, y;

        public Size (int x1, int y1)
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
        }

        public int Y
        {
            get
            {
                return this.y;
            }
        }
    }
}
