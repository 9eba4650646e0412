/*
 * Stores a color as one 32-bit word with red in the top byte, then green and blue, and alpha in
 * the lowest byte. Each channel property reads or replaces only its own byte and masks its input
 * to 8 bits.
 */
namespace ObroMex
{
    public struct Color
    {
        /// <summary>
        /// The default struct value is 0, so every channel, alpha included, starts at 0.
        /// </summary>
        private uint rgba;

        public Color(uint red, uint green, uint blue)
        {
            // Alpha is fixed at 0xff: for example (0x12, 0x34, 0x56) packs to 0x123456ff, and a
            // red of 0x1ff is cut to 0xff.
            this.rgba = ((red & 0xff) << 24) | ((green & 0xff ) << 16) | ((blue & 0xff) << 8) | 0xff;
        }

        public Color(uint red, uint green, uint blue, uint alpha)
        {
            this.rgba = ((red & 0xff) << 24) | ((green & 0xff ) << 16) | ((blue & 0xff) << 8) | (alpha & 0xff);
        }

        public uint R
        {
            get
            {
                return (this.rgba >> 24) & 0xff;
            }

            set
            {
                // Clears the top byte and puts the masked value there; the other three channels
                // keep their bits.
                this.rgba = (this.rgba & 0x00ffffff) | ((value & 0xff) << 24);
            }
        }

        public uint G
        {
            get
            {
                return (this.rgba >> 16) & 0xff;
            }

            set
            {
                this.rgba = (this.rgba & 0xff00ffff) | ((value & 0xff) << 16);
            }
        }

        public uint B
        {
            get
            {
                return (this.rgba >> 8) & 0xff;
            }

            set
            {
                this.rgba = (this.rgba & 0xffff00ff) | ((value & 0xff) << 8);
            }
        }

        public uint A
        {
            get
            {
                return this.rgba & 0xff;
            }

            set
            {
                this.rgba = (this.rgba & 0xffffff00) | (value & 0xff);
            }
        }

        /// <summary>
        /// Exposes the packed word, which Text passes to the backend as its color.
        /// </summary>
        internal uint RGBA
        {
            get
            {
                return this.rgba;
            }

            set
            {
                this.rgba = value;
            }
        }
    }
}
