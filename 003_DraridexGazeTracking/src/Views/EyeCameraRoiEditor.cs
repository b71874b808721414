using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;

namespace Draridex.GazeTracking.Views
{
    /// <summary>
    /// Implements a control for the image of an eye camera with an editable ROI.
    /// </summary>
    /// <seealso cref="EyeCameraView" />
    public class EyeCameraRoiEditor : EyeCameraView
    {
        /// <summary>
        /// The left top thumb of the image editor.
        /// </summary>
        private Thumb _roiLeftTopThumb;

        /// <summary>
        /// The top thumb of the image editor.
        /// </summary>
        private Thumb _roiTopThumb;

        /// <summary>
        /// The right top thumb of the image editor.
        /// </summary>
        private Thumb _roiRightTopThumb;

        /// <summary>
        /// The left thumb of the image editor.
        /// </summary>
        private Thumb _roiLeftThumb;

        /// <summary>
        /// The center thumb of the image editor.
        /// </summary>
        private Thumb _roiCenterThumb;

        /// <summary>
        /// The right thumb of the image editor.
        /// </summary>
        private Thumb _roiRightThumb;

        /// <summary>
        /// The left bottom thumb of the image editor.
        /// </summary>
        private Thumb _roiLeftBottomThumb;

        /// <summary>
        /// The bottom thumb of the image editor.
        /// </summary>
        private Thumb _roiBottomThumb;

        /// <summary>
        /// The right bottom thumb of the image editor.
        /// </summary>
        private Thumb _roiRightBottomThumb;

        /// <summary>
        /// The image size.
        /// </summary>
        private Size _imageSize;

        /// <summary>
        /// The <see cref="Rect"/> instance indicating the ROI area.
        /// </summary>
        private Rect _roiAreaRectangle;

        /// <summary>
        /// The start <see cref="Point"/> of the <see cref="_roiAreaRectangle"/>.
        /// </summary>
        private Point _roiAreaStartPoint;

        /// <summary>
        /// The end <see cref="Point"/> of the <see cref="_roiAreaRectangle"/>.
        /// </summary>
        private Point _roiAreaEndPoint;

        /// <summary>
        /// Overriding the default style key makes WPF use the theme style keyed to
        /// EyeCameraRoiEditor rather than the style of the base type. The nine thumbs are looked up
        /// by name in that template, so without it no handle would be wired.
        /// </summary>
        static EyeCameraRoiEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EyeCameraRoiEditor), new FrameworkPropertyMetadata(typeof(EyeCameraRoiEditor)));
        }

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call ApplyTemplate. In simplest terms, this means the method is called just before a UI element displays in an application.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Handlers are detached from the thumbs of a previously applied template before new
            // ones are looked up. A re-applied template then leaves no subscription on a discarded
            // thumb, and no handler is attached twice to the same one.
            if (_roiLeftTopThumb != null)
            {
                _roiLeftTopThumb.DragStarted -= RoiLeftTopThumbOnDragStarted;
                _roiLeftTopThumb.DragDelta -= RoiLeftTopThumbOnDragDelta;
                _roiLeftTopThumb.DragCompleted -= RoiLeftTopThumbOnDragCompleted;
                _roiLeftTopThumb = null;
            }

            if (_roiTopThumb != null)
            {
                _roiTopThumb.DragStarted -= RoiTopThumbOnDragStarted;
                _roiTopThumb.DragDelta -= RoiTopThumbOnDragDelta;
                _roiTopThumb.DragCompleted -= RoiTopThumbOnDragCompleted;
                _roiTopThumb = null;
            }

            if (_roiRightTopThumb != null)
            {
                _roiRightTopThumb.DragStarted -= RoiRightTopThumbOnDragStarted;
                _roiRightTopThumb.DragDelta -= RoiRightTopThumbOnDragDelta;
                _roiRightTopThumb.DragCompleted -= RoiRightTopThumbOnDragCompleted;
                _roiRightTopThumb = null;
            }

            if (_roiLeftThumb != null)
            {
                _roiLeftThumb.DragStarted -= RoiLeftThumbOnDragStarted;
                _roiLeftThumb.DragDelta -= RoiLeftThumbOnDragDelta;
                _roiLeftThumb.DragCompleted -= RoiLeftThumbOnDragCompleted;
                _roiLeftThumb = null;
            }

            if (_roiCenterThumb != null)
            {
                _roiCenterThumb.DragStarted -= RoiCenterThumbOnDragStarted;
                _roiCenterThumb.DragDelta -= RoiCenterThumbOnDragDelta;
                _roiCenterThumb.DragCompleted -= RoiCenterThumbOnDragCompleted;
                _roiCenterThumb = null;
            }

            if (_roiRightThumb != null)
            {
                _roiRightThumb.DragStarted -= RoiRightThumbOnDragStarted;
                _roiRightThumb.DragDelta -= RoiRightThumbOnDragDelta;
                _roiRightThumb.DragCompleted -= RoiRightThumbOnDragCompleted;
                _roiRightThumb = null;
            }

            if (_roiLeftBottomThumb != null)
            {
                _roiLeftBottomThumb.DragStarted -= RoiLeftBottomThumbOnDragStarted;
                _roiLeftBottomThumb.DragDelta -= RoiLeftBottomThumbOnDragDelta;
                _roiLeftBottomThumb.DragCompleted -= RoiLeftBottomThumbOnDragCompleted;
                _roiLeftBottomThumb = null;
            }

            if (_roiBottomThumb != null)
            {
                _roiBottomThumb.DragStarted -= RoiBottomThumbOnDragStarted;
                _roiBottomThumb.DragDelta -= RoiBottomThumbOnDragDelta;
                _roiBottomThumb.DragCompleted -= RoiBottomThumbOnDragCompleted;
                _roiBottomThumb = null;
            }

            if (_roiRightBottomThumb != null)
            {
                _roiRightBottomThumb.DragStarted -= RoiRightBottomThumbOnDragStarted;
                _roiRightBottomThumb.DragDelta -= RoiRightBottomThumbOnDragDelta;
                _roiRightBottomThumb.DragCompleted -= RoiRightBottomThumbOnDragCompleted;
                _roiRightBottomThumb = null;
            }

            // The base template handling runs between detaching and reattaching. The names passed
            // to GetTemplateChild below must match the x:Name values in the template.
            base.OnApplyTemplate();

            // A missing part, or one that is not a Thumb, yields null. That handle then does
            // nothing, and the same holds for every lookup below.
            _roiLeftTopThumb = GetTemplateChild("_roiLeftTopThumb") as Thumb;

            if (_roiLeftTopThumb != null)
            {
                _roiLeftTopThumb.DragStarted += RoiLeftTopThumbOnDragStarted;
                _roiLeftTopThumb.DragDelta += RoiLeftTopThumbOnDragDelta;
                _roiLeftTopThumb.DragCompleted += RoiLeftTopThumbOnDragCompleted;
            }

            _roiTopThumb = GetTemplateChild("_roiTopThumb") as Thumb;

            if (_roiTopThumb != null)
            {
                _roiTopThumb.DragStarted += RoiTopThumbOnDragStarted;
                _roiTopThumb.DragDelta += RoiTopThumbOnDragDelta;
                _roiTopThumb.DragCompleted += RoiTopThumbOnDragCompleted;
            }

            _roiRightTopThumb = GetTemplateChild("_roiRightTopThumb") as Thumb;

            if (_roiRightTopThumb != null)
            {
                _roiRightTopThumb.DragStarted += RoiRightTopThumbOnDragStarted;
                _roiRightTopThumb.DragDelta += RoiRightTopThumbOnDragDelta;
                _roiRightTopThumb.DragCompleted += RoiRightTopThumbOnDragCompleted;
            }

            _roiLeftThumb = GetTemplateChild("_roiLeftThumb") as Thumb;

            if (_roiLeftThumb != null)
            {
                _roiLeftThumb.DragStarted += RoiLeftThumbOnDragStarted;
                _roiLeftThumb.DragDelta += RoiLeftThumbOnDragDelta;
                _roiLeftThumb.DragCompleted += RoiLeftThumbOnDragCompleted;
            }

            _roiCenterThumb = GetTemplateChild("_roiCenterThumb") as Thumb;

            if (_roiCenterThumb != null)
            {
                _roiCenterThumb.DragStarted += RoiCenterThumbOnDragStarted;
                _roiCenterThumb.DragDelta += RoiCenterThumbOnDragDelta;
                _roiCenterThumb.DragCompleted += RoiCenterThumbOnDragCompleted;
            }

            _roiRightThumb = GetTemplateChild("_roiRightThumb") as Thumb;

            if (_roiRightThumb != null)
            {
                _roiRightThumb.DragStarted += RoiRightThumbOnDragStarted;
                _roiRightThumb.DragDelta += RoiRightThumbOnDragDelta;
                _roiRightThumb.DragCompleted += RoiRightThumbOnDragCompleted;
            }

            _roiLeftBottomThumb = GetTemplateChild("_roiLeftBottomThumb") as Thumb;

            if (_roiLeftBottomThumb != null)
            {
                _roiLeftBottomThumb.DragStarted += RoiLeftBottomThumbOnDragStarted;
                _roiLeftBottomThumb.DragDelta += RoiLeftBottomThumbOnDragDelta;
                _roiLeftBottomThumb.DragCompleted += RoiLeftBottomThumbOnDragCompleted;
            }

            _roiBottomThumb = GetTemplateChild("_roiBottomThumb") as Thumb;

            if (_roiBottomThumb != null)
            {
                _roiBottomThumb.DragStarted += RoiBottomThumbOnDragStarted;
                _roiBottomThumb.DragDelta += RoiBottomThumbOnDragDelta;
                _roiBottomThumb.DragCompleted += RoiBottomThumbOnDragCompleted;
            }

            _roiRightBottomThumb = GetTemplateChild("_roiRightBottomThumb") as Thumb;

            if (_roiRightBottomThumb != null)
            {
                _roiRightBottomThumb.DragStarted += RoiRightBottomThumbOnDragStarted;
                _roiRightBottomThumb.DragDelta += RoiRightBottomThumbOnDragDelta;
                _roiRightBottomThumb.DragCompleted += RoiRightBottomThumbOnDragCompleted;
            }
        }

        /// <summary>
        /// Called when the source of an <see cref="T:System.Windows.Controls.Image"/> changes.
        /// </summary>
        /// <param name="oldValue">The old value of the source.</param>
        /// <param name="newValue">The new value of the source.</param>
        protected override void OnImageSourceChanged(BitmapSource oldValue, BitmapSource newValue)
        {
            base.OnImageSourceChanged(oldValue, newValue);

            if (newValue != null)
            {
                // PixelWidth and PixelHeight are used rather than Width and Height, so the right
                // and bottom limits in the handlers are in image pixels whatever the bitmap's DPI.
                _imageSize = new Size(newValue.PixelWidth, newValue.PixelHeight);
            }
            else
            {
                // With no image the size is 0 by 0, so every right and bottom limit in the
                // handlers collapses to 0.
                _imageSize = default;
            }
        }

        #region ROI Thumbs Event Handlers

        /// <summary>
        /// Called when the <see cref="_roiLeftTopThumb"/> drag operation has been started.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragStartedEventArgs"/> of the event.</param>
        private void RoiLeftTopThumbOnDragStarted(object sender, DragStartedEventArgs e)
        {
            // This snapshots the ROI as it is when the drag starts. The completion handler
            // rebuilds the final ROI from this snapshot. All nine handles share these fields, so
            // every DragStarted handler must refill all three.
            _roiAreaRectangle = Roi;
            _roiAreaStartPoint = _roiAreaRectangle.TopLeft;
            _roiAreaEndPoint = _roiAreaRectangle.BottomRight;
        }

        /// <summary>
        /// Called when the <see cref="_roiLeftTopThumb"/> has been dragged.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragDeltaEventArgs"/> of the event.</param>
        private void RoiLeftTopThumbOnDragDelta(object sender, DragDeltaEventArgs e)
        {
            // The working point adds up each change unclamped, and clamping happens only when Roi
            // is built. If the pointer passes a limit and comes back, the edge moves again only
            // once the pointer is back inside, so the clamped value must not be written back here.
            // Dividing by ImageScalingFactor turns the on-screen change into image pixels: with a
            // factor of 2, a 10-unit drag moves the edge 5 pixels.
            _roiAreaStartPoint.X += e.HorizontalChange / ImageScalingFactor;
            _roiAreaStartPoint.Y += e.VerticalChange / ImageScalingFactor;

            // Example: factor 2, start (100, 80), end (300, 200) and a total drag of (-240, +300)
            // give a start of (-20, 230). X becomes Max(-20, 0) = 0, Y becomes Min(230, 200 - 50)
            // = 150, and the ROI is 300 by 50. Min is applied last, so the minimum size wins over
            // the image edge when both cannot hold. The same clamp keeps the corner from passing
            // the opposite one, which Rect(Point, Point) would otherwise turn into a flipped
            // rectangle.
            Roi = new Rect
            (
                new Point
                (
                    Math.Min(Math.Max(_roiAreaStartPoint.X, 0), _roiAreaEndPoint.X - 100 / ImageScalingFactor),
                    Math.Min(Math.Max(_roiAreaStartPoint.Y, 0), _roiAreaEndPoint.Y - 100 / ImageScalingFactor)
                ),
                _roiAreaEndPoint
            );
        }

        /// <summary>
        /// Called when the <see cref="_roiLeftTopThumb"/> drag operation has been completed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragCompletedEventArgs"/> of the event.</param>
        private void RoiLeftTopThumbOnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // The working points are reset to the start snapshot before the change is added, so
            // the change counts only once. Keeping the values accumulated by DragDelta would add
            // the drag twice. This treats the completion change as the offset of the whole drag.
            _roiAreaStartPoint = _roiAreaRectangle.TopLeft;
            _roiAreaEndPoint = _roiAreaRectangle.BottomRight;

            // The bounds are the same as in DragDelta, so the final ROI matches the last preview
            // for the same total offset.
            _roiAreaStartPoint.X = Math.Min(Math.Max(_roiAreaStartPoint.X + e.HorizontalChange / ImageScalingFactor, 0), _roiAreaEndPoint.X - 100 / ImageScalingFactor);
            _roiAreaStartPoint.Y = Math.Min(Math.Max(_roiAreaStartPoint.Y + e.VerticalChange / ImageScalingFactor, 0), _roiAreaEndPoint.Y - 100 / ImageScalingFactor);

            Roi = new Rect(_roiAreaStartPoint, _roiAreaEndPoint);
        }

        /// <summary>
        /// Called when the <see cref="_roiTopThumb"/> drag operation has been started.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragStartedEventArgs"/> of the event.</param>
        private void RoiTopThumbOnDragStarted(object sender, DragStartedEventArgs e)
        {
            _roiAreaRectangle = Roi;
            _roiAreaStartPoint = _roiAreaRectangle.TopLeft;
            _roiAreaEndPoint = _roiAreaRectangle.BottomRight;
        }

        /// <summary>
        /// Called when the <see cref="_roiTopThumb"/> has been dragged.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragDeltaEventArgs"/> of the event.</param>
        private void RoiTopThumbOnDragDelta(object sender, DragDeltaEventArgs e)
        {
            // Only the top edge moves. Left keeps its snapshot value, and the bottom right corner
            // stays fixed.
            _roiAreaStartPoint.Y += e.VerticalChange / ImageScalingFactor;

            Roi = new Rect
            (
                new Point
                (
                    _roiAreaStartPoint.X, Math.Min(Math.Max(_roiAreaStartPoint.Y, 0), _roiAreaEndPoint.Y - 100 / ImageScalingFactor)),
                _roiAreaEndPoint
            );
        }

        /// <summary>
        /// Called when the <see cref="_roiTopThumb"/> drag operation has been completed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragCompletedEventArgs"/> of the event.</param>
        private void RoiTopThumbOnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // The reset comes first for the same reason as for the left top handle.
            _roiAreaStartPoint = _roiAreaRectangle.TopLeft;
            _roiAreaEndPoint = _roiAreaRectangle.BottomRight;

            _roiAreaStartPoint.Y = Math.Min(Math.Max(_roiAreaStartPoint.Y + e.VerticalChange / ImageScalingFactor, 0), _roiAreaEndPoint.Y - 100 / ImageScalingFactor);
            Roi = new Rect(_roiAreaStartPoint, _roiAreaEndPoint);
        }

        /// <summary>
        /// Called when the <see cref="_roiRightTopThumb"/> drag operation has been started.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragStartedEventArgs"/> of the event.</param>
        private void RoiRightTopThumbOnDragStarted(object sender, DragStartedEventArgs e)
        {
            _roiAreaRectangle = Roi;
            _roiAreaStartPoint = _roiAreaRectangle.TopLeft;
            _roiAreaEndPoint = _roiAreaRectangle.BottomRight;
        }

        /// <summary>
        /// Called when the <see cref="_roiRightTopThumb"/> has been dragged.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragDeltaEventArgs"/> of the event.</param>
        private void RoiRightTopThumbOnDragDelta(object sender, DragDeltaEventArgs e)
        {
            // Both the top edge and the right edge move. The top is bounded by 0 and by the fixed
            // bottom less the minimum. The right is bounded by the fixed left plus the minimum and
            // by the image width.
            _roiAreaStartPoint.Y += e.VerticalChange / ImageScalingFactor;
            _roiAreaEndPoint.X += e.HorizontalChange / ImageScalingFactor;

            Roi = new Rect
            (
                new Point
                (
                    _roiAreaStartPoint.X, Math.Min(Math.Max(_roiAreaStartPoint.Y, 0), _roiAreaEndPoint.Y - 100 / ImageScalingFactor)
                ), 
                new Point
                (
                    Math.Min(Math.Max(_roiAreaEndPoint.X, _roiAreaStartPoint.X + 100 / ImageScalingFactor), _imageSize.Width), _roiAreaEndPoint.Y
                )
            );
        }

        /// <summary>
        /// Called when the <see cref="_roiRightTopThumb"/> drag operation has been completed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragCompletedEventArgs"/> of the event.</param>
        private void RoiRightTopThumbOnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // The reset comes first so the completion change is applied once to the snapshot.
            _roiAreaStartPoint = _roiAreaRectangle.TopLeft;
            _roiAreaEndPoint = _roiAreaRectangle.BottomRight;

            _roiAreaStartPoint.Y = Math.Min(Math.Max(_roiAreaStartPoint.Y + e.VerticalChange / ImageScalingFactor, 0), _roiAreaEndPoint.Y - 100 / ImageScalingFactor);
            _roiAreaEndPoint.X = Math.Min(Math.Max(_roiAreaEndPoint.X + e.HorizontalChange / ImageScalingFactor, _roiAreaStartPoint.X + 100 / ImageScalingFactor), _imageSize.Width);

            Roi = new Rect(_roiAreaStartPoint, _roiAreaEndPoint);
        }

        /// <summary>
        /// Called when the <see cref="_roiLeftThumb"/> drag operation has been started.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragStartedEventArgs"/> of the event.</param>
        private void RoiLeftThumbOnDragStarted(object sender, DragStartedEventArgs e)
        {
            _roiAreaRectangle = Roi;
            _roiAreaStartPoint = _roiAreaRectangle.TopLeft;
            _roiAreaEndPoint = _roiAreaRectangle.BottomRight;
        }

        /// <summary>
        /// Called when the <see cref="_roiLeftThumb"/> has been dragged.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragDeltaEventArgs"/> of the event.</param>
        private void RoiLeftThumbOnDragDelta(object sender, DragDeltaEventArgs e)
        {
            // Only the left edge moves. Top and bottom right keep their snapshot values.
            _roiAreaStartPoint.X += e.HorizontalChange / ImageScalingFactor;

            Roi = new Rect
            (
                new Point
                (
                    Math.Min(Math.Max(_roiAreaStartPoint.X, 0), _roiAreaEndPoint.X - 100 / ImageScalingFactor), _roiAreaStartPoint.Y
                ),
                _roiAreaEndPoint
            );
        }

        /// <summary>
        /// Called when the <see cref="_roiLeftThumb"/> drag operation has been completed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragCompletedEventArgs"/> of the event.</param>
        private void RoiLeftThumbOnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // The reset comes first so the completion change is applied once to the snapshot.
            _roiAreaStartPoint = _roiAreaRectangle.TopLeft;
            _roiAreaEndPoint = _roiAreaRectangle.BottomRight;

            _roiAreaStartPoint.X = Math.Min(Math.Max(_roiAreaStartPoint.X + e.HorizontalChange / ImageScalingFactor, 0), _roiAreaEndPoint.X - 100 / ImageScalingFactor);
            Roi = new Rect(_roiAreaStartPoint, _roiAreaEndPoint);
        }
        /// <summary>
        /// Called when the <see cref="_roiCenterThumb"/> drag operation has been started.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragStartedEventArgs"/> of the event.</param>
        private void RoiCenterThumbOnDragStarted(object sender, DragStartedEventArgs e)
        {
            _roiAreaRectangle = Roi;
            _roiAreaStartPoint = _roiAreaRectangle.TopLeft;
            _roiAreaEndPoint = _roiAreaRectangle.BottomRight;
        }

        /// <summary>
        /// Called when the <see cref="_roiCenterThumb"/> has been dragged.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragDeltaEventArgs"/> of the event.</param>
        private void RoiCenterThumbOnDragDelta(object sender, DragDeltaEventArgs e)
        {

            // All four coordinates shift by the same change, so the working size stays that of the
            // snapshot.
            _roiAreaStartPoint.X += e.HorizontalChange / ImageScalingFactor;
            _roiAreaStartPoint.Y += e.VerticalChange / ImageScalingFactor;
            _roiAreaEndPoint.X += e.HorizontalChange / ImageScalingFactor;
            _roiAreaEndPoint.Y += e.VerticalChange / ImageScalingFactor;
            
            // Each corner is clamped with bounds offset by the snapshot size, so both corners stop
            // together at an image edge and the size is kept. Example: image 640 wide, ROI 200
            // wide at X 400, drag of +100 pixels. The start of 500 becomes Min(500, 440) = 440 and
            // the end of 700 becomes Min(700, 640) = 640, still 200 wide.
            Roi = new Rect
            (
                new Point
                (
                    Math.Min(Math.Max(_roiAreaStartPoint.X, 0), _imageSize.Width - _roiAreaRectangle.Width),
                    Math.Min(Math.Max(_roiAreaStartPoint.Y, 0), _imageSize.Height - _roiAreaRectangle.Height)
                ),
                new Point
                (
                    Math.Min(Math.Max(_roiAreaEndPoint.X, _roiAreaRectangle.Width), _imageSize.Width),
                    Math.Min(Math.Max(_roiAreaEndPoint.Y, _roiAreaRectangle.Height), _imageSize.Height)
                )
            );
        }

        /// <summary>
        /// Called when the <see cref="_roiCenterThumb"/> drag operation has been completed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragCompletedEventArgs"/> of the event.</param>
        private void RoiCenterThumbOnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // The snapshot itself is moved, since its size never changes during a move. Its
            // position stays in the range 0 to image size minus ROI size on each axis.
            _roiAreaRectangle.X = Math.Min(Math.Max(_roiAreaRectangle.X + e.HorizontalChange / ImageScalingFactor, 0), _imageSize.Width - _roiAreaRectangle.Width);
            _roiAreaRectangle.Y = Math.Min(Math.Max(_roiAreaRectangle.Y + e.VerticalChange / ImageScalingFactor, 0), _imageSize.Height - _roiAreaRectangle.Height);
            Roi = _roiAreaRectangle;
        }

        /// <summary>
        /// Called when the <see cref="_roiRightThumb"/> drag operation has been started.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragStartedEventArgs"/> of the event.</param>
        private void RoiRightThumbOnDragStarted(object sender, DragStartedEventArgs e)
        {
            _roiAreaRectangle = Roi;
            _roiAreaStartPoint = _roiAreaRectangle.TopLeft;
            _roiAreaEndPoint = _roiAreaRectangle.BottomRight;
        }

        /// <summary>
        /// Called when the <see cref="_roiRightThumb"/> has been dragged.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragDeltaEventArgs"/> of the event.</param>
        private void RoiRightThumbOnDragDelta(object sender, DragDeltaEventArgs e)
        {
            // Only the right edge moves. The top left corner and the bottom keep their snapshot
            // values.
            _roiAreaEndPoint.X += e.HorizontalChange / ImageScalingFactor;

            Roi = new Rect
            (
                _roiAreaStartPoint,
                new Point
                (
                    Math.Min(Math.Max(_roiAreaEndPoint.X, _roiAreaStartPoint.X + 100 / ImageScalingFactor), _imageSize.Width), _roiAreaEndPoint.Y
                )
            );
        }

        /// <summary>
        /// Called when the <see cref="_roiRightThumb"/> drag operation has been completed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragCompletedEventArgs"/> of the event.</param>
        private void RoiRightThumbOnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // The reset comes first so the completion change is applied once to the snapshot.
            _roiAreaStartPoint = _roiAreaRectangle.TopLeft;
            _roiAreaEndPoint = _roiAreaRectangle.BottomRight;

            _roiAreaEndPoint.X = Math.Min(Math.Max(_roiAreaEndPoint.X + e.HorizontalChange / ImageScalingFactor, _roiAreaStartPoint.X + 100 / ImageScalingFactor), _imageSize.Width);
            Roi = new Rect(_roiAreaStartPoint, _roiAreaEndPoint);
        }

        /// <summary>
        /// Called when the <see cref="_roiLeftBottomThumb"/> drag operation has been started.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragStartedEventArgs"/> of the event.</param>
        private void RoiLeftBottomThumbOnDragStarted(object sender, DragStartedEventArgs e)
        {
            _roiAreaRectangle = Roi;
            _roiAreaStartPoint = _roiAreaRectangle.TopLeft;
            _roiAreaEndPoint = _roiAreaRectangle.BottomRight;
        }

        /// <summary>
        /// Called when the <see cref="_roiLeftBottomThumb"/> has been dragged.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragDeltaEventArgs"/> of the event.</param>
        private void RoiLeftBottomThumbOnDragDelta(object sender, DragDeltaEventArgs e)
        {
            // Both the left edge and the bottom edge move. The left is bounded by 0 and the fixed
            // right less the minimum. The bottom is bounded by the fixed top plus the minimum and
            // by the image height.
            _roiAreaStartPoint.X += e.HorizontalChange / ImageScalingFactor;
            _roiAreaEndPoint.Y += e.VerticalChange / ImageScalingFactor;

            Roi = new Rect
            (
                new Point
                (
                    Math.Min(Math.Max(_roiAreaStartPoint.X, 0), _roiAreaEndPoint.X - 100 / ImageScalingFactor), _roiAreaStartPoint.Y
                ),
                new Point
                    (
                        _roiAreaEndPoint.X, Math.Min(Math.Max(_roiAreaEndPoint.Y, _roiAreaStartPoint.Y + 100 / ImageScalingFactor), _imageSize.Height)
                    )
            );
        }

        /// <summary>
        /// Called when the <see cref="_roiLeftBottomThumb"/> drag operation has been completed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragCompletedEventArgs"/> of the event.</param>
        private void RoiLeftBottomThumbOnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // The reset comes first so the completion change is applied once to the snapshot.
            _roiAreaStartPoint = _roiAreaRectangle.TopLeft;
            _roiAreaEndPoint = _roiAreaRectangle.BottomRight;

            _roiAreaStartPoint.X = Math.Min(Math.Max(_roiAreaStartPoint.X + e.HorizontalChange / ImageScalingFactor, 0), _roiAreaEndPoint.X - 100 / ImageScalingFactor);
            _roiAreaEndPoint.Y = Math.Min(Math.Max(_roiAreaEndPoint.Y + e.VerticalChange / ImageScalingFactor, _roiAreaStartPoint.Y + 100 / ImageScalingFactor), _imageSize.Height);

            Roi = new Rect(_roiAreaStartPoint, _roiAreaEndPoint);
        }

        /// <summary>
        /// Called when the <see cref="_roiBottomThumb"/> drag operation has been started.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragStartedEventArgs"/> of the event.</param>
        private void RoiBottomThumbOnDragStarted(object sender, DragStartedEventArgs e)
        {
            _roiAreaRectangle = Roi;
            _roiAreaStartPoint = _roiAreaRectangle.TopLeft;
            _roiAreaEndPoint = _roiAreaRectangle.BottomRight;
        }

        /// <summary>
        /// Called when the <see cref="_roiBottomThumb"/> has been dragged.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragDeltaEventArgs"/> of the event.</param>
        private void RoiBottomThumbOnDragDelta(object sender, DragDeltaEventArgs e)
        {
            // Only the bottom edge moves, bounded by the fixed top plus the minimum and by the
            // image height.
            _roiAreaEndPoint.Y += e.VerticalChange / ImageScalingFactor;

            Roi = new Rect
            (
                _roiAreaStartPoint,
                new Point
                (
                    _roiAreaEndPoint.X,
                    Math.Min(Math.Max(_roiAreaEndPoint.Y, _roiAreaStartPoint.Y + 100 / ImageScalingFactor), _imageSize.Height)
                )
            );
        }

        /// <summary>
        /// Called when the <see cref="_roiBottomThumb"/> drag operation has been completed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragCompletedEventArgs"/> of the event.</param>
        private void RoiBottomThumbOnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // The reset comes first so the completion change is applied once to the snapshot.
            _roiAreaStartPoint = _roiAreaRectangle.TopLeft;
            _roiAreaEndPoint = _roiAreaRectangle.BottomRight;

            _roiAreaEndPoint.Y = Math.Min(Math.Max(_roiAreaEndPoint.Y + e.VerticalChange / ImageScalingFactor, _roiAreaStartPoint.Y + 100 / ImageScalingFactor), _imageSize.Height);
            Roi = new Rect(_roiAreaStartPoint, _roiAreaEndPoint);
        }

        /// <summary>
        /// Called when the <see cref="_roiRightBottomThumb"/> drag operation has been started.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragStartedEventArgs"/> of the event.</param>
        private void RoiRightBottomThumbOnDragStarted(object sender, DragStartedEventArgs e)
        {
            _roiAreaRectangle = Roi;
            _roiAreaStartPoint = _roiAreaRectangle.TopLeft;
            _roiAreaEndPoint = _roiAreaRectangle.BottomRight;
        }

        /// <summary>
        /// Called when the <see cref="_roiRightBottomThumb"/> has been dragged.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragDeltaEventArgs"/> of the event.</param>
        private void RoiRightBottomThumbOnDragDelta(object sender, DragDeltaEventArgs e)
        {
            // The top left corner stays fixed, and only the accumulated bottom right point moves.
            _roiAreaEndPoint.X += e.HorizontalChange / ImageScalingFactor;
            _roiAreaEndPoint.Y += e.VerticalChange / ImageScalingFactor;

            // Example: image 640 by 480, factor 2, start (100, 100), end (300, 200) and a total
            // drag of (+800, -300) give an end of (700, 50). X becomes Min(700, 640) = 640, Y
            // becomes Max(50, 100 + 50) = 150, and the ROI is 540 by 50.
            Roi = new Rect
            (
                _roiAreaStartPoint, 
                new Point
                (
                    Math.Min(Math.Max(_roiAreaEndPoint.X, _roiAreaStartPoint.X + 100 / ImageScalingFactor), _imageSize.Width),
                    Math.Min(Math.Max(_roiAreaEndPoint.Y, _roiAreaStartPoint.Y + 100 / ImageScalingFactor), _imageSize.Height)
                )
            );
        }

        /// <summary>
        /// Called when the <see cref="_roiRightBottomThumb"/> drag operation has been completed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragCompletedEventArgs"/> of the event.</param>
        private void RoiRightBottomThumbOnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // The reset comes first so the completion change is applied once to the snapshot.
            _roiAreaStartPoint = _roiAreaRectangle.TopLeft;
            _roiAreaEndPoint = _roiAreaRectangle.BottomRight;

            _roiAreaEndPoint.X = Math.Min(Math.Max(_roiAreaEndPoint.X + e.HorizontalChange / ImageScalingFactor, _roiAreaStartPoint.X + 100 / ImageScalingFactor), _imageSize.Width);
            _roiAreaEndPoint.Y = Math.Min(Math.Max(_roiAreaEndPoint.Y + e.VerticalChange / ImageScalingFactor, _roiAreaStartPoint.Y + 100 / ImageScalingFactor), _imageSize.Height);
            Roi = new Rect(_roiAreaStartPoint, _roiAreaEndPoint);
        }
        #endregion
    }
}
