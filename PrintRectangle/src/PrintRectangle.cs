/*
 * Builds a Drawing from two rectangles with the + operator, prints it through PrintControl after a
 * test feed, then disposes the printer, rectangles and drawing.
 */
using System;
using ObroMex;

public class PrintRectangle{

	public PrintRectangle(){
	}

	public static int Main(System.String[] args){
		PrintControl printing = new PrintControl();
		printing.TestFeed();
		Drawing d = new Drawing();
		Drawing.Rectangle grect = new Drawing.Rectangle(20, 20, 400, 100, 5);
		Drawing.Rectangle srect = new Drawing.Rectangle(40, 40, 300, 70, 2);
		// d takes each + result in turn, so the drawing passed to PrintFeed is the one returned
		// after adding both rectangles.
		d = d + grect;
		d = d + srect;
		printing.PrintFeed(d, 1);
		printing.Dispose();
		grect.Dispose();
		srect.Dispose();
		d.Dispose();
		return 0;
	}
}
