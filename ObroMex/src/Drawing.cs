using System;
using System.Collections.Generic;

namespace ObroMex
{
	/// <summary>
	/// This implements an offscreen buffer and drawing commands which
	/// operate on that buffer.
	/// </summary>
	public class Drawing
	{
		public Point DrawingPoint;
		private bool partialRendering = false;
		/// <summary>
		/// Holds the objects in drawing order for Render.
		/// </summary>
		private LinkedList<Base> drawingObjects = new LinkedList<Base>();
		private int width = 800;
		private int height = 1200;
		private int leftMargin = 24;
		private bool disposed = false;

        /// <summary>
        /// Backend id of the image buffer.
        /// </summary>
        private int imageBufferId = -1;
		
		/// <summary>
		/// Create a new drawing buffer. The default drawing buffer size will be
		/// the configured media size ("Printing,Media,Print Area,Media Width" and
		/// "Printing,Media,Print Area,Media Length"), which is also normally the
		/// dimensions of the label for printing.
		///
		/// The "origin" of this buffer will be the upper left corner (x,y) = (0,0).
		/// </summary>
		public Drawing()
		{
			// The buffer takes its size and margin from configuration so that it matches the
			// configured label. int.Parse throws FormatException if a value is not a plain
			// integer, and the using disposes the configuration then too.
			using Configuration cfg = new Configuration();
			string param = cfg.GetParameter("Printing,Media,Print Area,Media Width");
			width = int.Parse(param);
			
			param = cfg.GetParameter("Printing,Media,Print Area,Media Length");
			height = int.Parse(param);

			param = cfg.GetParameter("Printing,Media,Print Area,Media Margin (X)");
			leftMargin = int.Parse(param);

			// Only the three values are kept; the configuration session ends here, before the
			// buffer is created.
			cfg.Dispose();

			// Uses the fields rather than the properties, so this constructor writes nothing back
			// to configuration.
			imageBufferId = Backend.idlNewImageBuffer(width, height, leftMargin);
		}
				
        /// <summary>
        /// Create a new drawing buffer with the specified dimensions. The "origin" of this
        /// buffer will be the upper left corner (x,y) = (0,0).
        /// </summary>
        /// <param name="width">Pixel width of the drawing buffer.</param>
        /// <param name="height">Pixel height of the drawing buffer.</param>
		public Drawing(int width, int height)
		{
			// Going through the Width and Height properties writes both values into the printer
			// configuration, so constructing a drawing with an explicit size also changes the
			// configured media width and length.
			this.Width = width;
			this.Height = height;
			using Configuration cfg = new Configuration();
			string param = cfg.GetParameter("Printing,Media,Print Area,Media Margin (X)");
			leftMargin = int.Parse(param);
			cfg.Dispose();

			// The fields were already set by the property setters above.
			imageBufferId = Backend.idlNewImageBuffer(this.width, this.height, leftMargin);
		}
		
        /// <summary>
        /// Create a new drawing buffer with the specified dimensions and
        /// left margin. The "origin" of this buffer will be the upper
        /// left corner (x,y) = (0,0).
        /// </summary>
        /// <param name="width">Pixel width of the drawing buffer.</param>
        /// <param name="height">Pixel height of the drawing buffer.</param>
        /// <param name="leftMargin">Number of pixels to left of the origin.</param>
		public Drawing(int width, int height, int leftMargin)
		{
			// All three properties persist their values to configuration, so this constructor
			// rewrites the configured media width, length and X margin as well.
			Width = width;
			Height = height;
			LeftMargin = leftMargin;

			imageBufferId = Backend.idlNewImageBuffer(width, height, leftMargin);
		}

        /// <summary>
        /// Turn partial rendering support for the drawing buffer on or off.
        /// If partial rendering is enabled, parts of the drawn objects which
        /// do not fit will be cut off. The default for partial rendering is off.
        /// </summary>
        public bool PartialRendering
        {
            // Combined by OR with each object's own PartialRendering in Base.Render.
            get 
            {
                return partialRendering;
            }

            set 
            {
                partialRendering = value;
            }
        }
        
		/// <summary>
		/// The width of the drawing buffer.
		/// </summary>
		public int Width
		{
			get 
			{
				return width;
			}
			set 
			{
				// The setter only stores the value and writes it to configuration; it does not
				// touch the native buffer created in the constructor, which keeps the size it was
				// given then.
				width = value;
				// Each assignment opens and closes a full configuration session (idlCfgInit,
				// idlCfgSet, idlCfgCleanup), so setting this in a loop pays that cost every time.
				Configuration cfg = new Configuration();
				cfg.SetParameter("Printing,Media,Print Area,Media Width", width.ToString());
				cfg.Dispose();
			}
		}

		/// <summary>
		/// The height of the drawing buffer.
		/// </summary>
		public int Height
		{
			get 
			{
				return height;
			}
			set 
			{
				height = value;
				// Same pattern as Width: the value goes to "Media Length" in configuration, and
				// the native buffer is not resized.
				Configuration cfg = new Configuration();
				cfg.SetParameter("Printing,Media,Print Area,Media Length", height.ToString());
				cfg.Dispose();
			}
		}

		/// <summary>
		/// The distance between the origin of the buffer and the left edge.
		/// </summary>
		public int LeftMargin
		{
			get 
			{
				return leftMargin;
			}
			set 
			{
				leftMargin = value;
				// Same pattern as Width: the value goes to "Media Margin (X)" in configuration,
				// and the native buffer is not changed.
				Configuration cfg = new Configuration();
				cfg.SetParameter("Printing,Media,Print Area,Media Margin (X)", leftMargin.ToString());
				cfg.Dispose();
			}
		}

		/// <summary>
		/// This method will be run when the object is Finalized (i.e. cleaned
		/// up by the garbage collector) if it has not been disposed before.
		/// </summary>
		~Drawing()
		{
			Dispose(false);
		}

		/// <summary>
		/// This will normally be called to cleanup and close the Drawing object.
		/// </summary>
		public void Dispose() 
		{
			Dispose(true);
            // Tell the garbage collector that since this object has been
            // disposed properly, it doesn't have to be Finalized when garbage
            // collected - that only has to be done if somebody forgets to call Dispose.
			System.GC.SuppressFinalize(this);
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
			// The buffer is freed at most once. The status of idlFreeImageBuffer is not passed to
			// HandleError, so this call itself does not throw.
			if(!disposed) {
				if(disposing)
				{
					// We don't have any nested objects.
				}
                // According to the .NET manual:
                // If your object makes direct calls to an operating system via P/Invoke, be
                // sure to force required garbage collections (using the System.GC methods)
                // after you release unmanaged resources.

				Backend.idlFreeImageBuffer(imageBufferId);
			}
			// Set after the free, so any later Dispose or finalizer call does nothing.
			disposed = true;
		}
		
		/// <summary>
		/// This clears the drawing buffer, so that the current contents of the buffer will be zero (empty).
		/// </summary>
		public void Clear()
		{
			// The native buffer is cleared first; if that fails, HandleError throws and the object
			// list is left as it was.
			int res = Backend.idlClearImageBuffer(imageBufferId);
			Backend.HandleError(res);
			// The object list is emptied as well, so a later Render draws nothing until objects
			// are added again.
			while (drawingObjects.Count > 0)
			    drawingObjects.RemoveFirst();
		}

		/// <summary>
		/// This exports an image buffer to a file (i.e. copies the image buffer).
		/// Both PNG and XBM are supported image formats, and are selected based on the
		/// extension of the file you specify (.png or .xbm). Note that the image file
		/// dimensions are identical to the dimensions of the drawing buffer.
		/// </summary>
		/// <param name="filename">The filename to use for the image "snapshot".</param>
		public void Export(string filename) 
		{
			// Exports the buffer's current pixels; objects that have been added but not yet
			// rendered do not appear in the file.
			int res = Backend.idlExportImageBuffer(imageBufferId, filename);
			Backend.HandleError(res);
		}

		/// <summary>
		/// Reserved for mirroring the drawing buffer around its vertical axis.
		/// Currently this has no effect.
		/// </summary>
		public void MirrorVerticalAxis()
		{
		}
		
		/// <summary>
		/// Similar to MirrorVerticalAxis, but works horizontally. Currently this
		/// has no effect.
		/// </summary>
		public void MirrorHorizontalAxis()
		{
		}

		/// <summary>
		/// Process all objects contained in this drawing buffer, drawing it into the hidden
		/// image buffer. Since it's hidden, you would typically call Export
		/// to see what you've drawn.
		/// </summary>
		public void Render()
		{
			// Objects are drawn in the order they were added. Nothing here clears the buffer
			// first, so calling Render twice draws each object twice. Adding or removing objects
			// from inside an object's Render throws InvalidOperationException from the enumerator.
			foreach(Base curobj in drawingObjects)
                curobj.Render(this);
		}
        
        /// <summary>
        /// Adds a new object to the drawing buffer. This object will be
        /// drawn as part of the Render operation.
        /// </summary>
        public void AddObject(Base drawObject) 
        {
            // The same object may be added more than once, and each occurrence is drawn.
            drawingObjects.AddLast(drawObject);
        }

        /// <summary>
        /// Removes an object from the drawing buffer. This must be done
        /// in order for the object to no longer be drawn with Render.
        /// </summary>
        public void RemoveObject(Base drawObject)
        {
            // Removes only the first occurrence. An object that is not in the list is ignored
            // without an error.
            drawingObjects.Remove(drawObject);
        }
		
        /// <summary>
        /// This operator acts as a synonym for AddObject. That is, the following
        /// operations both add a Line to the given drawing buffer:
        ///
        /// drawing.AddObject(new Line(0,0,0,100));
        ///
        /// drawing += new Line(0,0,0,100);
        /// </summary>
        /// <param name="drawing">The drawing to acquire a new object.</param>
        /// <param name="drawObject">The object to add to the drawing.</param>
        /// <returns>The drawing with the object added.</returns>
        public static Drawing operator +(Drawing drawing, Base drawObject)
        {
			// The drawing is changed and the same instance is returned, so "drawing += obj" is
			// also seen through any other reference to that drawing.
			drawing.AddObject(drawObject);
			return drawing;
        }

        /// <summary>
        /// This operator acts as a synonym for RemoveObject. That is, the following
        /// operations both remove a Line from the given drawing buffer:
        ///
        /// drawing.RemoveObject(myobject);
        ///
        /// drawing -= myobject;
        /// </summary>
        /// <param name="drawing">The drawing to delete an object from.</param>
        /// <param name="drawObject">The object to remove from the drawing.</param>
        /// <returns>The drawing with the object removed.</returns>
        public static Drawing operator -(Drawing drawing, Base drawObject)
        {
			drawing.RemoveObject(drawObject);
			return drawing;
        }

		/// <summary>
		/// This object represents a Barcode (1D or 2D) which can be drawn using the
		/// Render method of a Drawing. It has no other drawing operations which can be done
		/// directly on it.
		/// </summary>
		public class Barcode : Base
		{
			/// <summary>
			/// Defaults: 100 pixels high, ratio 3, and no human-readable line.
			/// </summary>
			private bool humanReadable = false;
			private string type = String.Empty;
			private string data = String.Empty;
			private int height = 100;
			private int ratio = 3;
			private string humanReadableFont = String.Empty;
			private bool disposed = false;

			/// <summary>
			/// Create a new Barcode object.
			/// </summary>
			public Barcode()
			{
			}

			/// <summary>
			/// Create a new Barcode object given X, Y (x,y) position, and a
			/// 1D or 2D barcode type, which can be any one of the symbologies types supported by
			/// the label printer.
			/// </summary>
			/// <param name="x">X position of barcode.</param>
			/// <param name="y">Y position of barcode.</param>
			/// <param name="type">One of the supported symbologies.</param>
			public Barcode(int x, int y, string type)
			{
				this.Point.X = x;
				this.Point.Y = y;
				this.type = type;
			}

			/// <summary>
			/// Create a new Barcode object given X, Y (x,y) position, a
			/// 1D or 2D barcode type, which can be any one of the symbologies types supported by
			/// the label printer, and data (the contents of the barcode to be created).
			/// </summary>
			/// <param name="x">X position of barcode.</param>
			/// <param name="y">Y position of barcode.</param>
			/// <param name="type">One of the supported symbologies.</param>
			/// <param name="data">The contents of the barcode.</param>
			public Barcode(int x, int y, string type, string data)
			{
				this.Point.X = x;
				this.Point.Y = y;
				this.type = type;
				this.data = data;
			}

			/// <summary>
			/// The barcode type, naming one of the symbologies supported by
			/// the label printer.
			/// </summary>
			public string Type
			{
				get 
				{
					return type;
				}
				set 
				{
					type = value;
				}
			}

			/// <summary>
			/// The actual encoded data of the barcode.
			/// </summary>
			public string Data
			{
				get 
				{
					return data;
				}
				set 
				{
					data = value;
				}
			}

			/// <summary>
			/// The height of the barcode in pixels.
			/// </summary>
			public int Height
			{
				get 
				{
					return height;
				}
				set 
				{
					height = value;
				}
			}

			/// <summary>
			/// The ratio of the widths of narrow and wide bars to one another.
			/// </summary>
			public int Ratio
			{
				get 
				{
					return ratio;
				}
				set 
				{
					ratio = value;
				}
			}

			/// <summary>
			/// Whether or not to draw a human-readable version of the barcode data beneath it.
			/// </summary>
			public bool HumanReadable
			{
				get 
				{
					return humanReadable;
				}
				set 
				{
					humanReadable = value;
				}
			}

			/// <summary>
			/// The font to use for the human readable portion of the barcode.
			/// </summary>
			public string HumanReadableFont
			{
				get 
				{
					return humanReadableFont;
				}
				set 
				{
					humanReadableFont = value;
				}
			}

            /// <summary>
            /// Releases any native resources held by this object. Not
            /// needed at the moment but will suppress compiler warnings.
            /// </summary>
			public void Dispose() 
			{
				Dispose(true);
				System.GC.SuppressFinalize(this);
			}

            /// <summary>
            /// Releases any native resources held by this object. Not
            /// needed at the moment but will suppress compiler warnings.
            /// </summary>
			protected virtual void Dispose(bool disposing) 
			{
				if(!disposed) 
				{
					if(disposing) 
					{
					}
				}
				disposed = true;
			}

            /// <summary>
            /// Outputs the data for this barcode as a string, for debugging
            /// purposes.
            /// </summary>
            public override string ToString()
            {
                return data;
            }

			internal override void Draw()
			{
				// Every barcode attribute is sent again on each draw, because the native library
				// keeps them as current state that would otherwise carry over from the previous
				// barcode.
				int res = Backend.idlSelectBarcode(type);
				Backend.HandleError(res);
				res = Backend.idlSetBarcodeHeight(height);
				Backend.HandleError(res);
				res = Backend.idlSetBarcodeRatio(ratio);
				Backend.HandleError(res);

				// The font is sent in both branches; the empty name means no human-readable line
				// and also clears any font left by an earlier barcode.
				if (humanReadable == true)
				{
					res = Backend.idlSetBarcodeFont(humanReadableFont);
					Backend.HandleError(res);
				}
				else
				{
					res = Backend.idlSetBarcodeFont(String.Empty);
					Backend.HandleError(res);
				}

				// The length is the count of UTF-16 chars in data. A null Data throws
				// NullReferenceException here, before the native call.
				res = Backend.idlRenderBarcode(data, data.Length);
				Backend.HandleError(res);
			}
		}

		
		/// <summary>
		/// This type of object is not meant to be inherited by you.
		/// Its purpose is to implement common services.
		/// </summary>
		public abstract class Base
		{
			/// <summary>
			/// Sent as the print position before drawing; how the object sits relative to it
			/// depends on Alignment.
			/// </summary>
			public Point Point;
			private int direction = 0;
			private bool partialRendering = false;
			private int widthMagnification = 1;
			private int heightMagnification = 1;
			private Drawing.Alignment alignment = 
				Drawing.Alignment.HorizontalLeftVerticalBottom;

            protected Base()
            {
            }

            /// <summary>
            /// Alignment is a property of drawing objects which causes them
            /// to be positioned differently. By default, the alignment indicates
            /// that the object be positioned with its lower left corner at the
            /// position indicated by the Point property.
            ///
            /// Altering the Alignment results in objects being placed relative to the
            /// point in a different way, such as with the center of the object at
            /// the set point, or top right of the object at the set point.
            /// </summary>
            public Alignment Alignment
			{
				get 
				{
					return alignment;
				}
				set
				{
					alignment = value;
				}
			}

			/// <summary>
			/// Specify a run direction for the object. The value 0 represents 0
			/// degrees (the default)
			/// </summary>
			public int Direction
			{
				get 
				{
					return direction;
				}
				set
				{
					direction = value;
				}
			}

			/// <summary>
			/// Specifies whether to cut objects off if they exceed the boundaries of
			/// the drawing buffer.
			/// </summary>
			public bool PartialRendering
			{
				get 
				{
					return partialRendering;
				}
				set
				{
					partialRendering = value;
				}
			}

			/// <summary>
			/// This sets the horizontal magnification of the objects drawn to the
			/// drawing buffer. This will magnify the value for each pixel by the
			/// specified amount
			/// </summary>
			public int WidthMagnification
			{
				get 
				{
					return widthMagnification;
				}
				set
				{
					widthMagnification = value;
				}
			}
			
			/// <summary>
			/// This sets the vertical magnification of the objects drawn to the
			/// drawing buffer. This will magnify the value for each pixel by the
			/// specified amount
			/// </summary>
			public int HeightMagnification
			{
				get 
				{
					return heightMagnification;
				}
				set
				{
					heightMagnification = value;
				}
			}

			public void Render(Drawing drawing)
			{
				// The buffer is reselected for every object, so objects belonging to different
				// drawings can be rendered in any interleaving without drawing into the wrong
				// buffer.
				int res = Backend.idlSelectImageBuffer(drawing.imageBufferId);
				Backend.HandleError(res);

				res = Backend.idlSetPrintPosition(Point.X, Point.Y);
				Backend.HandleError(res);

				res = Backend.idlSetAlignment((int) alignment);
				Backend.HandleError(res);

				res = Backend.idlSetDirection(direction);
				Backend.HandleError(res);

				res = Backend.idlSetMagnification(widthMagnification, 
					heightMagnification);
				Backend.HandleError(res);

				// Convert.ToInt32 turns the bool into 1 or 0, the flag values idlSetClipping
				// takes; clipping is on if either the object or the drawing enables it.
				res = Backend.idlSetClipping(Convert.ToInt32(
					partialRendering || drawing.PartialRendering));
				Backend.HandleError(res);

				// Runs only after every attribute above has been set; if any earlier call throws,
				// nothing is drawn for this object.
				Draw();
			}

			/// <summary>
			/// Base itself draws nothing; subclasses override this to issue their own render call.
			/// </summary>
			internal virtual void Draw()
			{
			}
		}

		/// <summary>
		/// This represents a line object which can be drawn using the
		/// Render method of a Drawing.
		/// </summary>
		public class Line : Base
		{
			public Point EndPoint;
			/// <summary>
			/// Defaults to a 1-pixel line when no width is given.
			/// </summary>
			private int lineWidth = 1;
			private bool disposed = false;

			/// <summary>
			/// Create a new, empty Line object.
			/// </summary>
			public Line()
			{
			}

			/// <summary>
			/// Create a new line given the pixel coordinates at each end.
			/// </summary>
			/// <param name="x1">The X position of the line's beginning.</param>
			/// <param name="y1">The Y position of the line's beginning.</param>
			/// <param name="x2">The X position of the line's end.</param>
			/// <param name="y2">The Y position of the line's end.</param>
			public Line(int x1, int y1, int x2, int y2)
			{
				Point.X = x1;
				Point.Y = y1;
				EndPoint.X = x2;
				EndPoint.Y = y2;
			}

			/// <summary>
			/// Create a new line given the pixel coordinates at each end.
			/// </summary>
			/// <param name="x1">The X position of the line's beginning.</param>
			/// <param name="y1">The Y position of the line's beginning.</param>
			/// <param name="x2">The X position of the line's end.</param>
			/// <param name="y2">The Y position of the line's end.</param>
			/// <param name="lineWidth">The thickness of the line in pixels.</param>
			public Line(int x1, int y1, int x2, int y2, int lineWidth)
			{
				Point.X = x1;
				Point.Y = y1;
				EndPoint.X = x2;
				EndPoint.Y = y2;
				this.lineWidth = lineWidth;
			}
			
			/// <summary>
			/// The line's weight, that is, it's thickness in pixels.
			/// </summary>
			public int LineWidth
			{
				get 
				{
					return lineWidth;
				}
				set 
				{
					lineWidth = value;
				}
			}

            /// <summary>
            /// This method will be called if the object was created but not
            /// Disposed before it was Finalized. This is so that the object can
            /// be Disposed even if someone forgets to do it when done with the
            /// object.
            /// </summary>
			~Line()
			{
				Dispose(false);
			}
			
			/// <summary>
			/// Dispose of the object. This cannot actually be called by you, but if you call
			/// GC.SuppressFinalize then it will never need to be called. This method is
			/// also called by the garbage collector if it gets an object that nobody
			/// called Dispose on. Because the garbage collector doesn't call Dispose with
			/// any arguments, the standard Dispose pattern is to pass "false" every time
			/// by default, and "true" when called explicitly.
			/// </summary>
			public void Dispose() 
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// This actually disposes of the object. It's not supposed to ever be called
			/// directly from other code. If a finalizer is running a static Dispose is called
			/// instead so unmanaged resources are disposed but managed resources are not. If
			/// the disposing parameter is true, both managed and unmanaged resources are disposed.
			/// </summary>
			/// <param name="disposing">true if this is called intentionally by Dispose, false if called by the garbage collector.</param>
			protected virtual void Dispose(bool disposing) {
				if(!disposed) {
					if(disposing) {
						// Nothing to do, since there are no managed objects
					}

					// No unmanaged resources to deallocate either
				}
				disposed = true;
			}

			internal override void Draw()
			{
				// Both endpoints are passed explicitly, in addition to the print position already
				// set from Point in Base.Render.
				int res = Backend.idlRenderLine(Point.X, Point.Y, EndPoint.X,
					EndPoint.Y, lineWidth);
				Backend.HandleError(res);
			}
		}

		/// <summary>
		/// This object represents a rectangle which can be drawn using the
		/// Render method of a Drawing.
		/// </summary>
		public class Rectangle : Base
		{
			private int height;
			private int width;
			/// <summary>
			/// Width and height default to zero unless given; the border defaults to 1 pixel.
			/// </summary>
			private int lineWidth = 1;
			private bool disposed = false;

            /// <summary>
            /// Create a new rectangle with position and dimensions of zero.
            /// </summary>
			public Rectangle()
			{
			}

            /// <summary>
            /// Create a new rectangle with specified position (it's lower
            /// left hand corner by default) and dimensions.
            /// </summary>
            /// <param name="x">Pixel X location.</param>
            /// <param name="y">Pixel Y location.</param>
            /// <param name="width">Pixel width.</param>
            /// <param name="height">Pixel height.</param>
			public Rectangle(int x, int y, int width, int height)
			{
				Point.X = x;
				Point.Y = y;
				this.width = width;
				this.height = height;
			}

            /// <summary>
            /// Create a new rectangle with specified position (it's lower
            /// left hand corner by default) and dimensions.
            /// </summary>
            /// <param name="x">Pixel X location.</param>
            /// <param name="y">Pixel Y location.</param>
            /// <param name="width">Pixel width.</param>
            /// <param name="height">Pixel height.</param>
            /// <param name="lineWidth">Pixel thicknes of line used to draw rectangle.</param>
			public Rectangle(int x, int y, int width, int height, int lineWidth)
			{
				Point.X = x;
				Point.Y = y;
				this.width = width;
				this.height = height;
				this.lineWidth = lineWidth;
			}
			
			/// <summary>
			/// The height in pixels of this object.
			/// </summary>
			public int Height
			{
				get 
				{
					return height;
				}
				set 
				{
					height = value;
				}
			}

			/// <summary>
			/// The width in pixels of this object.
			/// </summary>
			public int Width
			{
				get 
				{
					return width;
				}
				set 
				{
					width = value;
				}
			}
			
			/// <summary>
			/// The thickness of the border of the rectangle in pixels.
			/// </summary>
			public int LineWidth
			{
				get 
				{
					return lineWidth;
				}
				set 
				{
					lineWidth = value;
				}
			}

			~Rectangle()
			{
				Dispose(false);
			}
			
			/// <summary>
			/// Dispose of the object. This cannot actually be called by you, but if you call
			/// GC.SuppressFinalize then it will never need to be called. This method is
			/// also called by the garbage collector if it gets an object that nobody
			/// called Dispose on. Because the garbage collector doesn't call Dispose with
			/// any arguments, the standard Dispose pattern is to pass "false" every time
			/// by default, and "true" when called explicitly.
			/// </summary>
			public void Dispose() 
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// This actually disposes of the object. It's not supposed to ever be called
			/// directly from other code. If a finalizer is running a static Dispose is called
			/// instead so unmanaged resources are disposed but managed resources are not. If
			/// the disposing parameter is true, both managed and unmanaged resources are disposed.
			/// </summary>
			/// <param name="disposing">true if this is called intentionally by Dispose, false if called by the garbage collector.</param>
			protected virtual void Dispose(bool disposing) {
				if(!disposed) {
					if(disposing) {
						// Nothing to do, since there are no managed objects
					}
					// No unmanaged resources to deallocate either
				}
				disposed = true;
			}

			internal override void Draw()
			{
				// No coordinates are passed: the box is placed at the print position set from
				// Point in Base.Render and anchored according to Alignment, which is the lower
				// left corner by default.
				int res = Backend.idlRenderBox(width, height, lineWidth);
				Backend.HandleError(res);
			}
		}

		/// <summary>
		/// This object represents a line of text which can be drawn using the
		/// Render method of a Drawing. The only current way to draw
		/// multiple lines of text is to break it into multiple objects. Note that you must
		/// select the alignment accordingly (usually one with HorizontalLeft), and use
		/// a Y position you are okay with, based on the font and the size of the font.
		/// </summary>
		public class Text : Base
		{
			/// <summary>
			/// Defaults: ISO-8859-1 encoding, "Univers" font, 12 points, no slant, and width
			/// enlargement 100.
			/// </summary>
			private CharacterEncoding characterEncoding = CharacterEncoding.ISO_8859_1;
			private string fontName = "Univers";
			private string data = String.Empty;
			private int height = 12;
			private int slant = 0;
			private int widthEnlargement = 100;
			private bool disposed = false;
			
			/// <summary>
			/// Create a new Text object.
			/// </summary>
			public Text()
			{
			}

			/// <summary>
			/// Create a new Text object given X, Y (x,y) position, and a font name. Note
			/// that the font specified must be the full name of a font installed on the
			/// printer, without any extensions.
			/// </summary>
			/// <param name="x">X position of text.</param>
			/// <param name="y">Y position of text.</param>
			/// <param name="fontName">Font name to display text with.</param>
			public Text(int x, int y, string fontName)
			{
				Point.X = x;
				Point.Y = y;
				this.fontName = fontName;
			}

			/// <summary>
			/// Create a new Text object given X, Y (x,y) position, and a font name, and the
			/// actual text data. Note that the font specified must be the full name of a
			/// font installed on the printer, without any extensions.
			/// </summary>
			/// <param name="x">X position of text.</param>
			/// <param name="y">Y position of text.</param>
			/// <param name="fontName">Font name to display text with.</param>
			/// <param name="data">The text to display.</param>
			public Text(int x, int y, string fontName, string data)
			{
				Point.X = x;
				Point.Y = y;
				this.fontName = fontName;
				this.data = data;
			}
			
			/// <summary>
			/// The name of the font with which to display the text. Note that the font specified
			/// must be the full name of a font installed on the printer, without any extensions.
			/// </summary>
			public string FontName
			{
				get 
				{
					return fontName;
				}
				set 
				{
					fontName = value;
				}
			}

			/// <summary>
			/// The actual text to display.
			/// </summary>
			public string Data
			{
				get 
				{
					return data;
				}
				set 
				{
					data = value;
				}
			}

			/// <summary>
			/// Estimated or set slant angle.
			/// </summary>
			public int Slant
			{
				get 
				{
					return slant;
				}
				set 
				{
					slant = value;
				}
			}

			/// <summary>
			/// The height of the text in points (not pixels).
			/// </summary>
			public int Height
			{
				get 
				{
					return height;
				}
				set 
				{
					height = value;
				}
			}

			/// <summary>
			/// This acts as a set or estimated character width enlargement ratio, with a
			/// default of 100.
			/// </summary>
			public int WidthEnlargement
			{
				get 
				{
					return widthEnlargement;
				}
				set 
				{
					widthEnlargement = value;
				}
			}
			
			/// <summary>
			/// The encoding to use to store the text of this object when printing. The default
			/// is CharacterEncoding.ISO_8859_1.
			/// </summary>
			public CharacterEncoding CharacterEncoding
			{
				get 
				{
					return characterEncoding;
				}
				set 
				{
					characterEncoding = value;
				}
			}

			~Text()
			{
				Dispose(false);
			}
			
			/// <summary>
			/// Dispose of the object. This cannot actually be called by you, but if you call
			/// GC.SuppressFinalize then it will never need to be called. This method is
			/// also called by the garbage collector if it gets an object that nobody
			/// called Dispose on. Because the garbage collector doesn't call Dispose with
			/// any arguments, the standard Dispose pattern is to pass "false" every time
			/// by default, and "true" when called explicitly.
			/// </summary>
			public void Dispose() 
			{
				Dispose(true);
				System.GC.SuppressFinalize(this);
			}

			/// <summary>
			/// This actually disposes of the object. It's not supposed to ever be called
			/// directly from other code. If a finalizer is running a static Dispose is called
			/// instead so unmanaged resources are disposed but managed resources are not. If
			/// the disposing parameter is true, both managed and unmanaged resources are disposed.
			/// </summary>
			/// <param name="disposing">true if this is called intentionally by Dispose, false if called by the garbage collector.</param>
			protected virtual void Dispose(bool disposing) {
				if(!disposed) {
					if(disposing) {
						// Nothing to do, since there are no managed objects
					}

					// No unmanaged resources to deallocate either
				}
				disposed = true;
			}

            /// <summary>
            /// Outputs the data to be displayed by this object as a string,
            /// which is useful for debugging. This does not return the font or other
            /// properties of how the label will be displayed, but only the
            /// data field.
            /// </summary>
            public override string ToString()
            {
                return data;
            }

			internal override void Draw()
			{
				// All text attributes are set before idlRenderText, because that call uses the
				// attributes currently held by the native library.
				int res = Backend.idlSetTextCharEncoding((int) characterEncoding);
				Backend.HandleError(res);

				res = Backend.idlSetTextFont(fontName);
				Backend.HandleError(res);

				// Height is passed as points, not pixels.
				res = Backend.idlSetTextSize(height);
				Backend.HandleError(res);

				res = Backend.idlSetTextSlant(slant);
				Backend.HandleError(res);

				res = Backend.idlSetTextSizeRatio(widthEnlargement);
				Backend.HandleError(res);
				// The length is the count of UTF-16 chars in data. A null Data throws
				// NullReferenceException before the native call.
				res = Backend.idlRenderText(data, data.Length);
				Backend.HandleError(res);
			}
		}

		/// <summary>
		/// Contains information about a specific alignment method. The C API uses
		/// numbers 1, 2 .. 9 to represent all the alignment methods.
		/// </summary>
		public enum Alignment
		{
			/// <summary>
			/// The values must stay 1 to 9 in this order, since the cast to int is what reaches
			/// idlSetAlignment. Value = 3 * row + column + 1, with row bottom/center/top = 0/1/2
			/// and column left/center/right = 0/1/2; for example HorizontalCenterVerticalTop = 3 *
			/// 2 + 1 + 1 = 8.
			/// </summary>
			HorizontalLeftVerticalBottom = 1,
			HorizontalCenterVerticalBottom = 2,
			HorizontalRightVerticalBottom = 3,
			HorizontalLeftVerticalCenter = 4,
			HorizontalCenterVerticalCenter = 5,
			HorizontalRightVerticalCenter = 6,
			HorizontalLeftVerticalTop = 7,
			HorizontalCenterVerticalTop = 8,
			HorizontalRightVerticalTop = 9
		}
	}
}
