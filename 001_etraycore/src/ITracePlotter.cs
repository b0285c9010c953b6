/*
 * Describes a disposable trace plot. It holds a TraceContainer and either draws into a
 * TracePlotterPictureBox or a Graphics, or writes the plot to a stream as an image. Cable end,
 * both cursors and the zero point each have an enabled flag, a position and a write-only Force
 * setter. Cable end, cursor one and the zero point also have a Moving flag, and the fault has only
 * a position and an enabled flag. Convert methods map between buffer index, time and pixels, while
 * zoom, offset and view position set the visible window. Changes are reported through the changes
 * event.
 */
using System.Drawing;
using System.IO;
using System;
using System.Drawing.Imaging;
using etray_analyze;

namespace etray_core
{
    public interface ITracePlotter : IDisposable
    {
        double CableEnd 
        {
			get;
			set;
		}

        bool CableEndEnabled 
        {
			get;
			set;
		}

        /// <summary>
        /// Write-only, like the other Force setters, so a forced value cannot be read back here;
        /// read CableEnd for the position.
        /// </summary>
        double CableEndForce
        {
			set;
		}

        bool CableEndMoving
        {
            get;
            set;
        }

        CableEnd CableEndTyp 
        {
			get;
			set;
		}

        bool ChangeRateFactor
        {
            get;
            set;
        }
        
        event EventHandler<EventArgs> changes;

        /// <summary>
        /// Buffer indexes are double, so fractional positions survive conversion, while pixel
        /// values are int.
        /// </summary>
        double convertBufIdxInTime(double bufIdx);

        double convertPixelInTime(int widthPixel);

        double convertTimeInBufIdx(double time);

        double convertTimeInBufIdxNewRange(double time);

        int convertTimeInPixel(double time);

        bool CursorOneEnabled
        {
			get;
			set;
		}

        double CursorOneForce
        {
            set;
        }

        bool CursorOneMoving 
        {
            get;
            set;
        }

        double CursorOnePos
        {
			get;
			set;
		}

        bool CursorTwoEnabled 
        {
			get;
			set;
		}

        double CursorTwoForce
        {
			set;
		}

        double CursorTwoPos
        {
			get;
			set;
		}


        double FaultAtPos
        {
			get;
			set;
		}

        bool FaultEnabled
        {
			get;
			set;
		}

        bool TraceMoving
        {
            get;
            set;
        }

        bool ICEMode
        {
            get;
            set;
        }

        double TraceOffset
        {
            get;
            set;
        }

        GraphicalTracePlotter.DrawMode DrawMode1
        {
            get;
            set;
        }

        /// <summary>
        /// Writes the plot to the stream in the given image format, without needing a Graphics or a
        /// picture box.
        /// </summary>
        void generateTraceAsPicture(Stream outputStream, ImageFormat format);
        
        LengthConverter LengthConverter 
        { 
            get;
            set; 
        }

        void liveTraceDataChanged();

        void movePos(int direction, GraphicalTracePlotter.Cursor cursor);

        void paint(Graphics g, bool firstOne);

        GraphicalTracePlotter.Setup PlotterSettings
        {
            get;
            set;
        }

        void reset();

        void Resize();

        void setPictureBox(TracePlotterPictureBox pb);

        /// <summary>
        /// Takes a requested zoom factor and is kept apart from the ZoomFactor setter.
        /// </summary>
        void setZoomFactorWithoutChangeEvent(double requestedZoomFactor);

        System.Drawing.Size Size 
        { 
            get;
            set; 
        }

        void TraceBufferUpdated(bool all);

        void HandleVisibleRange();

        void FaultTraceBufferUpdated(bool initializeLVTraces);

        TraceContainer TraceContainer
        {
			get;
			set;
		}

        double Value 
        {
			get;
			set;
		}

        double viewEndAtTime();

        GraphicalTracePlotter.ViewPos ViewPos1 
        {
			get;
			set; 
		}

        double viewStartAtTime();

        bool Visible
        {
			get;
			set;
		}

        bool ZeroPointEnabled
        {
			get;
			set;
		}

        double ZeroPointForce
        {
			set;
		}

        bool ZeroPointMoving
        {
            get;
            set;
        }

        double ZeroPointPos
        {
			get;
			set;
		}

        /// <summary>
        /// Both zoom properties can be read and written, while ZoomInPossible and ZoomOutPossible
        /// below are read-only.
        /// </summary>
        double ZoomFactorRaw 
        {
			get;
			set;
		}

        double ZoomFactor 
        {
			get;
			set;
		}

        bool ZoomInPossible
        {
            get;
        }

        bool ZoomOutPossible
        {
            get;
        }

        string BackgroundMsg
        {
			get;
			set;
		}
    }
}
