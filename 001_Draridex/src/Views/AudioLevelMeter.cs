/*
 * Draws a level meter as a grid of cells, with one bar per column spanning the input level's
 * Minimum to Maximum around the vertical middle, scaled down toward the sides. Rendering fills the
 * background, draws each bar, then paints background-coloured gap columns and rows over it so the
 * bars break into cells. Changes to InputLevel, MeshSize, Foreground, Background or the render
 * size only call InvalidateVisual, so OnRender recomputes everything from the current values.
 */
using Draridex.Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Range = Draridex.Framework.Range;

namespace Draridex.Views
{
    public class AudioLevelMeter : Control
    {
        public static readonly DependencyProperty InputLevelProperty;
        public static readonly DependencyProperty MeshSizeProperty;

        public Range InputLevel
        {
            get => (Range)GetValue(InputLevelProperty);
            set => SetValue(InputLevelProperty, value);
        }

        public Size MeshSize 
        { 
            get => (Size)GetValue(MeshSizeProperty); 
            set => SetValue(MeshSizeProperty, value); 
        }

        static AudioLevelMeter()
        {
            InputLevelProperty = DependencyProperty.Register(nameof(InputLevel), typeof(Range), typeof(AudioLevelMeter),
                new PropertyMetadata(default(Range), OnInputLevelPropertyChanged));

            MeshSizeProperty = DependencyProperty.Register(nameof(MeshSize), typeof(Size), typeof(AudioLevelMeter),
                new PropertyMetadata(new Size(32, 3), OnMeshSizePropertyChanged));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(AudioLevelMeter), new FrameworkPropertyMetadata(typeof(AudioLevelMeter)));
            ForegroundProperty.OverrideMetadata(typeof(AudioLevelMeter), new FrameworkPropertyMetadata(Brushes.Black, OnForegroundPropertyChanged));
            BackgroundProperty.OverrideMetadata(typeof(AudioLevelMeter), new FrameworkPropertyMetadata(Brushes.Transparent, OnBackgroundPropertyChanged));
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The drawing depends on ActualWidth and ActualHeight, so a resize must redraw.
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            drawingContext.DrawRectangle(Background, null, new Rect(0, 0, ActualWidth, ActualHeight));
            // The horizontal pitch is a bar width plus a gap; the vertical pitch is a cell plus a
            // gap, each Height tall.
            double horizontalPitch = MeshSize.Width + MeshSize.Height, verticalPitch = 2 * MeshSize.Height;
            var center = new Size(0.5 * (ActualWidth - MeshSize.Width), 0.5 * (ActualHeight - MeshSize.Height));
            // Offsets the pattern so one bar lands exactly in the centre. For example, width 200
            // with a (32,3) mesh gives centre 84 and a horizontal pitch of 35, so dw is 11 and the
            // bars start at 14, 49 and 84.
            var dw = center.Width - horizontalPitch * Math.Floor(center.Width / horizontalPitch) - MeshSize.Height;
            // The same alignment is applied vertically so that one cell row is centred. For
            // example, height 100 gives centre 48.5, a pitch of 6 and dh of -2.5, so gap rows
            // start at -2.5, 3.5 and so on, and one cell spans 48.5 to 51.5.
            var dh = center.Height - verticalPitch * Math.Floor(center.Height / verticalPitch) - MeshSize.Height;
            // h is the middle of a gap row, so bar ends snapped to this grid fall inside gaps and
            // are hidden by them.
            var h = dh + 0.5 * MeshSize.Height;
            for (var x = dw + MeshSize.Height; x < this.ActualWidth - MeshSize.Width; x += horizontalPitch)
            {
                // The weight is 1 at the centre and falls toward 0 at the edges, so outer bars are
                // shorter.
                var weight = Math.Cos(Math.PI * (x - center.Width) / ActualWidth);
                // A level v maps to 0.5·ActualHeight·(1 − weight·v), so 1 is the top, 0 the middle
                // and −1 the bottom. Floor moves the top up and Ceiling moves the bottom down, so
                // partly covered cells show as filled. For example, with height 100, weight 1 and
                // levels 0.5 and −0.5, y0 is 23 and y1 is 77.
                var y0 = verticalPitch * Math.Floor((0.5 * ActualHeight * (1 - weight * InputLevel.Maximum) - h) / verticalPitch) + h;
                var y1 = verticalPitch * Math.Ceiling((0.5 * ActualHeight * (1 - weight * InputLevel.Minimum) - h) / verticalPitch) + h;
                drawingContext.DrawRectangle(Foreground, null, new Rect(x, y0, MeshSize.Width, y1 - y0));
            }
            // Gap columns are MeshSize.Height wide and end where each bar starts.
            for (var x = dw; x < ActualWidth; x += horizontalPitch)
            {
                drawingContext.DrawRectangle(Background, null, new Rect(x, 0, MeshSize.Height, ActualHeight));
            }
            // The gap rows are drawn last and cut the bars into cells.
            for (var y = dh; y < ActualHeight; y += verticalPitch)
            {
                drawingContext.DrawRectangle(Background, null, new Rect(0, y, ActualWidth, MeshSize.Height));
            }
        }

        private static void OnForegroundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if(d is AudioLevelMeter obj)
            {
                obj.OnForegroundChanged(e.OldValue as Brush, e.NewValue as Brush);
            }
        }

        private static void OnBackgroundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if(d is AudioLevelMeter obj)
            {
                obj.OnBackgroundChanged(e.OldValue as Brush, e.NewValue as Brush);
            }
        }

        private static void OnInputLevelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if(d is AudioLevelMeter obj)
            {
                obj.OnInputLevelChanged((Range)e.OldValue, (Range)e.NewValue);
            }
        }

        private static void OnMeshSizePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if(d is AudioLevelMeter obj)
            {
                obj.OnMeshSizeChanged((Size)e.OldValue, (Size)e.NewValue);
            }
        }

        /// <summary>
        /// Each instance handler ignores the old and new values and only schedules a redraw.
        /// </summary>
        private void OnForegroundChanged(Brush oldValue, Brush newValue)
        {
            InvalidateVisual();
        }

        private void OnBackgroundChanged(Brush oldValue, Brush newValue)
        {
            InvalidateVisual();
        }

        private void OnInputLevelChanged(Range oldValue, Range newValue)
        {
            InvalidateVisual();
        }

        private void OnMeshSizeChanged(Size oldValue, Size newValue)
        {
            InvalidateVisual();
        }
    }
}
