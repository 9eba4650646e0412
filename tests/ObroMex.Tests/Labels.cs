namespace ObroMex.Tests
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using Xunit;

    /// <summary>
    /// Reads what the printer's stand-in writes: printed label files and exported PNG pictures.
    /// </summary>
    internal static class Labels
    {
        /// <summary>
        /// The folder that the stand-in prints into when IDLPRINTER_OUT is not set.
        /// </summary>
        public const string Folder = "/tmp/idlprinter";

        public static string[] Printed()
        {
            return Directory.Exists(Folder) ? Directory.GetFiles(Folder, "label-*.png") : new string[0];
        }

        /// <summary>
        /// Runs the action and returns the label files that it printed.
        /// </summary>
        public static string[] PrintedBy(Action action)
        {
            string[] before = Printed();
            action();
            return Printed().Except(before).OrderBy(f => f).ToArray();
        }

        /// <summary>
        /// Runs a sample's Main and returns what it wrote to standard output.
        /// </summary>
        public static string Output(Func<string[], int> main)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try {
                Assert.Equal(0, main(new string[0]));
            } finally {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>
        /// Decodes an 8-bit RGB PNG, as cairo writes it, into its dark dots: [row, column].
        /// </summary>
        public static bool[,] Dots(string path)
        {
            byte[] file = File.ReadAllBytes(path);
            int width = BigEndian(file, 16), height = BigEndian(file, 20);
            MemoryStream compressed = new MemoryStream();
            for (int at = 8; at < file.Length; at += BigEndian(file, at) + 12) {
                if (file[at + 4] == 'I' && file[at + 5] == 'D' && file[at + 6] == 'A' && file[at + 7] == 'T') {
                    compressed.Write(file, at + 8, BigEndian(file, at));
                }
            }
            compressed.Position = 0;
            MemoryStream raw = new MemoryStream();
            new ZLibStream(compressed, CompressionMode.Decompress).CopyTo(raw);
            byte[] data = raw.ToArray();
            int stride = width * 3;
            byte[] previous = new byte[stride], row = new byte[stride];
            bool[,] dots = new bool[height, width];
            for (int y = 0; y < height; y++) {
                int filter = data[y * (stride + 1)];
                for (int i = 0; i < stride; i++) {
                    int a = i >= 3 ? row[i - 3] : 0, b = previous[i], c = i >= 3 ? previous[i - 3] : 0;
                    int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                    int predictor = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2
                        : filter == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0;
                    row[i] = (byte)(data[y * (stride + 1) + 1 + i] + predictor);
                }
                for (int x = 0; x < width; x++) {
                    dots[y, x] = row[3 * x] + row[3 * x + 1] + row[3 * x + 2] < 384;
                }
                Array.Copy(row, previous, stride);
            }
            return dots;
        }

        /// <summary>
        /// Counts the dark dots in a box of the picture, given in rows and columns from its top left.
        /// </summary>
        public static int DarkIn(bool[,] dots, int left, int top, int right, int bottom)
        {
            int count = 0;
            for (int y = top; y < bottom; y++) {
                for (int x = left; x < right; x++) {
                    count += dots[y, x] ? 1 : 0;
                }
            }
            return count;
        }

        private static int BigEndian(byte[] data, int at)
        {
            return (data[at] << 24) | (data[at + 1] << 16) | (data[at + 2] << 8) | data[at + 3];
        }
    }
}
