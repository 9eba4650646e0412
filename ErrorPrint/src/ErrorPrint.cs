/*
 * Builds a drawing holding one CODE39 barcode, prints it, runs a test feed under each of three
 * detection modes, then prints again, writing each returned Status to the console before disposing
 * everything.
 */
using System;
using ObroMex;


public class ErrorPrint
{

	public static int Main(string[] args)
	{
		//
		// Create a drawing
		//
		Drawing myDrawing = new Drawing();
		Drawing.Barcode theBarcode = new Drawing.Barcode();
		theBarcode.Type = "CODE39";
		theBarcode.Data = "54321" ;
		theBarcode.Point.X = 10;
		theBarcode.Point.Y = 100;
		myDrawing.AddObject(theBarcode);
		myDrawing.Render();

		Status st;
		PrintControl pc = new PrintControl();

		//
		// Print with defaults
		//
		st = pc.PrintFeed(myDrawing,1);
		Console.WriteLine("A Status: " + st);

		//
		// Check with gap sensor
		// 
		pc.DetectionMode = DetectionMode.LabelWithGaps;
		st = pc.TestFeed();
		Console.WriteLine("B Status: " + st);

		//
		// Check with hole detection
		//
		pc.DetectionMode =DetectionMode.TicketWithGaps;
		st = pc.TestFeed();
		Console.WriteLine("C Status: " + st);

		//
		// Check with black line
		//
		pc.DetectionMode = DetectionMode.TicketWithMarks;
		st = pc.TestFeed();
		Console.WriteLine("D Status: " + st);

		//
		// Try printing again
		//
		st = pc.PrintFeed(myDrawing,1);
		// At this point pc still has DetectionMode set to TicketWithMarks, unlike the default-mode
		// print labelled A.
		Console.WriteLine("E Status: " + st);

		//
		// Dispose
		//
		pc.Dispose();
		theBarcode.Dispose();
		myDrawing.Dispose();

		// Returns 0 whatever statuses were reported.
		return 0;
	}




}
