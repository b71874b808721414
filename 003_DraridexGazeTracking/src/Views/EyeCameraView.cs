/*
 * Extends CameraView with a rotatable sub-marker and a region-of-interest rectangle. Raw values
 * set by callers (sub-marker size, angle and stroke thickness, and the ROI rectangle) flow through
 * static change callbacks into virtual instance hooks. These hooks recompute read-only "Actual"
 * properties scaled by the base class's ImageScalingFactor or ViewScalingFactor. Overrides of the
 * base-class scale hooks run the same recomputation, so the derived values follow either input.
 * Brush, opacity and ROI visibility carry no derived state, and their hooks are empty extension
 * points.
 */
using System.Windows;
using System.Windows.Media;

namespace Draridex.GazeTracking.Views
{
	public class EyeCameraView : CameraView
	{
		#region Dependency Property/Event

		/// <summary>
		/// Size of the sub-marker before scaling; the default of 0x0 leaves the actual size and
		/// margin at zero until a size is set.
		/// </summary>
		public static readonly DependencyProperty SubMarkerSizeProperty =
			DependencyProperty.Register(
				nameof(SubMarkerSize),
				typeof(Size),
				typeof(EyeCameraView),
				new PropertyMetadata(default(Size), OnSubMarkerSizePropertyChanged));


		/// <summary>
		/// Rotation in degrees, copied straight into SubMarkerTransform.Angle rather than being
		/// stored in a derived property.
		/// </summary>
		public static readonly DependencyProperty SubMarkerAngleProperty =
			DependencyProperty.Register(
				nameof(SubMarkerAngle),
				typeof(double),
				typeof(EyeCameraView),
				new PropertyMetadata(0.0, OnSubMarkerAnglePropertyChanged));


		public static readonly DependencyProperty SubMarkerFillBrushProperty =
			DependencyProperty.Register(
				nameof(SubMarkerFillBrush),
				typeof(Brush),
				typeof(EyeCameraView),
				new PropertyMetadata(Brushes.Transparent, OnSubMarkerFillBrushPropertyChanged));


		/// <summary>
		/// Unscaled stroke width; ActualSubMarkerStrokeThickness holds the scaled value.
		/// </summary>
		public static readonly DependencyProperty SubMarkerStrokeThicknessProperty =
			DependencyProperty.Register(
				nameof(SubMarkerStrokeThickness),
				typeof(double),
				typeof(EyeCameraView),
				new PropertyMetadata(0.0, OnSubMarkerStrokeThicknessPropertyChanged));


		public static readonly DependencyProperty SubMarkerStrokeBrushProperty =
			DependencyProperty.Register(
				nameof(SubMarkerStrokeBrush),
				typeof(Brush),
				typeof(EyeCameraView),
				new PropertyMetadata(Brushes.Transparent, OnSubMarkerStrokeBrushPropertyChanged));


		public static readonly DependencyProperty SubMarkerOpacityProperty =
			DependencyProperty.Register(
				nameof(SubMarkerOpacity),
				typeof(double),
				typeof(EyeCameraView),
				new PropertyMetadata(0.0, OnSubMarkerOpacityPropertyChanged));


		/// <summary>
		/// Unlike the other callbacks, this one forwards only the new value to its hook.
		/// </summary>
		public static readonly DependencyProperty IsRoiVisibleProperty =
			DependencyProperty.Register(
				nameof(IsRoiVisible),
				typeof(bool),
				typeof(EyeCameraView),
				new PropertyMetadata(false, OnIsRoiVisiblePropertyChanged));


		/// <summary>
		/// Rectangle in image coordinates; it is scaled only by ImageScalingFactor, whatever
		/// MarkerSizeScale says.
		/// </summary>
		public static readonly DependencyProperty RoiProperty =
			DependencyProperty.Register(
				nameof(Roi),
				typeof(Rect),
				typeof(EyeCameraView),
				new PropertyMetadata(default(Rect), OnRoiPropertyChanged));


		public static readonly DependencyProperty RoiBrushProperty =
			DependencyProperty.Register(
				nameof(RoiBrush),
				typeof(Brush),
				typeof(EyeCameraView),
				new PropertyMetadata(Brushes.Transparent, OnRoiBrushPropertyChanged));


		public static readonly DependencyProperty RoiOpacityProperty =
			DependencyProperty.Register(
				nameof(RoiOpacity),
				typeof(double),
				typeof(EyeCameraView),
				new PropertyMetadata(0.0, OnRoiOpacityPropertyChanged));


		/// <summary>
		/// Derived properties are registered read-only: only this class can set them through the
		/// private key, while outside code can still read and bind to the public
		/// DependencyProperty.
		/// </summary>
		private static readonly DependencyPropertyKey ActualSubMarkerWidthPropertyKey =
			DependencyProperty.RegisterReadOnly(
				nameof(ActualSubMarkerWidth),
				typeof(double),
				typeof(EyeCameraView),
				new PropertyMetadata(0.0));

		public static readonly DependencyProperty ActualSubMarkerWidthProperty
			= ActualSubMarkerWidthPropertyKey.DependencyProperty;


		private static readonly DependencyPropertyKey ActualSubMarkerHeightPropertyKey =
			DependencyProperty.RegisterReadOnly(
				nameof(ActualSubMarkerHeight),
				typeof(double),
				typeof(EyeCameraView),
				new PropertyMetadata(0.0));

		public static readonly DependencyProperty ActualSubMarkerHeightProperty
			= ActualSubMarkerHeightPropertyKey.DependencyProperty;


		/// <summary>
		/// Negative half-size margin, kept in step with the actual width and height by
		/// UpdateActualSubMarkerSize.
		/// </summary>
		private static readonly DependencyPropertyKey ActualSubMarkerMarginPropertyKey =
			DependencyProperty.RegisterReadOnly(
				nameof(ActualSubMarkerMargin),
				typeof(Thickness),
				typeof(EyeCameraView),
				new PropertyMetadata(default(Thickness)));

		public static readonly DependencyProperty ActualSubMarkerMarginProperty
			= ActualSubMarkerMarginPropertyKey.DependencyProperty;


		/// <summary>
		/// Holds a single RotateTransform per view, created in the constructor and mutated in place
		/// when the angle changes.
		/// </summary>
		private static readonly DependencyPropertyKey SubMarkerTransformPropertyKey =
			DependencyProperty.RegisterReadOnly(
				nameof(SubMarkerTransform),
				typeof(RotateTransform),
				typeof(EyeCameraView),
				new PropertyMetadata(null));

		public static readonly DependencyProperty SubMarkerTransformProperty
			= SubMarkerTransformPropertyKey.DependencyProperty;


		private static readonly DependencyPropertyKey ActualSubMarkerStrokeThicknessPropertyKey =
			DependencyProperty.RegisterReadOnly(
				nameof(ActualSubMarkerStrokeThickness),
				typeof(double),
				typeof(EyeCameraView),
				new PropertyMetadata(0.0));

		public static readonly DependencyProperty ActualSubMarkerStrokeThicknessProperty
			= ActualSubMarkerStrokeThicknessPropertyKey.DependencyProperty;


		private static readonly DependencyPropertyKey ActualRoiXPropertyKey =
			DependencyProperty.RegisterReadOnly(
				nameof(ActualRoiX),
				typeof(double),
				typeof(EyeCameraView),
				new PropertyMetadata(0.0));

		public static readonly DependencyProperty ActualRoiXProperty
			= ActualRoiXPropertyKey.DependencyProperty;


		private static readonly DependencyPropertyKey ActualRoiYPropertyKey =
			DependencyProperty.RegisterReadOnly(
				nameof(ActualRoiY),
				typeof(double),
				typeof(EyeCameraView),
				new PropertyMetadata(0.0));

		public static readonly DependencyProperty ActualRoiYProperty
			= ActualRoiYPropertyKey.DependencyProperty;


		private static readonly DependencyPropertyKey ActualRoiWidthPropertyKey =
			DependencyProperty.RegisterReadOnly(
				nameof(ActualRoiWidth),
				typeof(double),
				typeof(EyeCameraView),
				new PropertyMetadata(0.0));

		public static readonly DependencyProperty ActualRoiWidthProperty
			= ActualRoiWidthPropertyKey.DependencyProperty;


		private static readonly DependencyPropertyKey ActualRoiHeightPropertyKey =
			DependencyProperty.RegisterReadOnly(
				nameof(ActualRoiHeight),
				typeof(double),
				typeof(EyeCameraView),
				new PropertyMetadata(0.0));

		public static readonly DependencyProperty ActualRoiHeightProperty
			= ActualRoiHeightPropertyKey.DependencyProperty;

		#endregion


		#region Public Properties

		public Size SubMarkerSize
		{
			get { return (Size)GetValue(SubMarkerSizeProperty); }
			set { SetValue(SubMarkerSizeProperty, value); }
		}

		public double SubMarkerAngle
		{
			get { return (double)GetValue(SubMarkerAngleProperty); }
			set { SetValue(SubMarkerAngleProperty, value); }
		}

		public Brush SubMarkerFillBrush
		{
			get { return GetValue(SubMarkerFillBrushProperty) as Brush; }
			set { SetValue(SubMarkerFillBrushProperty, value); }
		}

		public double SubMarkerStrokeThickness
		{
			get { return (double)GetValue(SubMarkerStrokeThicknessProperty); }
			set { SetValue(SubMarkerStrokeThicknessProperty, value); }
		}

		public Brush SubMarkerStrokeBrush
		{
			get { return GetValue(SubMarkerStrokeBrushProperty) as Brush; }
			set { SetValue(SubMarkerStrokeBrushProperty, value); }
		}

		public double SubMarkerOpacity
		{
			get { return (double)GetValue(SubMarkerOpacityProperty); }
			set { SetValue(SubMarkerOpacityProperty, value); }
		}

		public bool IsRoiVisible
		{
			get { return (bool)GetValue(IsRoiVisibleProperty); }
			set { SetValue(IsRoiVisibleProperty, value); }
		}

		public Rect Roi
		{
			get { return (Rect)GetValue(RoiProperty); }
			set { SetValue(RoiProperty, value); }
		}

		public Brush RoiBrush
		{
			get { return GetValue(RoiBrushProperty) as Brush; }
			set { SetValue(RoiBrushProperty, value); }
		}

		public double RoiOpacity
		{
			get { return (double)GetValue(RoiOpacityProperty); }
			set { SetValue(RoiOpacityProperty, value); }
		}

		public double ActualSubMarkerWidth
		{
			get { return (double)GetValue(ActualSubMarkerWidthProperty); }
			private set { SetValue(ActualSubMarkerWidthPropertyKey, value); }
		}

		public double ActualSubMarkerHeight
		{
			get { return (double)GetValue(ActualSubMarkerHeightProperty); }
			private set { SetValue(ActualSubMarkerHeightPropertyKey, value); }
		}

		public Thickness ActualSubMarkerMargin
		{
			get { return (Thickness)GetValue(ActualSubMarkerMarginProperty); }
			private set { SetValue(ActualSubMarkerMarginPropertyKey, value); }
		}

		public RotateTransform SubMarkerTransform
		{
			get { return GetValue(SubMarkerTransformProperty) as RotateTransform; }
			private set { SetValue(SubMarkerTransformPropertyKey, value); }
		}

		public double ActualSubMarkerStrokeThickness
		{
			get { return (double)GetValue(ActualSubMarkerStrokeThicknessProperty); }
			private set { SetValue(ActualSubMarkerStrokeThicknessPropertyKey, value); }
		}

		public double ActualRoiX
		{
			get { return (double)GetValue(ActualRoiXProperty); }
			private set { SetValue(ActualRoiXPropertyKey, value); }
		}

		public double ActualRoiY
		{
			get { return (double)GetValue(ActualRoiYProperty); }
			private set { SetValue(ActualRoiYPropertyKey, value); }
		}

		public double ActualRoiWidth
		{
			get { return (double)GetValue(ActualRoiWidthProperty); }
			private set { SetValue(ActualRoiWidthPropertyKey, value); }
		}

		public double ActualRoiHeight
		{
			get { return (double)GetValue(ActualRoiHeightProperty); }
			private set { SetValue(ActualRoiHeightPropertyKey, value); }
		}

		#endregion


		#region Constructor

		/// <summary>
		/// Points the default style key at this type so a style for EyeCameraView is used instead
		/// of the base CameraView style.
		/// </summary>
		static EyeCameraView()
		{
			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(EyeCameraView),
				new FrameworkPropertyMetadata(typeof(EyeCameraView))
			);
		}

		public EyeCameraView()
		{
			// The angle starts at 0, which matches the SubMarkerAngle default, so no callback is
			// needed to sync them until the angle is first set; the center is fixed at (0.5, 0.5).
			SubMarkerTransform = new RotateTransform(0, .5, .5);
		}

		#endregion


		#region Protedcted/Private Methods

		//
		// CameraView
		//
		protected override void OnMarkerSizeScaleChanged(MarkerSizeScale oldValue, MarkerSizeScale newValue)
		{
			// By the time this runs, the new MarkerSizeScale is already the property value, so the
			// updates below read the new mode; ROI is not recomputed because it ignores this mode.
			base.OnMarkerSizeScaleChanged(oldValue, newValue);

			UpdateActualSubMarkerSize();
			UpdateActualSubMarkerStrokeThickness();
		}

		protected override void OnImageScalingFactorChanged(double oldValue, double newValue)
		{
			// Image scaling affects the sub-marker only in Image mode, but it always affects the
			// ROI, so all three updates run here.
			base.OnImageScalingFactorChanged(oldValue, newValue);

			UpdateActualSubMarkerSize();
			UpdateActualSubMarkerStrokeThickness();
			UpdateActualRoiPosition();
		}

		protected override void OnViewScalingFactorChanged(double oldValue, double newValue)
		{
			// View scaling never touches the ROI, so only the sub-marker values are refreshed.
			base.OnViewScalingFactorChanged(oldValue, newValue);

			UpdateActualSubMarkerSize();
			UpdateActualSubMarkerStrokeThickness();
		}


		//
		// EyeCameraView (Virtual methods for Base)
		//
		protected virtual void OnSubMarkerSizeChanged(Size oldValue, Size newValue)
		{
			// Recomputes width, height and margin together so the centering margin always matches
			// the new size.
			UpdateActualSubMarkerSize();
		}

		protected virtual void OnSubMarkerAngleChanged(double oldValue, double newValue)
		{
			// Changes the existing transform object instead of assigning a new one, so anything
			// already holding SubMarkerTransform sees the rotation without the property itself
			// changing.
			SubMarkerTransform.Angle = newValue;
		}

		/// <summary>
		/// Empty hook with no derived state; subclasses may override it to react to the brush
		/// change.
		/// </summary>
		protected virtual void OnSubMarkerFillBrushChanged(Brush oldValue, Brush newValue)
		{
		}

		protected virtual void OnSubMarkerStrokeThicknessChanged(double oldValue, double newValue)
		{
			UpdateActualSubMarkerStrokeThickness();
		}

		protected virtual void OnSubMarkerStrokeBrushChanged(Brush oldValue, Brush newValue)
		{
		}

		protected virtual void OnSubMarkerOpacityChanged(double oldValue, double newValue)
		{
		}

		protected virtual void OnIsRoiVisibleChanged(bool newValue)
		{
		}

		protected virtual void OnRoiChanged(Rect oldValue, Rect newValue)
		{
			UpdateActualRoiPosition();
		}

		protected virtual void OnRoiBrushChanged(Brush oldValue, Brush newValue)
		{
		}

		protected virtual void OnRoiOpacityChanged(double oldValue, double newValue)
		{
		}


		//
		// EyeCameraView
		//
		private static void OnSubMarkerSizePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Each static callback checks the instance type, then unboxes or casts the old and new
			// values into the typed virtual hook; brushes use "as", so a null brush passes through
			// as null.
			if (d is EyeCameraView view)
				view.OnSubMarkerSizeChanged((Size)e.OldValue, (Size)e.NewValue);
		}

		private static void OnSubMarkerAnglePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is EyeCameraView view)
				view.OnSubMarkerAngleChanged((double)e.OldValue, (double)e.NewValue);
		}

		private static void OnSubMarkerFillBrushPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is EyeCameraView view)
				view.OnSubMarkerFillBrushChanged(e.OldValue as Brush, e.NewValue as Brush);
		}

		private static void OnSubMarkerStrokeThicknessPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is EyeCameraView view)
				view.OnSubMarkerStrokeThicknessChanged((double)e.OldValue, (double)e.NewValue);
		}

		private static void OnSubMarkerStrokeBrushPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is EyeCameraView view)
				view.OnSubMarkerStrokeBrushChanged(e.OldValue as Brush, e.NewValue as Brush);
		}

		private static void OnSubMarkerOpacityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is EyeCameraView view)
				view.OnSubMarkerOpacityChanged((double)e.OldValue, (double)e.NewValue);
		}

		private static void OnIsRoiVisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is EyeCameraView view)
				view.OnIsRoiVisibleChanged((bool)e.NewValue);
		}

		private static void OnRoiPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is EyeCameraView view)
				view.OnRoiChanged((Rect)e.OldValue, (Rect)e.NewValue);
		}

		private static void OnRoiBrushPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is EyeCameraView view)
				view.OnRoiBrushChanged(e.OldValue as Brush, e.NewValue as Brush);
		}

		private static void OnRoiOpacityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is EyeCameraView view)
				view.OnRoiOpacityChanged((double)e.OldValue, (double)e.NewValue);
		}


		/// <summary>
		/// Picks the scale factor by MarkerSizeScale. Example: Image mode, ImageScalingFactor 0.5,
		/// SubMarkerSize 40x20 gives 20x10 and a margin of (-10, -5, -10, -5). If MarkerSizeScale
		/// matches neither case, width and height keep their previous values.
		/// </summary>
		private void UpdateActualSubMarkerSize()
		{
			switch (MarkerSizeScale)
			{
				case MarkerSizeScale.Image:
					ActualSubMarkerWidth = ImageScalingFactor * SubMarkerSize.Width;
					ActualSubMarkerHeight = ImageScalingFactor * SubMarkerSize.Height;
					break;
				case MarkerSizeScale.View:
					ActualSubMarkerWidth = ViewScalingFactor * SubMarkerSize.Width;
					ActualSubMarkerHeight = ViewScalingFactor * SubMarkerSize.Height;
					break;
			}

			// Pulling the box in by half its size on every side moves its top-left corner up and
			// left by half, so its center, not its corner, sits at the point where it is placed.
			ActualSubMarkerMargin = new Thickness(-ActualSubMarkerWidth / 2, -ActualSubMarkerHeight / 2, -ActualSubMarkerWidth / 2, -ActualSubMarkerHeight / 2);
		}

		/// <summary>
		/// Uses the same factor choice as the size, so the stroke scales with the marker. Example:
		/// View mode, ViewScalingFactor 1.5, SubMarkerStrokeThickness 2 gives 3. In any other mode
		/// the previous value stays.
		/// </summary>
		private void UpdateActualSubMarkerStrokeThickness()
		{
			switch (MarkerSizeScale)
			{
				case MarkerSizeScale.Image:
					ActualSubMarkerStrokeThickness = ImageScalingFactor * SubMarkerStrokeThickness;
					break;
				case MarkerSizeScale.View:
					ActualSubMarkerStrokeThickness = ViewScalingFactor * SubMarkerStrokeThickness;
					break;
			}
		}

		/// <summary>
		/// Scales all four ROI components by the image factor. Example: Roi (100, 50, 200, 80) with
		/// ImageScalingFactor 0.25 gives X 25, Y 12.5, width 50 and height 20. With the default
		/// empty Rect, the X and Y components are infinite, so the products are infinite too.
		/// </summary>
		private void UpdateActualRoiPosition()
		{
			ActualRoiX = ImageScalingFactor * Roi.X;
			ActualRoiY = ImageScalingFactor * Roi.Y;
			ActualRoiWidth = ImageScalingFactor * Roi.Width;
			ActualRoiHeight = ImageScalingFactor * Roi.Height;
		}

		#endregion
	}
}
