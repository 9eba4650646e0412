// KeybdPrint.cs
//
//  C# sample sending a pack list to the printer
//
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

/// <summary>
/// KeybdPrint sends a pack list to the printer when the trigger is pulled.
///
/// Method:
/// 1. Configure printer
/// 2. Print test feed
/// 3. In a continous loop, collect a string from the trigger (scanner).
/// 4. Print a label using the string and goto 3.
///
/// Recovering from errors is not handled in this sample.
/// </summary>
public class KeybdPrint
{
    public static int Main(string[] args)
    {
        // 1. Configure printer
        ObroMex.Configuration cfg = new ObroMex.Configuration();
        // These media values are set before the test feed so that the feed runs with this label
        // size and direct-thermal mode.
        cfg.SetParameter("Printing,Media,Print Area,Media Width", "800");
        cfg.SetParameter("Printing,Media,Print Area,Media Length", "1200");
        cfg.SetParameter("Printing,Media,Print Area,Media Margin (X)", "0");
        cfg.SetParameter("Printing,Media,Media Type", "Continuous Var Len");
        cfg.SetParameter("Printing,Media,Print Method", "No Ribbon (DT)");

        // 2. Print test feed
        ObroMex.PrintControl control = new ObroMex.PrintControl();
        control.TestFeed();

        ObroMex.Drawing drawing = new ObroMex.Drawing();

        // Either source may fail to open and is then left out. If both fail, the list is empty and
        // the program ends at once.
        LinkedList<StreamReader> readers = new LinkedList<StreamReader>();
        try
        {
            StreamReader s = new StreamReader("/dev/ttyS0");
            readers.AddLast(s);
        }
        catch (System.Exception)
        {
            Console.WriteLine("Could not open serial port.");
        }

        try
        {
            StreamReader sin = new StreamReader(Console.OpenStandardInput());
            readers.AddLast(sin);
        }
        catch (System.Exception)
        {
            Console.WriteLine("Could not open stdin port.");
        }


        // Each reader is read on a thread of its own into one queue, so a serial port that sends
        // nothing does not hold up the keyboard. The queue is closed once every reader has ended.
        BlockingCollection<int> input = new BlockingCollection<int>();
        int open = readers.Count;
        if (open == 0)
            input.CompleteAdding();
        foreach (StreamReader sr in readers)
        {
            new Thread(() =>
            {
                int c;
                while ((c = sr.Read()) != -1)
                    input.Add(c);
                if (Interlocked.Decrement(ref open) == 0)
                    input.CompleteAdding();
            }) { IsBackground = true }.Start();
        }

        Console.WriteLine("Starting main loop, waiting for input");
        Console.WriteLine("Exit by entering q and press enter");
        string str = String.Empty;
        int ch = -1;
        // 3. In a continous loop, collect a string from the trigger (scanner).

        while (true)
        {
            str = String.Empty;
            do
            {
                // Waits for the next character from either reader; ch is -1 once every reader is
                // at end of stream.
                if (input.TryTake(out ch, Timeout.Infinite))
                    str += Convert.ToChar(ch);
                else
                    ch = -1;
            }
            while (ch != 10 && ch != 13 && ch != -1);

            if (ch == -1)
                break;

            if (str.Length > 1)
            {
                // The last character read is always the CR or LF that ended the inner loop, so it
                // is dropped here.
                str = str.Substring(0, str.Length - 1);
                if (str.Length > 20)
                {
                    // Only the first 20 characters of a line reach the CODE128 barcode. Because
                    // the typed "q" is compared after this cut, longer lines are never taken as
                    // the exit command.
                    str = str.Substring(0, 20);
                }

                // The comparison ignores case, so "q" and "Q" both exit, and only after trimming.
                if (String.Compare(str, "q", true) == 0)
                    break;

                Console.WriteLine("Got: " + str);
                PrintMyLabel(control, drawing, str);

            }
            else
            {
                System.Threading.Thread.Sleep(100);
            }

        }

        // This is reached through the "q" exit or the end of every reader. The readers are not
        // closed here.
        control.Dispose();
        return 0;
    }

    static private void PrintMyLabel(ObroMex.PrintControl printControl,
        ObroMex.Drawing drawing, string line)
    {
        // 4. Print a label using the string and goto 3.

        drawing.Clear();

        ObroMex.Drawing.Rectangle r1;
        r1 = new ObroMex.Drawing.Rectangle(50, 5, 700, 1000, 25);
        drawing += r1;

        ObroMex.Drawing.Line line1;
        // The three horizontal rules at y = 250, 500 and 750 split the 1000-high frame into four
        // bands. The rule at x = 390 splits the top band into the sender and receiver halves.
        line1 = new ObroMex.Drawing.Line(50, 250, 50 + 700, 250, 15);
        drawing += line1;

        ObroMex.Drawing.Line line2;
        line2 = new ObroMex.Drawing.Line(50, 500, 50 + 700, 500, 15);
        drawing += line2;

        ObroMex.Drawing.Line line3;
        line3 = new ObroMex.Drawing.Line(50, 750, 50 + 700, 750, 15);
        drawing += line3;

        ObroMex.Drawing.Line line4;
        line4 = new ObroMex.Drawing.Line(390, 750, 390, 1000, 15);
        drawing += line4;

        ObroMex.Drawing.Text mtext1;
        mtext1 = new ObroMex.Drawing.Text(80, 940, "Univers", "SHIP FROM:");
        drawing += mtext1;

        ObroMex.Drawing.Text mtext2;
        mtext2 = new ObroMex.Drawing.Text(415, 940, "Univers", "SHIP TO:");
        drawing += mtext2;

        ObroMex.Drawing.Text mtext3;
        mtext3 = new ObroMex.Drawing.Text(80, 900, "Monospace 821 Bold BT", "Sample Sender Co");
        drawing += mtext3;

        ObroMex.Drawing.Text mtext4;
        mtext4 = new ObroMex.Drawing.Text(415, 900, "Monospace 821 Bold BT", "Sample Receiver");
        drawing += mtext4;

        ObroMex.Drawing.Text mtext5;
        mtext5 = new ObroMex.Drawing.Text(80, 860, "Monospace 821 Bold BT", "1 Sender Street");
        drawing += mtext5;

        ObroMex.Drawing.Text mtext6;
        mtext6 = new ObroMex.Drawing.Text(415, 860, "Monospace 821 Bold BT", "2 Receiver Road");
        drawing += mtext6;

        ObroMex.Drawing.Text mtext7;
        mtext7 = new ObroMex.Drawing.Text(80, 820, "Monospace 821 Bold BT", "Sample City");
        drawing += mtext7;

        ObroMex.Drawing.Text mtext8;
        mtext8 = new ObroMex.Drawing.Text(415, 820, "Monospace 821 Bold BT", "Sample City");
        drawing += mtext8;

        ObroMex.Drawing.Text mtext9;
        mtext9 = new ObroMex.Drawing.Text(80, 710, "Univers", "PACKAGING SLIP DATA:");
        drawing += mtext9;

        ObroMex.Drawing.Text mtext10;
        mtext10 = new ObroMex.Drawing.Text(80, 460, "Univers", "SORT/TRACK DATA:");
        drawing += mtext10;

        ObroMex.Drawing.Text mtext11;
        mtext11 = new ObroMex.Drawing.Text(80, 210, "Univers", "MESSAGE TO RECEIVER:");
        drawing += mtext11;

        ObroMex.Drawing.Barcode bcqr;
        bcqr = new ObroMex.Drawing.Barcode(360, 590, "QRCODE", "1212121888888dfkjlglksdfjgklsdjgkljdflgjksdlkjgdlfkjglksdjfglkjsdfglkjsdfglklsdjglkjdfglkjdfgkljsdfgklsdfjglkjldkfsjgsdflkgj");
        drawing += bcqr;

        ObroMex.Drawing.Barcode bc1;
        bc1 = new ObroMex.Drawing.Barcode(170, 285, "MSI", "823628059102234");
        bc1.HumanReadable = true;
        bc1.HumanReadableFont = "Univers";
        drawing += bc1;

        ObroMex.Drawing.Barcode bc;
        /* Set up the barcode */
        bc = new ObroMex.Drawing.Barcode(200, 40, "CODE128", line);
        bc.Height = 100;
        bc.HumanReadable = true;
        bc.HumanReadableFont = "Univers";
        drawing += bc;

        /* Draw the barcode */
        try
        {
            // Print errors are written to the console and not rethrown, so the loop keeps taking
            // input. The form feed below still runs after a failed print.
            printControl.PrintFeed(drawing, 1);
        }
        catch (Exception e)
        {
            Console.WriteLine("Message:    {0}\n", e.Message);
            Console.WriteLine("Source:     {0}\n", e.Source);
            Console.WriteLine("StackTrace: {0}\n", e.StackTrace);
        }

        /* Tear off the bc */
        printControl.FormFeed(200);
    }
}
