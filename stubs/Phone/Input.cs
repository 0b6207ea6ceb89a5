// Stand-in for Silverlight's input on Windows Phone (System.Windows.Point, System.Windows.Input: mouse
// events, Touch.FrameReported): the phone is not rebuilt here; only the members LightsUp and its start
// program use. The start program reports the finger (the mouse) through Touch.ReportFrame.

using System;

namespace System.Windows
{
    public struct Point
    {
        public double X;
        public double Y;

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}

namespace System.Windows.Input
{
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class MouseButtonEventArgs : RoutedEventArgs
    {
    }

    public enum TouchAction { Down = 1, Move = 2, Up = 3 }

    public sealed class TouchPoint
    {
        internal TouchPoint(TouchAction action, Point position)
        {
            Action = action;
            Position = position;
        }

        public TouchAction Action { get; private set; }
        public Point Position { get; private set; }
    }

    public delegate void TouchFrameEventHandler(object sender, TouchFrameEventArgs e);

    public sealed class TouchFrameEventArgs : EventArgs
    {
        private readonly TouchPoint _Primary;

        internal TouchFrameEventArgs(TouchPoint primary)
        {
            _Primary = primary;
        }

        /// <summary>The finger, in page coordinates (pages fill the screen, so relativeTo changes nothing).</summary>
        public TouchPoint GetPrimaryTouchPoint(UIElement relativeTo)
        {
            return _Primary;
        }
    }

    public static class Touch
    {
        /// <summary>Raised once per frame in which the finger went down, moved or went up.</summary>
        public static event TouchFrameEventHandler FrameReported;

        /// <summary>Host: reports one touch frame of the primary finger at a page position.</summary>
        public static void ReportFrame(TouchAction action, Point position)
        {
            FrameReported?.Invoke(null, new TouchFrameEventArgs(new TouchPoint(action, position)));
        }
    }
}
