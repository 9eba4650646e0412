using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ObroMex
{
	/// <summary>
	/// This class isn't meant to be used directly. Use Configuration, Drawing, PrintControl and UI instead.
	///
	/// This is a stateless class with nothing but flat methods. There are comments
	/// with the needed information about each method. Not all documentation of the
	/// underlying C library has made it into this wrapper class.
	/// </summary>
	internal class Backend
	{
		/// <summary>
		/// Absolute path on the printer. The library is loaded on the first call to any extern
		/// below, and a missing file makes that call throw DllNotFoundException.
		/// </summary>
		private const string SharedLibrary = "/system/usr/lib/libidlprinter.so";

		// LABEL DRAWING COMMANDS

		// creates an image buffer of width x height dims and left margin
		// and returns ID number (or signals error condition)
        [DllImport(SharedLibrary, EntryPoint="idlNewImageBuffer")]
        public static extern int idlNewImageBuffer(int width, int height, int leftmargin);
	
		// frees image buffer given by image buffer id
        [DllImport(SharedLibrary, EntryPoint="idlFreeImageBuffer")]
        public static extern int idlFreeImageBuffer(int id);
	
		// clears image buffer given by image buffer id
        [DllImport(SharedLibrary, EntryPoint="idlClearImageBuffer")]
        public static extern int idlClearImageBuffer(int id);

		// selects image buffer to draw into
        [DllImport(SharedLibrary, EntryPoint="idlSelectImageBuffer")]
        public static extern int idlSelectImageBuffer(int id);
	
		// sets current drawing position
        [DllImport(SharedLibrary, EntryPoint="idlSetPrintPosition")]
        public static extern int idlSetPrintPosition(int x, int y);
	
		// sets current alignment method for objects
        [DllImport(SharedLibrary, EntryPoint="idlSetAlignment")]
        public static extern int idlSetAlignment(int align);

		// sets drawing direction in terms of degrees rotation
        [DllImport(SharedLibrary, EntryPoint="idlSetDirection")]
        public static extern int idlSetDirection(int dir);
	
		// sets magnification (stretching) of drawing in horizontal and vertical direction
        [DllImport(SharedLibrary, EntryPoint="idlSetMagnification")]
        public static extern int idlSetMagnification(int widthmag, int heightmag);

		// sets whether drawing operations with x and y coordinates beyond drawing grid dimensions
		// are clipped (flag == 1) or not (flag == 0)
        [DllImport(SharedLibrary, EntryPoint="idlSetClipping")]
        public static extern int idlSetClipping(int flag);
	
		// copies current image buffer into a file (e.g. PNG or XBM)
        [DllImport(SharedLibrary, EntryPoint="idlExportImageBuffer")]
        public static extern int idlExportImageBuffer(int id, string filename);

		// BARCODE DRAWING COMMANDS

		// selects the barcode type
        [DllImport(SharedLibrary, EntryPoint="idlSelectBarcode")]
        public static extern int idlSelectBarcode(string type);

		// draws barcode of given data (as string and of length in chars) with currently set barcode char attributes
        [DllImport(SharedLibrary, EntryPoint="idlRenderBarcode")]
        public static extern int idlRenderBarcode(string data, int length);

		// sets hread font name (may be "" for none)
        [DllImport(SharedLibrary, EntryPoint="idlSetBarcodeFont")]
        public static extern int idlSetBarcodeFont(string name);

		// sets barcode height in pixels
        [DllImport(SharedLibrary, EntryPoint="idlSetBarcodeHeight")]
        public static extern int idlSetBarcodeHeight(int height);

		// sets barcode bar ratio factor
        [DllImport(SharedLibrary, EntryPoint="idlSetBarcodeRatio")]
        public static extern int idlSetBarcodeRatio(int ratio);
	
		// TEXT DRAWING COMMANDS
	
		// sets character encoding for rendering text via idlRenderText
        [DllImport(SharedLibrary, EntryPoint="idlSetTextCharEncoding")]
        public static extern int idlSetTextCharEncoding(int encodingId);
	
		// sets font name for text
        [DllImport(SharedLibrary, EntryPoint="idlSetTextFont")]
        public static extern int idlSetTextFont(string name);

		// sets text size in points
        [DllImport(SharedLibrary, EntryPoint="idlSetTextSize")]
        public static extern int idlSetTextSize(int points);
	
		// sets slant of characters
        [DllImport(SharedLibrary, EntryPoint="idlSetTextSlant")]
        public static extern int idlSetTextSlant(int slant);

		// sets width enlargement of characters or estimated width enlargement ratio
        [DllImport(SharedLibrary, EntryPoint="idlSetTextSizeRatio")]
        public static extern int idlSetTextSizeRatio(int widthEnlargement);

		// draws text of given length (of string data char length) using attributes set by idlSetText calls
        [DllImport(SharedLibrary, EntryPoint="idlRenderText")]
        public static extern int idlRenderText(string data, int length);
	
		// OTHER DRAWING COMMANDS
	
		// draws box with given width height and line width
        [DllImport(SharedLibrary, EntryPoint="idlRenderBox")]
        public static extern int idlRenderBox(int width, int height, int linewidth);
	
		// draws line between given points with given line width
        [DllImport(SharedLibrary, EntryPoint="idlRenderLine")]
        public static extern int idlRenderLine(int x1, int y1, int x2, int y2, int linewidth);
	
		// LOW-LEVEL PRINTER CONTROL COMMANDS

		// init the printer
        [DllImport(SharedLibrary, EntryPoint="idlInitPrintControl")]
        public static extern int idlInitPrintControl();

		// cleanup the printer
        [DllImport(SharedLibrary, EntryPoint="idlCleanupPrintControl")]
        public static extern int idlCleanupPrintControl();

		// do a test feed
        [DllImport(SharedLibrary, EntryPoint="idlTestFeed")]
        public static extern int idlTestFeed(int leakyflag);
	
		// print a label
        [DllImport(SharedLibrary, EntryPoint="idlPrintFeed")]
        public static extern int idlPrintFeed(int copies);

		// prints test label using current width, height, print method and speed
        [DllImport(SharedLibrary, EntryPoint="idlPrintTestLabel")]
        public static extern int idlPrintTestLabel(int testlabel);

		// advances media for given signed number of dots
        [DllImport(SharedLibrary, EntryPoint="idlFormFeed")]
        public static extern int idlFormFeed(int length);
	
		// advances media and cleans printheads
        [DllImport(SharedLibrary, EntryPoint="idlCleanFeed")]
        public static extern int idlCleanFeed(int length);

		// set detection mode
        [DllImport(SharedLibrary, EntryPoint="idlSetDetectionMode")]
        public static extern int idlSetDetectionMode(int mode);
	
		// set printing method
        [DllImport(SharedLibrary, EntryPoint="idlSetPrintMethod")]
        public static extern int idlSetPrintMethod(int method);

		// set print speed
        [DllImport(SharedLibrary, EntryPoint="idlSetPrintSpeed")]
        public static extern int idlSetPrintSpeed(int speed);

		// set start and stop adjust, in dots
        [DllImport(SharedLibrary, EntryPoint="idlSetStartAdjust")]
        public static extern int idlSetStartAdjust(int dots);

        /// <summary>
        /// The stop counterpart of idlSetStartAdjust, also given in dots.
        /// </summary>
        [DllImport(SharedLibrary, EntryPoint = "idlSetStopAdjust")]
        public static extern int idlSetStopAdjust(int dots);

		// get the error string associated with the given error code
        [DllImport(SharedLibrary, EntryPoint="idlGetErrorString")]
        public static extern int idlGetErrorString(int errorcode, StringBuilder errorstring, int maxlength);
	
		// CONFIGURATION COMMANDS

		// init configuration services
        [DllImport(SharedLibrary, EntryPoint="idlCfgInit")]
        public static extern int idlCfgInit();

		// cleanup configuration services
        [DllImport(SharedLibrary, EntryPoint="idlCfgCleanup")]
        public static extern int idlCfgCleanup();

		// write all parameters to given idl file
        [DllImport(SharedLibrary, EntryPoint="idlCfgExportAll")]
        public static extern int idlCfgExportAll(string filename);

		// write parameter and below, in idl format on given file
        [DllImport(SharedLibrary, EntryPoint="idlCfgExport")]
        public static extern int idlCfgExport(string filename, string param);

		// read parameters idl script into config backend
        [DllImport(SharedLibrary, EntryPoint="idlCfgImport")]
        public static extern int idlCfgImport(string filename);

		// set parameter to given value
        [DllImport(SharedLibrary, EntryPoint="idlCfgSet")]
        public static extern int idlCfgSet(string parameter, string parameterValue);

		// get parameter to given param buffer
        [DllImport(SharedLibrary, EntryPoint="idlCfgGet")]
        public static extern int idlCfgGet(string parameter, StringBuilder parameterValue, int maxlength);

		// USER INTERFACE COMMANDS

		// claim controlling exclusive display control
        [DllImport(SharedLibrary, EntryPoint="idlInitUI")]
        public static extern int idlInitUI();

		// cede controlling exclusive display control and restart normal display, if requested
        [DllImport(SharedLibrary, EntryPoint="idlCleanupUI")]
        public static extern int idlCleanupUI(int restartNormalUI);

		// init canvas needed by the UI
        [DllImport(SharedLibrary, EntryPoint="idlInitUICanvas")]
        public static extern int idlInitUICanvas();

		// must call this regularly to process screen events and update the display
        [DllImport(SharedLibrary, EntryPoint="idlUIMainLoop")]
        public static extern int idlUIMainLoop();

		// cleanup canvas
        [DllImport(SharedLibrary, EntryPoint="idlCleanupUICanvas")]
        public static extern int idlCleanupUICanvas();

		// make given object visible
        [DllImport(SharedLibrary, EntryPoint="idlUIShowObject")]
        public static extern int idlUIShowObject(int objectId);

		// make given object invisible
        [DllImport(SharedLibrary, EntryPoint="idlUIHideObject")]
        public static extern int idlUIHideObject(int objectId);

		// delete the object permanently
        [DllImport(SharedLibrary, EntryPoint="idlUIRemoveObject")]
        public static extern int idlUIRemoveObject(int objectId);

		// create text object with given coordinates, layer and text contents
        [DllImport(SharedLibrary, EntryPoint="idlUICreateTextObject")]
        public static extern int idlUICreateTextObject(int x, int y, int xs, int ys, int layer, string text, string fontName, int fontSize, uint rgbaColor);

		// update text contents, font, font size and rbga color
        [DllImport(SharedLibrary, EntryPoint="idlUIUpdateTextProperties")]
        public static extern int idlUIUpdateTextProperties(int objectId, string text, string fontName, int fontSize, uint rgbaColor);

		// create image object with given coordinates, layer and file path
        [DllImport(SharedLibrary, EntryPoint="idlUICreateImageObject")]
        public static extern int idlUICreateImageObject(int x, int y, int xs, int ys, int layer, string filepath);

		// update image file
        [DllImport(SharedLibrary, EntryPoint="idlUIUpdateImageProperties")]
        public static extern int idlUIUpdateImageProperties(int objectId, string filepath);

		// update object geometry in screen coordinates
        [DllImport(SharedLibrary, EntryPoint="idlUIUpdateGeometry")]
        public static extern int idlUIUpdateGeometry(int objectId, int x, int y, int xs, int ys);

		// update object layer
        [DllImport(SharedLibrary, EntryPoint="idlUIUpdateLayer")]
        public static extern int idlUIUpdateLayer(int objectId, int layer);

		// register given callback on given object
        [DllImport(SharedLibrary, EntryPoint="idlUIRegisterCallbackClick")]
        public static extern int idlUIRegisterCallbackClick(int objectId, Backend.Callback callbackFuncP);

		// unregister given callback on given object
        [DllImport(SharedLibrary, EntryPoint="idlUIUnregisterCallbackClick")]
        public static extern int idlUIUnregisterCallbackClick(int objectId, Backend.Callback callbackFuncP);

		// register given callback to be called every given interval in milliseconds
        [DllImport(SharedLibrary, EntryPoint="idlUIRegisterCallbackTimer")]
        public static extern int idlUIRegisterCallbackTimer(int msInterval, Backend.TimerCallback callbackFuncP);

		// unregister given timer callback
        [DllImport(SharedLibrary, EntryPoint="idlUIUnregisterCallbackTimer")]
        public static extern int idlUIUnregisterCallbackTimer(int timerId);

		// USER INTERFACE KEYPAD COMMANDS

		// claim keypad control
        [DllImport(SharedLibrary, EntryPoint="idlInitUIKeypad")]
        public static extern int idlInitUIKeypad();

		// cede keypad control
        [DllImport(SharedLibrary, EntryPoint="idlCleanupUIKeypad")]
        public static extern int idlCleanupUIKeypad();

		// register callback for button events
        [DllImport(SharedLibrary, EntryPoint="idlUIRegisterCallbackButton")]
        public static extern int idlUIRegisterCallbackButton(Backend.ButtonCallback callbackP);

		// unregister callback for button events
        [DllImport(SharedLibrary, EntryPoint="idlUIUnregisterCallbackButton")]
        public static extern int idlUIUnregisterCallbackButton();

		
		/// <summary>
		/// A delegate handed to native code must stay referenced from managed code for as long as
		/// it is registered, otherwise the garbage collector may collect it while the native side
		/// still calls it.
		/// </summary>
		public delegate void Callback(IntPtr data, IntPtr evas,
			IntPtr evasObject, IntPtr ev);

		/// <summary>
		/// Receives the keycode of the button event.
		/// </summary>
		public delegate void ButtonCallback(int keycode);
		
		public delegate int TimerCallback(IntPtr data);


		/// <summary>
		/// Check the status for an error and throw an Exception if one
		/// is encountered.
		/// </summary>
		public static void HandleError(int status)
		{
			// The cast accepts any int; a value that matches no member still reaches the switch
			// and takes the default branch.
			ReturnValue res = (ReturnValue) status;
			switch(res)
			{
				// -1 carries no detail, so a fixed message is used and no error string is looked
				// up.
				case ReturnValue.TASK_ERROR:
				{
					throw new GeneralException("Unspecified error");
				}

				// Success returns normally; this is the only status that does not throw.
				case ReturnValue.TASK_OK:
				{
				}
				break;

				default:
				{
				    // Capacity and maxlength are both 100 and must be kept equal. The lookup's own
				    // status is ignored, and whatever the buffer holds becomes the exception
				    // message.
				    StringBuilder sb = new StringBuilder(100);
					idlGetErrorString(status, sb, 100);
					throw new GeneralException(sb.ToString());
				}
			}
		}

		// Status code returned from all calls to the C API

		enum ReturnValue
		{
			/// <summary>
			/// Only these two codes are named. HandleError treats every other status as an error,
			/// including positive values such as the id returned by idlNewImageBuffer, so such
			/// results must not be passed to it.
			/// </summary>
			TASK_ERROR = -1,	// generic error
			TASK_OK = 0		// successful operation
		};
	}

}
