/*
 * Keeps printer settings in step between the stored configuration and the backend print engine.
 * The constructor starts the print control, reads media type, print method, speed and start and
 * stop adjust from Configuration, maps them to enums or integers, and then sends all five to the
 * backend. Each property setter passes the new value to the backend through HandleError, then
 * caches it and writes it back to configuration, so the next PrintControl starts from it. The feed
 * and print methods forward to the backend and cast its integer result to Status. Dispose or the
 * finalizer runs idlCleanupPrintControl once.
 */
namespace ObroMex
{
    using System;

    public class PrintControl : IDisposable
    {
        /// <summary>
        /// Cached copies of the last value read or accepted; the getters return these without
        /// asking the backend.
        /// </summary>
        private DetectionMode detectionMode;

        private PrintMethod printMethod;

        private int printSpeed;

        private int startAdjust;

        private int stopAdjust;

        /// <summary>
        /// Set after cleanup so that idlCleanupPrintControl runs at most once.
        /// </summary>
        private bool disposed = false;

        public PrintControl()
        {
            Backend.idlInitPrintControl();

            // Also disposed when a setting below fails to parse.
            using Configuration configuration = new Configuration();

            string mediaType = configuration.GetParameter("Printing,Media,Media Type");
            // Unknown strings, including the "Continuous Var Len" the setter writes, fall to
            // VariableLengthStrip; no string read here yields TicketWithGaps.
            switch (mediaType)
            {
                case "Media With Gaps":
                    this.detectionMode = DetectionMode.LabelWithGaps;
                    break;
                case "Black Mark":
                    this.detectionMode = DetectionMode.TicketWithMarks;
                    break;
                case "Continuous Fix Len":
                    this.detectionMode = DetectionMode.FixedLengthStrip;
                    break;
                default:
                    this.detectionMode = DetectionMode.VariableLengthStrip;
                    break;
            }

            string method = configuration.GetParameter("Printing,Media,Print Method");
            // Only "Ribbon (TTR)" selects thermal transfer; any other text reads as direct
            // thermal, which matches the "No Ribbon (DT)" the setter writes.
            switch (method)
            {
                case "Ribbon (TTR)":
                    this.printMethod = PrintMethod.ThermalTransfer;
                    break;
                default:
                    this.printMethod = PrintMethod.DirectThermal;
                    break;
            }

            string speed = configuration.GetParameter("Printing,Print Quality,Print Speed");
            // int.Parse throws on a null or non-numeric string, and the constructor then ends
            // before any setting reaches the backend.
            this.printSpeed = int.Parse(speed);

            string start = configuration.GetParameter("Printing,Media,Start Adjust");
            this.startAdjust = int.Parse(start);

            string stop = configuration.GetParameter("Printing,Media,Stop Adjust");
            this.stopAdjust = int.Parse(stop);

            configuration.Dispose();

            // Sent only once every setting has been read and parsed.
            Backend.idlSetDetectionMode((int)this.detectionMode);
            Backend.idlSetPrintMethod((int)this.printMethod);
            Backend.idlSetPrintSpeed(this.printSpeed);
            Backend.idlSetStartAdjust(this.startAdjust);
            Backend.idlSetStopAdjust(this.stopAdjust);
        }

        public DetectionMode DetectionMode
        {
            get
            {
                return this.detectionMode;
            }

            set
            {
                // The field is assigned and configuration written only after HandleError returns,
                // so a rejected value is kept nowhere.
                Backend.HandleError(Backend.idlSetDetectionMode((int)value));
                this.detectionMode = value;

                // Each write uses a fresh Configuration that is disposed right after the value is
                // set.
                Configuration configuration = new Configuration();
                switch (this.detectionMode)
                {
                    case DetectionMode.LabelWithGaps:
                        configuration.SetParameter("Printing,Media,Media Type", "Media With Gaps");
                        break;
                    case DetectionMode.TicketWithMarks:
                        configuration.SetParameter("Printing,Media,Media Type", "Black Mark");
                        break;
                    // Written as the same text as LabelWithGaps, so a new PrintControl reads this
                    // mode back as LabelWithGaps.
                    case DetectionMode.TicketWithGaps:
                        configuration.SetParameter("Printing,Media,Media Type", "Media With Gaps");
                        break;
                    case DetectionMode.FixedLengthStrip:
                        configuration.SetParameter("Printing,Media,Media Type", "Continuous Fix Len");
                        break;
                    case DetectionMode.VariableLengthStrip:
                    default:
                        configuration.SetParameter("Printing,Media,Media Type", "Continuous Var Len");
                        break;
                }
                configuration.Dispose();
            }
        }

        public PrintMethod PrintMethod
        {
            get
            {
                return this.printMethod;
            }

            set
            {
                Backend.HandleError(Backend.idlSetPrintMethod((int)value));
                this.printMethod = value;

                Configuration configuration = new Configuration();
                // Only ThermalTransfer and DirectThermal are written as distinct texts, and both
                // read back to the same mode in the constructor.
                switch (this.printMethod)
                {
                    case PrintMethod.ThermalTransfer:
                        configuration.SetParameter("Printing,Media,Print Method", "Ribbon (TTR)");
                        break;
                    case PrintMethod.DirectThermal:
                    default:
                        configuration.SetParameter("Printing,Media,Print Method", "No Ribbon (DT)");
                        break;
                }

                configuration.Dispose();
            }
        }

        public int PrintSpeed
        {
            get
            {
                return this.printSpeed;
            }

            set
            {
                Backend.HandleError(Backend.idlSetPrintSpeed(value));
                this.printSpeed = value;

                Configuration configuration = new Configuration();
                // Stored as decimal text that the constructor parses back; for example a speed of
                // 4 is saved as "4".
                configuration.SetParameter("Printing,Print Quality,Print Speed", this.printSpeed.ToString());
                configuration.Dispose();
            }
        }

        public int StartAdjust
        {
            get
            {
                return this.startAdjust;
            }

            set
            {
                Backend.HandleError(Backend.idlSetStartAdjust(value));
                this.startAdjust = value;

                Configuration configuration = new Configuration();
                // A negative value such as -5 is saved as "-5" and parses back unchanged.
                configuration.SetParameter("Printing,Media,Start Adjust", this.startAdjust.ToString());
                configuration.Dispose();
            }
        }

        public int StopAdjust
        {
            get
            {
                return this.stopAdjust;
            }

            set
            {
                Backend.HandleError(Backend.idlSetStopAdjust(value));
                this.stopAdjust = value;

                Configuration configuration = new Configuration();
                configuration.SetParameter("Printing,Media,Stop Adjust", this.stopAdjust.ToString());
                configuration.Dispose();
            }
        }

        /// <summary>
        /// Finalizer path: cleans up the backend print control when Dispose was never called.
        /// </summary>
        ~PrintControl()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose (true);
            // Cleanup has already run, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed) {
                if (disposing) {
                }

                // Runs for both explicit disposal and finalization, since the managed branch above
                // has no work.
                Backend.idlCleanupPrintControl();
            }

            this.disposed = true;
        }

        public Status PrintFeed(Drawing drawing, int numberOfCopies)
        {
            // The drawing is rendered before the feed call so the print request follows it;
            // numberOfCopies goes to the backend unchanged.
            drawing.Render();
            return (Status)Backend.idlPrintFeed(numberOfCopies);
        }

        public Status TestFeed()
        {
            return (Status)Backend.idlTestFeed(0);
        }

        public Status PrintTestLabel(TestLabel testLabel)
        {
            return (Status)Backend.idlPrintTestLabel((int)testLabel);
        }

        public Status CleanFeed(int length)
        {
            return (Status)Backend.idlCleanFeed(length);
        }

        public Status FormFeed(int length)
        {
            return (Status)Backend.idlFormFeed(length);
        }

        /// <summary>
        /// Issues the same backend call as FormFeed(0).
        /// </summary>
        public Status FormFeed()
        {
            return (Status)Backend.idlFormFeed(0);
        }
    }
}
