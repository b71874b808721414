/*
 * Carries an origin point, the current point, and their difference, which is computed once at
 * construction.
 */
using System;
using System.Windows;

namespace Draridex.GazeTracking.Views
{
	public class PositionAdjustEventArgs : EventArgs
	{
		public Point OriginPosition { get; }
		public Point ActualPosition { get; }
		public Point PositionDelta { get; }

		public PositionAdjustEventArgs(Point originPosition, Point actualPosition)
		{
			OriginPosition = originPosition;
			ActualPosition = actualPosition;
			// Current minus origin: (10, 5) to (13, 1) gives (3, -4).
			PositionDelta = new Point(
				actualPosition.X - originPosition.X,
				actualPosition.Y - originPosition.Y);
		}
	}
}
