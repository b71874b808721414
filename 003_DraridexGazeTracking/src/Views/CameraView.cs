/*
 * Displays a camera frame in a templated Image part and derives read-only values that a template
 * can bind to when drawing a marker over the frame. The inputs are the frame's pixel size and the
 * part's laid-out size. Changes cascade through dependency-property callbacks: a new ImageSource
 * or a resize of the Image recomputes ImageScalingFactor. That change rescales the displayed image
 * size, marker position, marker size and stroke thickness, and a new displayed size recomputes
 * ViewScalingFactor against a fixed 640 by 480 reference. WPF raises a change callback only when
 * the stored value differs, so some handlers call the update methods directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Draridex.GazeTracking.Views
{
    /// <summary>
    /// Has no drawing code of its own; its look comes from the default style looked up through the
    /// key set in the static constructor.
    /// </summary>
    public class CameraView : Control
    {
        /// <summary>
        /// Writable inputs; each of these nine is registered with a static callback that forwards
        /// to a protected virtual On...Changed method.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty;
        public static readonly DependencyProperty IsMarkerVisibleProperty;
        public static readonly DependencyProperty MarkerPositionProperty;
        public static readonly DependencyProperty MarkerSizeScaleProperty;
        public static readonly DependencyProperty MarkerSizeProperty;
        public static readonly DependencyProperty MarkerFillBrushProperty;
        public static readonly DependencyProperty MarkerStrokeThicknessProperty;
        public static readonly DependencyProperty MarkerStrokeBrushProperty;
        public static readonly DependencyProperty MarkerOpacityProperty;
        /// <summary>
        /// Read-only outputs: the private key is needed to set the value, while the public
        /// DependencyProperty is what bindings and GetValue use.
        /// </summary>
        private static readonly DependencyPropertyKey ImageScalingFactorPropertyKey;
        public static readonly DependencyProperty ImageScalingFactorProperty;
        public static readonly DependencyPropertyKey ViewScalingFactorPropertyKey;
        public static readonly DependencyProperty ViewScalingFactorProperty;
        private static readonly DependencyPropertyKey ActualImageWidthPropertyKey;
        public static readonly DependencyProperty ActualImageWidthProperty;
        private static readonly DependencyPropertyKey ActualImageHeightPropertyKey;
        public static readonly DependencyProperty ActualImageHeightProperty;
        private static readonly DependencyPropertyKey ActualMarkerPositionXPropertyKey;
        public static readonly DependencyProperty ActualMarkerPositionXProperty;
        private static readonly DependencyPropertyKey ActualMarkerPositionYPropertyKey;
        public static readonly DependencyProperty ActualMarkerPositionYProperty;
        private static readonly DependencyPropertyKey ActualMarkerSizePropertyKey;
        public static readonly DependencyProperty ActualMarkerSizeProperty;
        private static readonly DependencyPropertyKey ActualMarkerMarginPropertyKey;
        public static readonly DependencyProperty ActualMarkerMarginProperty;
        private static readonly DependencyPropertyKey ActualMarkerStrokeThicknessPropertyKey;
        public static readonly DependencyProperty ActualMarkerStrokeThicknessProperty;
        /// <summary>
        /// The template's Image part, looked up in OnApplyTemplate; while it is null,
        /// ImageScalingFactor stays 1.0 and no resize is tracked.
        /// </summary>
        private Image _image;
        public BitmapSource ImageSource
        {
            get => GetValue(ImageSourceProperty) as BitmapSource; 
            set => SetValue(ImageSourceProperty, value);
        }
        public bool IsMarkerVisible
        {
            get => (bool)GetValue(IsMarkerVisibleProperty);
            set => SetValue(IsMarkerVisibleProperty, value);
        }
        public Point MarkerPosition
        {
            get => (Point)GetValue(MarkerPositionProperty);
            set => SetValue(MarkerPositionProperty, value);
        }
        public MarkerSizeScale MarkerSizeScale
        {
            get => (MarkerSizeScale) GetValue(MarkerSizeScaleProperty);
            set => SetValue(MarkerSizeScaleProperty, value);
        }
        public double MarkerSize
        {
            get => (double) GetValue(MarkerSizeProperty);
            set => SetValue(MarkerSizeProperty, value);
        }
        public Brush MarkerFillBrush
        {
            get => GetValue(MarkerFillBrushProperty) as Brush;
            set => SetValue(MarkerFillBrushProperty, value);
        }
        public double MarkerStrokeThickness
        {
            get => (double) GetValue(MarkerStrokeThicknessProperty);
            set => SetValue(MarkerStrokeThicknessProperty, value);
        }
        public Brush MarkerStrokeBrush
        {
            get => GetValue(MarkerStrokeBrushProperty) as Brush;
            set => SetValue(MarkerStrokeBrushProperty, value);
        }
        public double MarkerOpacity
        {
            get => (double) GetValue(MarkerOpacityProperty);
            set => SetValue(MarkerOpacityProperty, value);
        }
        /// <summary>
        /// Displayed units per frame pixel, written only by UpdateImageScalingFactor.
        /// </summary>
        public double ImageScalingFactor
        {
            get => (double)GetValue(ImageScalingFactorProperty);
            private set => SetValue(ImageScalingFactorPropertyKey, value);
        }

        /// <summary>
        /// Displayed units per pixel of the fixed 640 by 480 reference, written only by
        /// UpdateViewScalingFactor.
        /// </summary>
        public double ViewScalingFactor
        {
            get => (double)GetValue(ViewScalingFactorProperty);
            private set => SetValue(ViewScalingFactorPropertyKey, value);
        }
        /// <summary>
        /// Frame width after scaling by ImageScalingFactor, or 0 when there is no ImageSource.
        /// </summary>
        public double ActualImageWidth
        {
            get => (double)GetValue(ActualImageWidthProperty);
            private set=>SetValue(ActualImageWidthPropertyKey,value);
        }
        public double ActualImageHeight
        {
            get => (double)GetValue(ActualImageHeightProperty);
            private set=>SetValue(ActualImageHeightPropertyKey,value);
        }
        /// <summary>
        /// Marker X in displayed units: MarkerPosition.X times ImageScalingFactor.
        /// </summary>
        public double ActualMarkerPositionX
        {
            get => (double)GetValue(ActualMarkerPositionXProperty);
            private set=>SetValue(ActualMarkerPositionXPropertyKey,value);
        }
        public double ActualMarkerPositionY
        {
            get => (double)GetValue(ActualMarkerPositionYProperty);
            private set=>SetValue(ActualMarkerPositionYPropertyKey,value);
        }
        /// <summary>
        /// Marker size scaled by whichever factor MarkerSizeScale selects.
        /// </summary>
        public double ActualMarkerSize
        {
            get => (double)GetValue(ActualMarkerSizeProperty);
            private set => SetValue(ActualMarkerSizePropertyKey, value);
        }
        /// <summary>
        /// A uniform negative margin of half the marker size on every side.
        /// </summary>
        public Thickness ActualMarkerMargin
        {
            get => (Thickness)GetValue(ActualMarkerMarginProperty);
            private set => SetValue(ActualMarkerMarginPropertyKey, value);
        }
        public double ActualMarkerStrokeThickness
        {
            get => (double) GetValue(ActualMarkerStrokeThicknessProperty);
            private set => SetValue(ActualMarkerStrokeThicknessPropertyKey, value);
        }
        /// <summary>
        /// Registers every dependency property before any instance exists. Until callers set the
        /// inputs, derived values come from these defaults: scaling factors 1.0, sizes and
        /// thicknesses 0, transparent brushes and MarkerSizeScale.Image.
        /// </summary>
        static CameraView()
        {
            ImageSourceProperty = DependencyProperty.Register
            (
                nameof(ImageSource),
                typeof(BitmapSource),
                typeof(CameraView),
                new PropertyMetadata
                (
                    default(BitmapSource), 
                    OnImageSourcePropertyChanged
                )
            );
            IsMarkerVisibleProperty = DependencyProperty.Register
            (
                nameof(IsMarkerVisible),
                typeof(bool),
                typeof(CameraView),
                new PropertyMetadata
                (
                    false,
                    OnIsMarkerVisiblePropertyChanged
                )
            );
            MarkerPositionProperty = DependencyProperty.Register
            (
                nameof(MarkerPosition),
                typeof(Point),
                typeof(CameraView),
                new PropertyMetadata
                (
                    default(Point), 
                    OnMarkerPositionPropertyChanged
                )
            );
            MarkerSizeScaleProperty = DependencyProperty.Register
            (
                nameof(MarkerSizeScale),
                typeof(MarkerSizeScale),
                typeof(CameraView),
                new PropertyMetadata
                (
                    MarkerSizeScale.Image, 
                    OnMarkerSizeScalePropertyChanged
                )
            );
            MarkerSizeProperty = DependencyProperty.Register
            (
                nameof(MarkerSize),
                typeof(double),
                typeof(CameraView),
                new PropertyMetadata
                (
                    0d,
                    OnMarkerSizePropertyChanged
                )
            );
            MarkerFillBrushProperty = DependencyProperty.Register
            ( 
                nameof(MarkerFillBrush),
                typeof(Brush), 
                typeof(CameraView), 
                new PropertyMetadata
                (
                    Brushes.Transparent,
                    OnMarkerFillBrushPropertyChanged
                )
            );
            MarkerStrokeThicknessProperty = DependencyProperty.Register
            (
                nameof(MarkerStrokeThickness),
                typeof(double),
                typeof(CameraView),
                new PropertyMetadata
                (
                    0.0,
                    OnMarkerStrokeThicknessPropertyChanged
                )
            );
            MarkerStrokeBrushProperty = DependencyProperty.Register
            (
                nameof(MarkerStrokeBrush),
                typeof(Brush), 
                typeof(CameraView), 
                new PropertyMetadata
                    (
                        Brushes.Transparent, 
                        OnMarkerStrokeBrushPropertyChanged
                    )
            );
            MarkerOpacityProperty = DependencyProperty.Register
            (
                nameof(MarkerOpacity),
                typeof(double),
                typeof(CameraView),
                new PropertyMetadata
                (
                    0.0,
                    OnMarkerOpacityPropertyChanged
                )
            );
            // RegisterReadOnly returns a key; the public property is taken from it on the next
            // line, so only code holding the key can set the value.
            ImageScalingFactorPropertyKey = DependencyProperty.RegisterReadOnly
            (
                nameof(ImageScalingFactor),
                typeof(double),
                typeof(CameraView),
                new PropertyMetadata
                (
                    1.0,
                    OnImageScalingFactorPropertyChanged
                )
            );
            ImageScalingFactorProperty = ImageScalingFactorPropertyKey.DependencyProperty;
            // Its change callback reruns marker size and stroke thickness, which may depend on
            // this factor.
            ViewScalingFactorPropertyKey = DependencyProperty.RegisterReadOnly
            (
                nameof(ViewScalingFactor),
                typeof(double),
                typeof(CameraView),
                new PropertyMetadata
                (
                    1.0,
                    OnViewScalingFactorPropertyChanged
                )
            );
            ViewScalingFactorProperty = ViewScalingFactorPropertyKey.DependencyProperty;
            // Both image-size properties have callbacks, because either dimension changing can
            // alter ViewScalingFactor.
            ActualImageWidthPropertyKey = DependencyProperty.RegisterReadOnly
            (
                nameof(ActualImageWidth),
                typeof(double),
                typeof(CameraView),
                new PropertyMetadata
                (
                    0.0,
                    OnActualImageWidthPropertyChanged
                )
            );
            ActualImageWidthProperty = ActualImageWidthPropertyKey.DependencyProperty;
            ActualImageHeightPropertyKey = DependencyProperty.RegisterReadOnly
            (
                nameof(ActualImageHeight),
                typeof(double),
                typeof(CameraView),
                new PropertyMetadata
                (
                    0.0,
                    OnActualImageHeightPropertyChanged
                )
            );
            ActualImageHeightProperty = ActualImageHeightPropertyKey.DependencyProperty;
            // Registered without callbacks, since nothing further is derived from marker position,
            // size, margin or stroke values.
            ActualMarkerPositionXPropertyKey = DependencyProperty.RegisterReadOnly
            (
                nameof(ActualMarkerPositionX),
                typeof(double),
                typeof(CameraView),
                new PropertyMetadata
                (
                    0.0
                )
            );
            ActualMarkerPositionXProperty = ActualMarkerPositionXPropertyKey.DependencyProperty;
            ActualMarkerPositionYPropertyKey = DependencyProperty.RegisterReadOnly
            (
                nameof(ActualMarkerPositionY),
                typeof(double),
                typeof(CameraView),
                new PropertyMetadata
                (
                    0.0
                )
            );
            ActualMarkerPositionYProperty = ActualMarkerPositionYPropertyKey.DependencyProperty;
            ActualMarkerSizePropertyKey = DependencyProperty.RegisterReadOnly
            (
                nameof(ActualMarkerSize),
                typeof(double),
                typeof(CameraView),
                new PropertyMetadata(0.0)
            );
            ActualMarkerSizeProperty = ActualMarkerSizePropertyKey.DependencyProperty;
            ActualMarkerMarginPropertyKey = DependencyProperty.RegisterReadOnly
            (
                nameof(ActualMarkerMargin),
                typeof(Thickness),
                typeof(CameraView),
                new PropertyMetadata
                (
                    default(Thickness)
                )
            );
            ActualMarkerMarginProperty = ActualMarkerMarginPropertyKey.DependencyProperty;
            ActualMarkerStrokeThicknessPropertyKey = DependencyProperty.RegisterReadOnly
            (
                nameof(ActualMarkerStrokeThickness),
                typeof(double),
                typeof(CameraView),
                new PropertyMetadata
                (
                    0.0
                )
            );
            ActualMarkerStrokeThicknessProperty = ActualMarkerStrokeThicknessPropertyKey.DependencyProperty;
            // Makes WPF look up a theme style keyed on CameraView rather than on Control, which is
            // where the template with the Image part comes from.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CameraView), new FrameworkPropertyMetadata(typeof(CameraView)));
        }
        public override void OnApplyTemplate()
        {
            // Unhooks the previous part so a re-applied template does not leave the handler
            // attached to an Image that is no longer shown.
            if (_image != null)
            {
                _image.SizeChanged -= ImageOnSizeChanged;
            }
            base.OnApplyTemplate();
            // nameof(_image) yields the string "_image", so the template part must carry exactly
            // that name; any other name or element type leaves _image null.
            _image = GetTemplateChild(nameof(_image)) as Image;
            if (_image != null)
            {
                // No factor is computed here; the part reports its first nonzero size through
                // SizeChanged after layout, and that handler computes it.
                _image.SizeChanged += ImageOnSizeChanged;
            }
        }
        /// <summary>
        /// ImageScalingFactor may keep its value when the frame changes, so the image size is
        /// refreshed here explicitly. For example, with no Image part the factor stays 1.0, so
        /// swapping a 640 by 480 frame for a 1280 by 720 one raises no factor callback. Without the
        /// second call, the displayed size would remain 640 by 480.
        /// </summary>
        protected virtual void OnImageSourceChanged(BitmapSource oldValue, BitmapSource newValue)
        {
            UpdateImageScalingFactor();
            UpdateActualImageSize();
        }
        /// <summary>
        /// No derived value depends on visibility, brushes or opacity; these empty virtual hooks
        /// exist only for subclasses to override.
        /// </summary>
        protected virtual void OnIsMarkerVisibleChanged(bool newValue)
        {
        }
        protected virtual void OnMarkerPositionChanged(Point oldValue, Point newValue)
        {
            UpdateActualMarkerPosition();
        }
        /// <summary>
        /// Switching the scale changes which factor applies, so both marker size and stroke
        /// thickness are recomputed.
        /// </summary>
        protected virtual void OnMarkerSizeScaleChanged(MarkerSizeScale oldValue, MarkerSizeScale newValue)
        {
            UpdateActualMarkerSize();
            UpdateActualMarkerStrokeThickness();
        }
        protected virtual void OnMarkerSizeChanged(double oldValue, double newValue)
        {
            UpdateActualMarkerSize();
        }
        protected virtual void OnMarkerFillBrushChanged(Brush oldValue, Brush newValue)
        {
        }
        protected virtual void OnMarkerStrokeThicknessChanged(double oldValue, double newValue)
        {
            UpdateActualMarkerStrokeThickness();
        }
        protected virtual void OnMarkerStrokeBrushChanged(Brush oldValue, Brush newValue)
        {
        }
        protected virtual void OnMarkerOpacityChanged(double oldValue, double newValue)
        {
        }
        /// <summary>
        /// Image size is updated first. If it changes, its callback recomputes ViewScalingFactor,
        /// and with it the View-scaled size and stroke, before the later calls run. The last two
        /// calls then bring the Image-scaled marker values up to date.
        /// </summary>
        protected virtual void OnImageScalingFactorChanged(double oldValue, double newValue)
        {
            UpdateActualImageSize();
            UpdateActualMarkerPosition();
            UpdateActualMarkerSize();
            UpdateActualMarkerStrokeThickness();
        }
        /// <summary>
        /// Position is absent because it always uses ImageScalingFactor, whatever MarkerSizeScale
        /// says.
        /// </summary>
        protected virtual void OnViewScalingFactorChanged(double oldValue, double newValue)
        {
            UpdateActualMarkerSize();
            UpdateActualMarkerStrokeThickness();
        }
        /// <summary>
        /// UpdateActualImageSize sets width before height, so this can run once with the new width
        /// and old height before the height callback runs it again with both new values.
        /// </summary>
        protected virtual void OnActualImageWidthChanged(double oldValue, double newValue)
        {
            UpdateViewScalingFactor();
        }
        protected virtual void OnActualImageHeightChanged(double oldValue, double newValue)
        {
            UpdateViewScalingFactor();
        }
        /// <summary>
        /// Each static callback checks the target is a CameraView, unboxes old and new values to
        /// the registered type, and passes them to the matching instance method.
        /// </summary>
        private static void OnImageSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CameraView control)
            {
                control.OnImageSourceChanged(e.OldValue as BitmapSource, e.NewValue as BitmapSource);
            }
        }
        private static void OnIsMarkerVisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CameraView control)
            {
                control.OnIsMarkerVisibleChanged((bool) e.NewValue);
            }
        }
        private static void OnMarkerPositionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CameraView control)
            {
                control.OnMarkerPositionChanged((Point) e.OldValue, (Point) e.NewValue);
            }
        }
        private static void OnMarkerSizeScalePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CameraView control)
            {
                control.OnMarkerSizeScaleChanged((MarkerSizeScale)e.OldValue, (MarkerSizeScale)e.NewValue);
            }
        }
        private static void OnMarkerSizePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CameraView control)
            {
                control.OnMarkerSizeChanged((double) e.OldValue, (double) e.NewValue);
            }
        }
        private static void OnMarkerFillBrushPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CameraView control)
            {
                control.OnMarkerFillBrushChanged(e.OldValue as Brush, e.NewValue as Brush);
            }
        }
        private static void OnMarkerStrokeThicknessPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CameraView control)
            {
                control.OnMarkerStrokeThicknessChanged((double) e.OldValue, (double) e.NewValue);
            }
        }
        private static void OnMarkerStrokeBrushPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CameraView control)
            {
                control.OnMarkerStrokeBrushChanged(e.OldValue as Brush, e.NewValue as Brush);
            }
        }
        private static void OnMarkerOpacityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CameraView control)
            {
                control.OnMarkerOpacityChanged((double) e.OldValue, (double) e.NewValue);
            }
        }
        private static void OnImageScalingFactorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CameraView control)
            {
                control.OnImageScalingFactorChanged((double) e.OldValue, (double) e.NewValue);
            }
        }
        private static void OnViewScalingFactorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CameraView control)
            {
                control.OnViewScalingFactorChanged((double) e.OldValue, (double) e.NewValue);
            }
        }
        private static void OnActualImageWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CameraView control)
            {
                control.OnActualImageWidthChanged((double) e.OldValue, (double) e.NewValue);
            }
        }
        private static void OnActualImageHeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CameraView control)
            {
                control.OnActualImageHeightChanged((double) e.OldValue, (double) e.NewValue);
            }
        }
        /// <summary>
        /// Any layout resize of the Image part changes how many displayed units each frame pixel
        /// gets.
        /// </summary>
        private void ImageOnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateImageScalingFactor();
        }
        private void UpdateImageScalingFactor()
        {
            // Needs both the frame and the part; without either, the factor falls back to 1.0, so
            // frame pixels map one to one.
            if (ImageSource != null && _image != null)
            {
                // Example: an Image laid out at 800 by 600 showing a 1280 by 720 frame gives 0.625
                // horizontally and about 0.833 vertically.
                var factor = new Size(_image.ActualWidth / ImageSource.PixelWidth, _image.ActualHeight / ImageSource.PixelHeight);

                // The smaller ratio is kept, so the whole scaled frame fits inside the part in
                // both directions; in the example above, 0.625.
                ImageScalingFactor = factor.Width <= factor.Height ? factor.Width : factor.Height;
            }
            else
            {
                ImageScalingFactor = 1.0;
            }
        }
        /// <summary>
        /// Example: a displayed size of 800 by 450 gives 1.25 and 0.9375, and the smaller, 0.9375,
        /// becomes ViewScalingFactor.
        /// </summary>
        private void UpdateViewScalingFactor()
        {
            // FIXED WEBCAM RESOLUTION 640 * 480
            var factor = new Size(ActualImageWidth / 640,ActualImageHeight/480);
            ViewScalingFactor = (factor.Width <= factor.Height) ? factor.Width : factor.Height;
        }
        /// <summary>
        /// Multiplies the frame's pixel size by the current factor; at 0.625 a 1280 by 720 frame
        /// becomes 800 by 450.
        /// </summary>
        private void UpdateActualImageSize()
        {
            if (ImageSource != null)
            {
                var width = ImageScalingFactor * ImageSource.PixelWidth;
                var height = ImageScalingFactor * ImageSource.PixelHeight;
                ActualImageWidth = width;
                ActualImageHeight = height;
            }
            else
            {
                ActualImageWidth = 0;
                ActualImageHeight = 0;
            }
        }
        /// <summary>
        /// MarkerPosition is read in frame pixels; at a factor of 0.625, a marker at (640, 360)
        /// lands at (400, 225) in displayed units.
        /// </summary>
        private void UpdateActualMarkerPosition()
        {
            var x = ImageScalingFactor * MarkerPosition.X;
            var y = ImageScalingFactor * MarkerPosition.Y;
            ActualMarkerPositionX = x;
            ActualMarkerPositionY = y;
        }
      
        /// <summary>
        /// With MarkerSize 20, Image scaling at 0.625 gives 12.5 and View scaling at 0.9375 gives
        /// 18.75. A MarkerSizeScale matching neither case leaves ActualMarkerSize as it was, but
        /// the margin is still recomputed from it.
        /// </summary>
        private void UpdateActualMarkerSize()
        {
            switch (MarkerSizeScale)
            {
                case MarkerSizeScale.Image:
                    ActualMarkerSize = ImageScalingFactor * MarkerSize;
                    break;
                case MarkerSizeScale.View:
                    ActualMarkerSize = ViewScalingFactor * MarkerSize;
                    break;
            }
            // A marker of size 12.5 gets a margin of -6.25 on each side: half its size on every
            // edge.
            ActualMarkerMargin = new Thickness(-ActualMarkerSize / 2);
        }
        /// <summary>
        /// Uses the same factor choice as UpdateActualMarkerSize; with MarkerStrokeThickness 2 and
        /// View scaling at 0.9375 the result is 1.875. Any other MarkerSizeScale value leaves the
        /// previous thickness.
        /// </summary>
        private void UpdateActualMarkerStrokeThickness()
        {
            switch (MarkerSizeScale)
            {
                case MarkerSizeScale.Image:
                    ActualMarkerStrokeThickness = ImageScalingFactor * MarkerStrokeThickness;
                    break;
                case MarkerSizeScale.View:
                    ActualMarkerStrokeThickness = ViewScalingFactor * MarkerStrokeThickness;
                    break;
            }
        }
    }
}
