using System;
using System.Drawing;

namespace FENRAVO.Common.Hooks.Events
{
    public class MouseStopEventArgs : EventArgs
    {
        public MouseStopEventArgs(Point position, Point[] lastPositions)
        {
            Position = position;
            LastPositions = lastPositions;
        }

        /// <summary>
        /// Where the pointer rests, in screen coordinates.
        /// </summary>
        public Point Position { get; }

        /// <summary>
        /// The positions of the move that ended, newest first (the first is Position).
        /// </summary>
        public Point[] LastPositions { get; }
    }
}
