/*
 * Draws a CODE39 barcode onto an image, renders it, saves it as PNG, passes it to PrintFeed, then
 * disposes every object created.
 */
using System;
using ObroMex;

public class PrintBarcode
{
    public static int Main(string[] args)
    {
        {
            ObroMex.Drawing image = new ObroMex.Drawing(798, 1200, 36);
            ObroMex.Drawing.Barcode bc = new ObroMex.Drawing.Barcode();
            bc.Type = "CODE39";
            bc.Data = "54321";
            bc.Point.X = 10;
            bc.Point.Y = 100;
            image += bc;

            image.Render();
            image.Export("/tmp/imbuf.png");

            ObroMex.PrintControl c = new ObroMex.PrintControl();
            c.TestFeed();
            c.PrintFeed(image, 1);

            // Objects are disposed in reverse order of creation, after PrintFeed has used the
            // image.
            c.Dispose();
            bc.Dispose();
            image.Dispose();
        }

        return 0;
    }
}
