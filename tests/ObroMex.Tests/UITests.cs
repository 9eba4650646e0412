/*
 * Drives the UI canvas event loop with the library's own hooks, idlStubPressKey and idlStubClick,
 * which queue an input for the next Canvas.Run to deliver. Each test hands its handlers to the UI
 * objects and then forces a full garbage collection. The counts afterwards therefore show that the
 * wrappers keep their delegates alive while only native code refers to them.
 */
namespace ObroMex.Tests
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;
    using Xunit;

    public class UITests
    {
        /// <summary>
        /// The stand-in's own entry points: they queue a key press or a click for the next Run.
        /// </summary>
        [DllImport("/system/usr/lib/libidlprinter.so")]
        private static extern int idlStubPressKey(int keycode);

        [DllImport("/system/usr/lib/libidlprinter.so")]
        private static extern int idlStubClick(int objectId);

        /// <summary>
        /// Collects garbage, so that a handler that nothing keeps alive is gone before it is called.
        /// </summary>
        private static void Collect()
        {
            // The second collection reclaims what the finalizers released in the first pass.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        [Fact]
        public void ShownObjectsRunTheirClickHandlersUntilRemoved()
        {
            UI.Canvas canvas = new UI.Canvas();
            using (UI ui = new UI())
            using (UI.Canvas.Text text = new UI.Canvas.Text(10, 20, "Start"))
            using (UI.Canvas.Image image = new UI.Canvas.Image(0, 40, "/tmp/logo.png", 32, 32)) {
                // Creating them sent nothing to an object that does not exist.
                Assert.DoesNotContain("object 0", Assert.Throws<GeneralException>(() => Backend.HandleError(1)).Message);
                int textClicks = 0, imageClicks = 0;
                text.Click = new UI.Canvas.Event(() => textClicks++);
                image.Click = new UI.Canvas.Event(() => imageClicks++);
                // AddObject and += both show an object on the canvas.
                canvas.AddObject(text);
                canvas += image;
                Collect();

                idlStubClick(text.ObjectId);
                idlStubClick(image.ObjectId);
                // One Run delivers both queued clicks, so each counter reaches 1.
                canvas.Run();
                Assert.Equal(1, textClicks);
                Assert.Equal(1, imageClicks);

                // Removing the text stops its clicks: the click queued next is dropped and the
                // count stays 1.
                canvas -= text;
                idlStubClick(text.ObjectId);
                canvas.Run();
                Assert.Equal(1, textClicks);
            }
            canvas.Dispose();
        }

        [Fact]
        public void TimerRunsOnceItsIntervalHasPassedUntilReplaced()
        {
            using (UI ui = new UI())
            using (UI.Canvas canvas = new UI.Canvas()) {
                int first = 0, second = 0;
                // With a 50 ms interval, a Run straight away does nothing, and a Run after 60 ms
                // fires the handler once.
                canvas.Timer = new UI.Canvas.TimerEvent(() => first++, 50);
                Collect();
                canvas.Run();
                Assert.Equal(0, first);
                Thread.Sleep(60);
                canvas.Run();
                Assert.Equal(1, first);

                // The new timer replaces the first, which never fires again; with interval 0 it
                // fires on every Run, so second reaches 2.
                canvas.Timer = new UI.Canvas.TimerEvent(() => second++, 0);
                canvas.Run();
                Thread.Sleep(60);
                canvas.Run();
                Assert.Equal(1, first);
                Assert.Equal(2, second);
                // Null clears the timer before the canvas is disposed.
                canvas.Timer = null;
            }
        }

        [Fact]
        public void KeypadHandlerGetsTheKeyCodesUntilDisposed()
        {
            using (UI ui = new UI())
            using (UI.Canvas canvas = new UI.Canvas()) {
                int pressed = 0;
                // The handler receives each raw key code, here 42.
                UI.Keypad keypad = new UI.Keypad(keycode => pressed = keycode);
                Collect();
                idlStubPressKey(42);
                canvas.Run();
                Assert.Equal(42, pressed);

                // After Dispose, key 7 is no longer delivered, and pressed keeps 42.
                keypad.Dispose();
                idlStubPressKey(7);
                canvas.Run();
                Assert.Equal(42, pressed);
            }
        }
    }
}
