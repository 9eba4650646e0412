/*
 * Wraps the backend UI layer for screen objects, timers and keypad input. UI, Canvas and Keypad
 * each start their backend part in the constructor and clean it up once in Dispose or the
 * finalizer, passing result codes to HandleError. A Canvas keeps added objects in order and shows
 * or hides them. Each object gets its backend ObjectId when an Image or Text constructor creates
 * it, and every later geometry, layer or content change is sent at once under that id. Event,
 * TimerEvent and Keypad hold the delegates handed to the backend and call user handlers from them,
 * swallowing any exception.
 */
namespace ObroMex
{
    using System;
    using System.Collections.Generic;

    public class UI : IDisposable
    {
        private bool disposed = false;

        public UI()
        {
            int result = Backend.idlInitUI();
            // The init result goes to HandleError right away, before the constructor returns.
            Backend.HandleError(result);
        }

        ~UI()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose (true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cleanup runs once, whether reached from Dispose or from the finalizer; later calls only
        /// set the flag again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed) {
                if (disposing) {
                }

                int result = Backend.idlCleanupUI (1);
                Backend.HandleError(result);
            }

            this.disposed = true;
        }

        /// <summary>
        /// Only objects added through AddObject or the + operator are in its list, so Refresh and
        /// Clear act on those alone.
        /// </summary>
        public class Canvas : IDisposable
        {
            /// <summary>
            /// Keeps add order, which is the order Refresh and Clear visit; adding the same object
            /// twice gives it two entries.
            /// </summary>
            private LinkedList<Base> canvasObjects = new LinkedList<Base>();

            private TimerEvent timer;

            private bool disposed = false;

            public Canvas()
            {
                int result = Backend.idlInitUICanvas();
                Backend.HandleError(result);
            }

            /// <summary>
            /// Assigning a timer first unregisters the previous one by its stored id; assigning
            /// null only unregisters. Reassigning the same timer unregisters it and registers it
            /// again under a new id.
            /// </summary>
            public TimerEvent Timer
            {
                get
                {
                    return this.timer;
                }

                set
                {
                    if (this.timer != null) {
                        Backend.idlUIUnregisterCallbackTimer(this.timer.timerId);
                    }

                    this.timer = value;

                    if (this.timer != null) {
                        // The id is stored on the TimerEvent so a later assignment can unregister
                        // it, and the canvas keeps the TimerEvent, and with it the registered
                        // delegate, reachable.
                        this.timer.timerId = Backend.idlUIRegisterCallbackTimer(this.timer.msInterval, this.timer.backendTimerCallback);
                    }
                }
            }

            ~Canvas()
            {
                this.Dispose(false);
            }

            public void Dispose()
            {
                this.Dispose (true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                if (!this.disposed) {
                    if (disposing) {
                    }

                    int result = Backend.idlCleanupUICanvas();
                    Backend.HandleError(result);
                }

                this.disposed = true;
            }

            /// <summary>
            /// Hands control to the backend's main loop.
            /// </summary>
            public void Run()
            {
                Backend.idlUIMainLoop();
            }

            /// <summary>
            /// Hides and re-shows each tracked object in add order.
            /// </summary>
            public void Refresh ()
            {
                foreach (Base canvasObject in this.canvasObjects) {
                    canvasObject.Hide();
                    canvasObject.Show();
                }
            }

            /// <summary>
            /// Objects are hidden but not disposed, so their backend objects remain and can be
            /// added again later.
            /// </summary>
            public void Clear ()
            {
                foreach (Base canvasObject in this.canvasObjects) {
                    canvasObject.Hide();
                }

                while (this.canvasObjects.Count > 0) {
                    this.canvasObjects.RemoveFirst();
                }
            }

            /// <summary>
            /// No duplicate check: the object is appended and shown even if already listed.
            /// </summary>
            public void AddObject(Base canvasObject)
            {
                this.canvasObjects.AddLast(canvasObject);
                canvasObject.Show();
            }

            /// <summary>
            /// LinkedList.Remove drops only the first entry and returns false when absent, yet Hide
            /// runs in both cases.
            /// </summary>
            public void RemoveObject(Base canvasObject)
            {
                this.canvasObjects.Remove(canvasObject);
                canvasObject.Hide();
            }

            /// <summary>
            /// Both operators return the same canvas, so canvas += obj and chained adds work.
            /// </summary>
            public static Canvas operator +(Canvas canvas, Base canvasObject)
            {
                canvas.AddObject(canvasObject);
                return canvas;
            }

            public static Canvas operator -(Canvas canvas, Base canvasObject)
            {
                canvas.RemoveObject(canvasObject);
                return canvas;
            }

            /// <summary>
            /// Base caches location, size, layer and click on the managed side; each setter stores
            /// the value and pushes it to the backend under ObjectId.
            /// </summary>
            public abstract class Base
            {
                private Point location;

                private Size size;

                private int layer;

                private Event click;

                /// <summary>
                /// Stays 0 until an Image or Text constructor assigns the id returned by the
                /// backend create call.
                /// </summary>
                internal int ObjectId;

                protected Base()
                {
                }

                public Point Location
                {
                    get
                    {
                        return this.location;
                    }

                    set
                    {
                        this.location = value;
                        // Location and size are always sent together: location (10, 20) with the
                        // unspecified size sends 10, 20, -1, -1.
                        Backend.idlUIUpdateGeometry(this.ObjectId, this.location.X, this.location.Y, this.size.X, this.size.Y);
                    }
                }

                public Size Size
                {
                    get
                    {
                        return this.size;
                    }

                    set
                    {
                        this.size = value;
                        Backend.idlUIUpdateGeometry(this.ObjectId, this.location.X, this.location.Y, this.size.X, this.size.Y);
                    }
                }

                public int Layer
                {
                    get
                    {
                        return this.layer;
                    }

                    set
                    {
                        this.layer = value;
                        Backend.idlUIUpdateLayer(this.ObjectId, this.layer);
                    }
                }

                public Event Click
                {
                    get
                    {
                        return this.click;
                    }

                    set
                    {
                        // Keeping the Event in this field keeps its backendCallback delegate
                        // reachable while the backend holds it.
                        this.click = value;
                        // A null value throws here, because backendCallback is read from it.
                        Backend.idlUIRegisterCallbackClick(this.ObjectId, this.click.backendCallback);
                    }
                }

                /// <summary>
                /// Called by Canvas when an object is added, removed, refreshed or cleared.
                /// </summary>
                internal void Show()
                {
                    Backend.idlUIShowObject(this.ObjectId);
                }

                internal void Hide()
                {
                    Backend.idlUIHideObject(this.ObjectId);
                }
            }
            
            /// <summary>
            /// Adapts a parameterless handler to the backend click callback signature.
            /// </summary>
            public class Event
            {
                private CanvasEventHandler eventHandler;

                /// <summary>
                /// The delegate handed to the backend, kept here so that it lives as long as the Event.
                /// </summary>
                internal Backend.Callback backendCallback;

                public delegate void CanvasEventHandler();

                public Event(CanvasEventHandler eventHandler)
                {
                    this.eventHandler = eventHandler;
                    // Bound once here, so the delegate registered with the backend is the same one
                    // this object keeps alive.
                    this.backendCallback = this.BackendEvent;
                }

                /// <summary>
                /// The four pointer arguments are ignored; any exception from the handler,
                /// including one from a null handler, is caught and dropped so it never reaches the
                /// backend.
                /// </summary>
                internal void BackendEvent(IntPtr data, IntPtr evas, IntPtr evasObject, IntPtr ev)
                {
                    try {
                        this.eventHandler();
                    } catch {}
                }
            }

            /// <summary>
            /// An image object on the canvas; a size of -1 for both axes is passed when no size is
            /// given.
            /// </summary>
            public class Image : Base, IDisposable
            {
                private const int unspecifiedCoordinate = -1;

                private string filePath;

                private bool disposed = false;

                public Image()
                {
                    // The create call receives the location, size, layer and path in full. It comes
                    // first, so that the setters below update this object and not object 0.
                    ObjectId = Backend.idlUICreateImageObject (0, 0, unspecifiedCoordinate, unspecifiedCoordinate, 0, string.Empty);
                    // These setters resend the location, size and layer already given to the
                    // create call.
                    Location = new Point(0, 0);
                    Size = new Size(unspecifiedCoordinate, unspecifiedCoordinate);
                    Layer = 0;
                    // Set on the field directly, so no property update is sent for the path just
                    // passed to create.
                    this.filePath = string.Empty;
                }

                public Image (int x, int y, string filePath)
                {
                    ObjectId = Backend.idlUICreateImageObject (x, y, unspecifiedCoordinate, unspecifiedCoordinate, 0, filePath);
                    Location = new Point(x, y);
                    Size = new Size(unspecifiedCoordinate, unspecifiedCoordinate);
                    Layer = 0;
                    this.filePath = filePath;
                }

                public Image (int x, int y, string filePath, int xSize, int ySize)
                {
                    ObjectId = Backend.idlUICreateImageObject (x, y, xSize, ySize, 0, filePath);
                    Location = new Point(x, y);
                    Size = new Size(xSize, ySize);
                    Layer = 0;
                    this.filePath = filePath;
                }

                public string FilePath
                {
                    get
                    {
                        return this.filePath;
                    }

                    set
                    {
                        this.filePath = value;
                        // Sends the new path to the backend for this object's id.
                        Backend.idlUIUpdateImageProperties(ObjectId, this.filePath);
                    }
                }

                ~Image()
                {
                    this.Dispose(false);
                }

                public void Dispose()
                {
                    this.Dispose (true);
                    GC.SuppressFinalize(this);
                }

                /// <summary>
                /// Hides the object, unregisters its click callback if one is set, then removes the
                /// backend object, once only; it does not take the object out of a Canvas list.
                /// </summary>
                protected virtual void Dispose(bool disposing)
                {
                    if (!this.disposed) {
                        if (disposing) {
                        }

                        Hide();

                        if (Click != null) {
                            Backend.idlUIUnregisterCallbackClick(ObjectId, Click.BackendEvent);
                        }

                        Backend.idlUIRemoveObject(ObjectId);
                    }

                    this.disposed = true;
                }
            }

            /// <summary>
            /// A text object; without arguments it uses the "Univers" font, height 26 and color
            /// 0xffffffff.
            /// </summary>
            public class Text : Base, IDisposable
            {
                private CharacterEncoding characterEncoding;

                private const int unspecifiedCoordinate = -1;

                private string fontName = "Univers";

                private Color color;

                private string data = string.Empty;

                private int height = 26;

                private bool disposed = false;

                public Text(int x, int y, string data)
                {
                    this.data = data;
                    // Sets all four channels, alpha included, to 0xff in one assignment.
                    this.color.RGBA = 0xffffffff;

                    // Created before the setters below, which update the object named by ObjectId.
                    ObjectId = Backend.idlUICreateTextObject (x, y, unspecifiedCoordinate, unspecifiedCoordinate, 0, this.data, this.fontName, this.height, this.color.RGBA);
                    // As in Image, the setters resend geometry and layer for the id just created.
                    Location = new Point (x, y);
                    Size = new Size(unspecifiedCoordinate, unspecifiedCoordinate);
                    Layer = 0;
                }

                public Text(int x, int y, string data, string fontName, int height, Color color)
                {
                    this.data = data;
                    this.fontName = fontName;
                    this.height = height;
                    // Copies only the packed word.
                    this.color.RGBA = color.RGBA;

                    ObjectId = Backend.idlUICreateTextObject (x, y, unspecifiedCoordinate, unspecifiedCoordinate, 0, this.data, this.fontName, this.height, this.color.RGBA);
                    Location = new Point (x, y);
                    Size = new Size(unspecifiedCoordinate, unspecifiedCoordinate);
                    Layer = 0;
                }

                public string FontName
                {
                    get
                    {
                        return this.fontName;
                    }

                    set
                    {
                        this.fontName = value;
                        // Every text setter resends data, font, height and color together through
                        // UpdateTextProperties.
                        UpdateTextProperties();
                    }
                }

                public Color Color
                {
                    get
                    {
                        return this.color;
                    }
                    set
                    {
                        this.color = value;
                        UpdateTextProperties();
                    }
                }

                public string Data
                {
                    get
                    {
                        return this.data;
                    }

                    set
                    {
                        this.data = value;
                        UpdateTextProperties();
                    }
                }

                public int Height
                {
                    get
                    {
                        return this.height;
                    }

                    set
                    {
                        this.height = value;
                        UpdateTextProperties();
                    }
                }

                /// <summary>
                /// Only stored here; as an enum field it defaults to 0, which is not one of the
                /// named members.
                /// </summary>
                public CharacterEncoding CharacterEncoding
                {
                    get
                    {
                        return this.characterEncoding;
                    }
                    set
                    {
                        this.characterEncoding = value;
                    }
                }

                ~Text()
                {
                    this.Dispose(false);
                }

                public void Dispose()
                {
                    this.Dispose (true);
                    GC.SuppressFinalize(this);
                }

                /// <summary>
                /// Same teardown order as Image: hide, unregister click, remove the backend object,
                /// once only.
                /// </summary>
                protected virtual void Dispose(bool disposing)
                {
                    if (!this.disposed) {
                        if (disposing) {
                        }

                        Hide();

                        if (Click != null) {
                            Backend.idlUIUnregisterCallbackClick(ObjectId, Click.BackendEvent);
                        }

                        Backend.idlUIRemoveObject(ObjectId);
                    }

                    this.disposed = true;
                }

                /// <summary>
                /// Sends the full set of text fields in one call, so changing one property resends
                /// the other three.
                /// </summary>
                private void UpdateTextProperties()
                {
                    Backend.idlUIUpdateTextProperties(ObjectId, this.data, this.fontName, this.height, this.color.RGBA);
                }
            }
            
            /// <summary>
            /// Adapts a parameterless handler to the backend timer callback; Canvas.Timer registers
            /// it and stores the returned timerId here.
            /// </summary>
            public class TimerEvent
            {
                private CanvasTimerEventHandler eventHandler;

                /// <summary>
                /// Read only when the timer is assigned to a canvas, so later changes are not seen
                /// by an already registered timer.
                /// </summary>
                internal int msInterval;

                internal int timerId;

                internal Backend.TimerCallback backendTimerCallback;

                public delegate void CanvasTimerEventHandler();

                public TimerEvent(CanvasTimerEventHandler eventHandler, int msInterval)
                {
                    this.eventHandler = eventHandler;
                    this.msInterval = msInterval;
                    this.backendTimerCallback = this.BackendTimerEvent;
                }

                /// <summary>
                /// A null handler is skipped and any exception is dropped; the method returns 1 on
                /// every call.
                /// </summary>
                internal int BackendTimerEvent(IntPtr arg)
                {
                    try {
                        if (this.eventHandler != null) {
                            this.eventHandler();
                        }
                    } catch {}

                    return 1;
                }
            }
        }
        
        /// <summary>
        /// Starts keypad input in the backend and registers a button callback that forwards each
        /// key code to the handler.
        /// </summary>
        public class Keypad : IDisposable
        {
            private KeyEventHandler eventHandler;

            private Backend.ButtonCallback backendCallback;

            private bool disposed = false;

            public delegate void KeyEventHandler(int keycode);

            public Keypad(KeyEventHandler eventHandler)
            {
                this.eventHandler = eventHandler;

                int result = Backend.idlInitUIKeypad();
                // Storing the delegate in a field keeps it reachable while the backend holds it.
                this.backendCallback = BackendEvent;
                Backend.idlUIRegisterCallbackButton(this.backendCallback);
                // The init result is checked only after the callback has been registered.
                Backend.HandleError(result);
            }

            ~Keypad()
            {
                this.Dispose(false);
            }

            public void Dispose()
            {
                this.Dispose (true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Cleanup runs once: the keypad is cleaned up, the button callback unregistered, then
            /// the cleanup result goes to HandleError.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!this.disposed) {
                    if (disposing) {
                    }

                    int result = Backend.idlCleanupUIKeypad();
                    Backend.idlUIUnregisterCallbackButton();
                    Backend.HandleError(result);
                }

                this.disposed = true;
            }

            /// <summary>
            /// Forwards the key code unchanged; exceptions from the handler are caught and dropped.
            /// </summary>
            internal void BackendEvent(int keycode)
            {
                try {
                    this.eventHandler(keycode);
                } catch {}
            }
        }
    }
}
