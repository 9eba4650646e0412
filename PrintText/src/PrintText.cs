using ObroMex;

public class PrintText 
{
	public PrintText()	{	}
	
	public static int Main(string[] args) 
	{
		ObroMex.Drawing drw = new ObroMex.Drawing();
		ObroMex.Drawing.Text text = new ObroMex.Drawing.Text();
		text.FontName = "Univers";
		text.Data = "---=== C# is GREAT! ===---";

		text.Point.X = 100;
		text.Point.Y = 10;
		
		ObroMex.Drawing.Text text1 = new ObroMex.Drawing.Text();
		text1.FontName = "Univers";
		text1.Data = "---=== Second object ===---";
		text1.Point.X = 100;
		// Same X as the first line, with Y 50 units higher (60 versus 10), so the two texts stack
		// as separate lines.
		text1.Point.Y = 60;
		
		drw += text;
		drw += text1;
		// Render runs after both texts are added to the drawing, before it is printed.
		drw.Render();
			
		ObroMex.PrintControl prctrl = new ObroMex.PrintControl();
		// Test the printer for normal operations
		prctrl.TestFeed();
		// The second argument 1 prints the drawing once.
		prctrl.PrintFeed(drw,1);
		
		// Release resources
		prctrl.Dispose();
		text.Dispose();
		text1.Dispose();
		drw.Dispose();
		
		return 0;
	}
};
