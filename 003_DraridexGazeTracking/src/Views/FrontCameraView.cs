/*
 * Adds a second, scaled marker and a Ctrl+right-click position adjustment to the inherited camera
 * view. Each sub-marker setting is a dependency property whose change callback calls an instance
 * hook. The size and stroke hooks, and overrides of the inherited scale-mode and scaling-factor
 * hooks, recompute the read-only ActualSubMarkerSize, ActualSubMarkerMargin and
 * ActualSubMarkerStrokeThickness from MarkerSizeScale. OnApplyTemplate wires the template's
 * "_image" element, whose right-button handler raises PositionAdjust with the current marker
 * position and the clicked point in image coordinates.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

namespace Draridex.GazeTracking.Views
{
    public class FrontCameraView : CameraView
    {
        /// <summary>
        /// Defaults to false. Its change reaches only OnIsSubMarkerVisibleChanged, which is empty
        /// here, so visibility has no effect on the computed sizes.
        /// </summary>
        public static readonly DependencyProperty IsSubMarkerVisibleProperty =
            DependencyProperty.Register(
                nameof(IsSubMarkerVisible),
                typeof(bool),
                typeof(FrontCameraView),
                new PropertyMetadata(
                    false,
                    OnIsSubMarkerVisiblePropertyChanged
                )
            );
        /// <summary>
        /// The unscaled size. It defaults to 0, so ActualSubMarkerSize stays 0 until both this and
        /// a matching scaling factor are set.
        /// </summary>
        public static readonly DependencyProperty SubMarkerSizeProperty =
            DependencyProperty.Register(
                nameof(SubMarkerSize),
                typeof(double),
                typeof(FrontCameraView),
                new PropertyMetadata(
                    0d,
                    OnSubMarkerSizePropertyChanged
                )
            );
        public static readonly DependencyProperty SubMarkerFillBrushProperty =
            DependencyProperty.Register(
                nameof(SubMarkerFillBrush),
                typeof(Brush),
                typeof(FrontCameraView),
                new PropertyMetadata(
                    Brushes.Transparent,
                    OnSubMarkerFillBrushPropertyChanged
                )
            );
        /// <summary>
        /// The unscaled stroke width, multiplied by the same factor as SubMarkerSize in
        /// UpdateActualSubMarkerStrokeThickness.
        /// </summary>
        public static readonly DependencyProperty SubMarkerStrokeThicknessProperty =
            DependencyProperty.Register(
                nameof(SubMarkerStrokeThickness),
                typeof(double),
                typeof(FrontCameraView),
                new PropertyMetadata(
                    0d,
                    OnSubMarkerStrokeThicknessPropertyChanged
                )
            );
        public static readonly DependencyProperty SubMarkerStrokeBrushProperty =
            DependencyProperty.Register(
                nameof(SubMarkerStrokeBrush),
                typeof(Brush),
                typeof(FrontCameraView),
                new PropertyMetadata(
                    Brushes.Transparent,
                    OnSubMarkerStrokeBrushPropertyChanged
                )
            );
        public static readonly DependencyProperty SubMarkerOpacityProperty =
            DependencyProperty.Register(
                nameof(SubMarkerOpacity),
                typeof(double),
                typeof(FrontCameraView),
                new PropertyMetadata(
                    0d,
                    OnSubMarkerOpacityPropertyChanged
                )
            );

        /// <summary>
        /// Registered read-only with a private key, so only this class's private setters can write
        /// the computed value; bindings can only read it.
        /// </summary>
        private static readonly DependencyPropertyKey ActualSubMarkerSizePropertyKey =
            DependencyProperty.RegisterReadOnly(
                nameof(ActualSubMarkerSize),
                typeof(double),
                typeof(FrontCameraView),
                new PropertyMetadata(
                    0d
                )
            );
        public static readonly DependencyProperty ActualSubMarkerSizeProperty = ActualSubMarkerSizePropertyKey.DependencyProperty;

        /// <summary>
        /// Holds minus half the actual size on every side, recomputed together with
        /// ActualSubMarkerSize.
        /// </summary>
        private static readonly DependencyPropertyKey ActualSubMarkerMarginPropertyKey =
            DependencyProperty.RegisterReadOnly(
                nameof(ActualSubMarkerMargin),
                typeof(Thickness),
                typeof(FrontCameraView),
                new PropertyMetadata(
                    new Thickness()
                )
            );
        public static readonly DependencyProperty ActualSubMarkerMarginProperty = ActualSubMarkerMarginPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey ActualSubMarkerStrokeThicknessPropertyKey =
            DependencyProperty.RegisterReadOnly(
                nameof(ActualSubMarkerStrokeThickness),
                typeof(double),
                typeof(FrontCameraView),
                new PropertyMetadata(
                    0d
                )
            );
        public static readonly DependencyProperty ActualSubMarkerStrokeThicknessProperty = ActualSubMarkerStrokeThicknessPropertyKey.DependencyProperty;

        /// <summary>
        /// The template's "_image" part; right clicks on it are measured against this element.
        /// </summary>
        private Image _image;

        /// <summary>
        /// Carries the marker position at the time of the click and the clicked point converted to
        /// image coordinates.
        /// </summary>
        public event PositionAdjustEventHandler PositionAdjust;

        public bool IsSubMarkerVisible
        {
            get => (bool)GetValue(IsSubMarkerVisibleProperty);
            set => SetValue(IsSubMarkerVisibleProperty, value);
        }
        public double SubMarkerSize
        {
            get => (double)GetValue(SubMarkerSizeProperty);
            set => SetValue(SubMarkerSizeProperty, value);
        }
        public Brush SubMarkerFillBrush
        {
            get => GetValue(SubMarkerFillBrushProperty) as Brush;
            set => SetValue(SubMarkerFillBrushProperty, value);
        }
        public double SubMarkerStrokeThickness
        {
            get => (double)GetValue(SubMarkerStrokeThicknessProperty);
            set => SetValue(SubMarkerStrokeThicknessProperty, value);
        }
        public Brush SubMarkerStrokeBrush
        {
            get => GetValue(SubMarkerStrokeBrushProperty) as Brush;
            set => SetValue(SubMarkerStrokeBrushProperty, value);
        }
        public double SubMarkerOpacity
        {
            get => (double)GetValue(SubMarkerOpacityProperty);
            set => SetValue(SubMarkerOpacityProperty, value);
        }
        public double ActualSubMarkerSize
        {
            get => (double)GetValue(ActualSubMarkerSizeProperty);
            private set => SetValue(ActualSubMarkerSizePropertyKey, value);
        }
        public Thickness ActualSubMarkerMargin
        {
            get => (Thickness)GetValue(ActualSubMarkerMarginProperty);
            private set => SetValue(ActualSubMarkerMarginPropertyKey, value);
        }
        public double ActualSubMarkerStrokeThickness
        {
            get => (double)GetValue(ActualSubMarkerStrokeThicknessProperty);
            private set => SetValue(ActualSubMarkerStrokeThicknessPropertyKey, value);
        }

        /// <summary>
        /// Points the default style key at this type, so a theme style keyed by FrontCameraView
        /// supplies the template that contains "_image".
        /// </summary>
        static FrontCameraView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FrontCameraView), new FrameworkPropertyMetadata(typeof(FrontCameraView)));
        }

        public override void OnApplyTemplate()
        {
            // Unhooks the previous template's image before the template is applied again, so an
            // old image stops raising adjustments and the handler is never attached twice.
            if (_image != null)
            {
                _image.PreviewMouseRightButtonDown -= ImageOnPreviewMouseRightButtonDown;
                _image = null;
            }

            base.OnApplyTemplate();

            _image = GetTemplateChild("_image") as Image;
            if (_image != null)
            {
                _image.PreviewMouseRightButtonDown += ImageOnPreviewMouseRightButtonDown;
            }
        }

        /// <summary>
        /// Both actual values depend on the scale mode and on the factor it selects, so each of the
        /// three inherited change hooks recomputes both after the base class has run.
        /// </summary>
        protected override void OnMarkerSizeScaleChanged(MarkerSizeScale oldValue, MarkerSizeScale newValue)
        {
            base.OnMarkerSizeScaleChanged(oldValue, newValue);
            UpdateActualSubMarkerSize();
            UpdateActualSubMarkerStrokeThickness();
        }

        protected override void OnImageScalingFactorChanged(double oldValue, double newValue)
        {
            base.OnImageScalingFactorChanged(oldValue, newValue);
            UpdateActualSubMarkerSize();
            UpdateActualSubMarkerStrokeThickness();
        }

        protected override void OnViewScalingFactorChanged(double oldValue, double newValue)
        {
            base.OnViewScalingFactorChanged(oldValue, newValue);
            UpdateActualSubMarkerSize();
            UpdateActualSubMarkerStrokeThickness();
        }

        /// <summary>
        /// The empty hooks are virtual so derived views can react to settings that need no computed
        /// value here.
        /// </summary>
        protected virtual void OnIsSubMarkerVisibleChanged(bool oldValue, bool newValue)
        {
        }
        protected virtual void OnSubMarkerSizeChanged(double oldValue, double newValue)
        {
            UpdateActualSubMarkerSize();
        }
        protected virtual void OnSubMarkerFillChanged(Brush oldValue, Brush newValue)
        {
        }
        protected virtual void OnSubMarkerStrokeThicknessChanged(double oldValue, double newValue)
        {
            UpdateActualSubMarkerStrokeThickness();
        }
        protected virtual void OnSubMarkerStrokeChanged(Brush oldValue, Brush newValue)
        {
        }
        protected virtual void OnSubMarkerOpacityChanged(double oldValue, double newValue)
        {
        }

        /// <summary>
        /// Each static callback reaches the instance hook only for a FrontCameraView, unboxing the
        /// old and new values; brushes use "as", so a null brush is passed as null.
        /// </summary>
        private static void OnIsSubMarkerVisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrontCameraView view)
            {
                view.OnIsSubMarkerVisibleChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }
        private static void OnSubMarkerSizePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrontCameraView view)
            {
                view.OnSubMarkerSizeChanged((double)e.OldValue, (double)e.NewValue);
            }
        }
        private static void OnSubMarkerFillBrushPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrontCameraView view)
            {
                view.OnSubMarkerFillChanged(e.OldValue as Brush, e.NewValue as Brush);
            }
        }
        private static void OnSubMarkerStrokeThicknessPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrontCameraView view)
            {
                view.OnSubMarkerStrokeThicknessChanged((double)e.OldValue, (double)e.NewValue);
            }
        }
        private static void OnSubMarkerStrokeBrushPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrontCameraView view)
            {
                view.OnSubMarkerStrokeChanged(e.OldValue as Brush, e.NewValue as Brush);
            }
        }
        private static void OnSubMarkerOpacityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrontCameraView view)
            {
                view.OnSubMarkerOpacityChanged((double)e.OldValue, (double)e.NewValue);
            }
        }

        /// <summary>
        /// It acts only while the marker is visible and Ctrl is held.
        /// </summary>
        private void ImageOnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsMarkerVisible == true
             && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                // The point is measured in the image element's displayed units. Dividing by
                // ImageScalingFactor converts it to image pixels: a click at (300, 150) with a
                // factor of 1.5 becomes (200, 100).
                Point position = e.GetPosition(_image);
                RaisePositionAdjust(MarkerPosition, new Point(position.X / ImageScalingFactor, position.Y / ImageScalingFactor));
                // Marking the tunnelling event handled keeps the following right-button events
                // from reaching ordinary handlers, so an adjusting click does nothing else.
                e.Handled = true;
            }
        }

        private void RaisePositionAdjust(Point originPosition, Point actualPosition)
        {
            // The null-conditional call skips raising when no handler is attached.
            PositionAdjust?.Invoke(this, new PositionAdjustEventArgs(originPosition, actualPosition));
        }

        /// <summary>
        /// Under Image, SubMarkerSize 10 with ImageScalingFactor 1.5 gives 15; under View the view
        /// factor is used instead. For any other MarkerSizeScale value the size keeps its previous
        /// value.
        /// </summary>
        private void UpdateActualSubMarkerSize()
        {
            switch (MarkerSizeScale)
            {
                case MarkerSizeScale.Image:
                    ActualSubMarkerSize = ImageScalingFactor * SubMarkerSize;
                    break;
                case MarkerSizeScale.View:
                    ActualSubMarkerSize = ViewScalingFactor * SubMarkerSize;
                    break;
            }
            // Runs for every scale mode, so the margin always matches the current size: 15 gives
            // -7.5 on each side.
            ActualSubMarkerMargin = new Thickness(-ActualSubMarkerSize / 2);
        }
        /// <summary>
        /// Applies the same factor choice as the size. Any other scale mode leaves the thickness at
        /// its previous value.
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
    }
}
