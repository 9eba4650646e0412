/*
 * Runs a console demo of ObroMex.Configuration: it writes the configuration to two files, then
 * sets and reads parameters by comma-joined keys and prints each value.
 */
using System;
using ObroMex;

public class Config 
{
    public Config() 
    {
    }

    public static int Main(String[] args) 
    {
        String value = String.Empty;
        ObroMex.Configuration ic = new ObroMex.Configuration();
        
        try
        {
            // If this write fails, the exception's message, source and stack trace are printed and
            // the run goes on.
            ic.WriteFile("/root/config.xml");
        }
        catch(Exception ex)
        {
            Console.WriteLine("Message:    {0}\n", ex.Message);
            Console.WriteLine("Source:     {0}\n", ex.Source);
            Console.WriteLine("StackTrace: {0}\n", ex.StackTrace);
        }    
         
        // This write has no handler, so an exception here ends Main before any parameter is set.
        ic.WriteFile("/tmp/config.xml");
        
        ic.SetParameter("Printing,Media,Print Area,Media Width", "800");

        value = ic.GetParameter("Printing,Media,Print Area,Media Width");
        
        Console.WriteLine("Media width:   {0}", value);
        
        value = ic.GetParameter("Printing,Media,Print Area,Media Length");
        
        Console.WriteLine("Media length:  {0}", value);
        
        value = ic.GetParameter("Printing,Media,Print Method");
        
        Console.WriteLine("Method:        {0}", value);
        
        ic.SetParameter("Printing,Media,Print Method", "Ribbon (TTR)");
            
        value = ic.GetParameter("Printing,Media,Print Method");
        
        Console.WriteLine("Method2:       {0}", value);
        
        // Sets the same key again, replacing the earlier 800; the read below prints the value the
        // object now holds.
        ic.SetParameter("Printing,Media,Print Area,Media Width", "802");

        value = ic.GetParameter("Printing,Media,Print Area,Media Width");
        
        Console.WriteLine("Media width2:  {0}", value);
        
        // Dispose is not in a finally block, so it runs only if no earlier unguarded call throws.
        ic.Dispose();  
                
        return 0;
    } 
}
