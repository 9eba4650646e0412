/*
 * Places one CODE39 barcode encoding 54321 at point (10, 100) in a drawing, renders it, exports it
 * as PNG, then disposes both objects.
 */
using System;
using ObroMex;

public class ImageBuffer
{
  public static int Main(string[] args)
  {
    Drawing drawing = new Drawing();
    Drawing.Barcode barcode = new Drawing.Barcode();
    barcode.Type = "CODE39";
    barcode.Data = "54321";
    barcode.Point.X = 10;
    barcode.Point.Y = 100;
    drawing.AddObject(barcode);
    drawing.Render();
    drawing.Export("/tmp/imbuf.png");
    barcode.Dispose();
    drawing.Dispose();
    return 0;
  }
}
