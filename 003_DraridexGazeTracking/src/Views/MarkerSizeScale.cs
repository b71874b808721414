/*
 * Declares the two-member MarkerSizeScale enum and the delegate type for position-adjust events.
 */
using System.Windows;
using System.Windows.Controls;
using Gazette.ComponentModel;
using Gazette.Windows;

namespace Draridex.GazeTracking.Views
{
	public enum MarkerSizeScale
	{
		Image,
		View
	}

	public delegate void PositionAdjustEventHandler (object sender, PositionAdjustEventArgs e);
}
