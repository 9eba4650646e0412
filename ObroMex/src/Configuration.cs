using System;

namespace ObroMex
{
	/// <summary>
	/// Configuration provides a standard way to read or change the
	/// configuration of the printer application and underlying printer.
	/// </summary>
	public class Configuration : IDisposable
	{
		private bool disposed = false;

		/// <summary>
		/// Create a new Configuration object.
		/// </summary>
		public Configuration()
		{                  
			// Each instance pairs this idlCfgInit with one idlCfgCleanup in Dispose or the
			// finalizer. A failing init throws, so the constructor does not return an object; that
			// object is not finalized either, since there is nothing to clean up.
			int result = Backend.idlCfgInit();
			if (result != 0)
				GC.SuppressFinalize(this);
			Backend.HandleError(result);
		}

		/// <summary>
		/// This method will be run when the object is Finalized (i.e. cleaned
		/// up by the garbage collector) if it has not been disposed before.
		/// </summary>
		~Configuration() 
		{
			// Runs on the finalizer thread and still calls idlCfgCleanup, so the init/cleanup
			// pairing holds even when Dispose is never called.
			Dispose(false);
		}

		/// <summary>
		/// This will normally be called to cleanup and close the Configuration object.
		/// </summary>
		public void Dispose() 
		{
			Dispose(true);
            // Tell the garbage collector that since this object has been
            // disposed properly, it doesn't have to be Finalized when garbage
            // collected - that only has to be done if somebody forgets to call Dispose.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// This method does the actual Disposing. If the disposing parameter is 
		/// true - which my convention is that it is - the method should dispose
		/// any managed objects nested in the current object. If that parameter is
		/// false, it's an indication that the method is being called incorrectly
		/// from the garbage collector thread.
		/// </summary>
		/// <param name="disposing">true if this method is called explicitly from user program</param>
		protected virtual void Dispose(bool disposing) 
		{
			if(!disposed)
			{
				if(disposing)
				{
					// We don't have any nested objects.
				}

				// According to the .NET manual:
				// If your object makes direct calls to an operating system via P/Invoke, be
				// sure to force required garbage collections (using the System.GC methods)
				// after you release unmanaged resources.
				Backend.HandleError(Backend.idlCfgCleanup());
			}
			disposed = true;
		}
    
		/// <summary>
		/// This method allows you to fetch a configuration parameter. It is
		/// identified by a (top-level) parameter name. To see all parameter
		/// names used to identify configuration parameters on your installation,
		/// dump the entire configuration (for example, using the WriteFile method
		/// with just a <strong>filename</strong> argument).
		/// Note that the GetParameter method will be relatively slow, so you should not
		/// call it frequently, or in places that need to be fast or deterministic.
		/// </summary>
		/// <param name="parameterName">The parameter name</param>
		/// <returns>Parameter value, represented as a string</returns>
		public string GetParameter(string parameterName)
		{
			// Capacity and maxlength are both 100 and must be kept equal, so the native side is
			// told the real buffer size.
			System.Text.StringBuilder sb = new System.Text.StringBuilder(100);
			Backend.HandleError(Backend.idlCfgGet(parameterName, sb, 100));
			return sb.ToString();
		}

		/// <summary>
		/// This method allows you to change a printer or other configuration
		/// parameter identified by a (top-level) parameter name. Note that the SetParameters
		/// method will be relatively slow, so you should not call it frequently,
		/// or in places that need to be fast or deterministic.
		/// </summary>
		/// <param name="parameterName">The parameter name</param>
		/// <param name="parameterValue">The desired value</param>
		public void SetParameter(string parameterName, string parameterValue)
		{
			Backend.HandleError(Backend.idlCfgSet(parameterName, parameterValue));
		}

		/// <summary>
		/// This method allows you to change a printer or other configuration
		/// parameter identified by a (top-level) parameter name. Note that the SetParameters
		/// method will be relatively slow, so you should not call it frequently,
		/// or in places that need to be fast or deterministic.
		/// </summary>
		/// <param name="parameterName">The parameter name</param>
		/// <param name="parameterValue">The desired value</param>
		public void SetParameter(string parameterName, int parameterValue)
		{
			// The integer is turned into text first, because the backend only accepts string
			// values.
			Backend.HandleError(Backend.idlCfgSet(parameterName, parameterValue.ToString()));
		}
		
		/// <summary>
		/// This method can be used to read the configuration from some file(s) anywhere
		/// on the filesystem. If you have made any printer configuration changes at
		/// Operator level (e.g. using the printer "keypad", the configuration will have
		/// been written to a file somewhere anyway. To find the current configuration
		/// files, use a format of "*.idl".
		/// </summary>
		public void ReadFile(string filename)
		{
			Backend.HandleError(Backend.idlCfgImport(filename));
		}
		
		/// <summary>
		/// This method writes out the entire printer (and whatever else can be configured)
		/// configuration to a file.
		/// </summary>
		public void WriteFile(string filename)
		{
			// Writes every parameter; the two-argument overload writes just one parameter and
			// everything beneath it.
			Backend.HandleError(Backend.idlCfgExportAll(filename));
		}
		
		/// <summary>
		/// This method can write out a top-level parameter (and beneath) to a file.
		/// To see all (parameter) choices when needed, you can dump the entire configuration
		/// (e.g. no <strong>parameterName</strong> argument).
		/// </summary>
		public void WriteFile(string filename, string parameterName)
		{
			Backend.HandleError(Backend.idlCfgExport(filename, parameterName));
		}
	}
}
