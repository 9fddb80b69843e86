/*
 * Resize handle whose own alignment picks the edge it drags. Top and Left move the unit's Canvas
 * origin and shrink it by the same amount, while Bottom and Right change only its size. Height and
 * Width never go below MinHeight and MinWidth. The native window is resized once, on
 * DragCompleted.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DORTALOR.Controls
{
    public class ResizeThumb : System.Windows.Controls.Primitives.Thumb
    {

        public ResizeThumb()
        {
            DragDelta += new DragDeltaEventHandler(ResizeThumb_DragDelta);
            this.DragCompleted += new System.Windows.Controls.Primitives.DragCompletedEventHandler(this.ResizeThumb_DragCompleted);
        }

        /* On DragCompleted resize and move the attached window */
        private void ResizeThumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            MultiBoxUnit ctrl = this.DataContext as MultiBoxUnit;
            if (ctrl != null)
            {
                ctrl.UpdateWindowPosition();
            }
        }

        /* On DragDelta change the visual */
        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            MultiBoxUnit ctrl = this.DataContext as MultiBoxUnit;

            if (ctrl != null)
            {
                // Center or Stretch alignment leaves an axis alone, so a corner thumb resizes both
                // axes and an edge thumb only one.
                switch (this.VerticalAlignment)
                {
                    case VerticalAlignment.Top:
                        {
                            // Example: with ActualHeight 300 and MinHeight 200, dragging the top
                            // edge down 150 is capped at 100, so Top grows by 100 and Height
                            // becomes 200.
                            var deltaVertical = Math.Min(e.VerticalChange, ctrl.ActualHeight - ctrl.MinHeight);
                            Canvas.SetTop(ctrl, Canvas.GetTop(ctrl) + deltaVertical);
                            ctrl.Height -= deltaVertical;
                            break;
                        }
                    case VerticalAlignment.Bottom:
                        {
                            // Negated because dragging the bottom edge down grows the unit: a
                            // change of 20 gives -20, so Height rises by 20, and upward drags are
                            // capped at ActualHeight minus MinHeight.
                            var deltaVertical = Math.Min(-e.VerticalChange, ctrl.ActualHeight - ctrl.MinHeight);
                            ctrl.Height -= deltaVertical;
                            break;
                        }
                }

                switch (this.HorizontalAlignment)
                {
                    case HorizontalAlignment.Left:
                        {
                            var deltaHorizontal = Math.Min(e.HorizontalChange, ctrl.ActualWidth - ctrl.MinWidth);
                            Canvas.SetLeft(ctrl, Canvas.GetLeft(ctrl) + deltaHorizontal);
                            ctrl.Width -= deltaHorizontal;
                            break;
                        }
                    case HorizontalAlignment.Right:
                        {
                            // Same as the bottom edge on the horizontal axis: dragging right by 30
                            // makes the delta -30 and widens the unit by 30.
                            var deltaHorizontal = Math.Min(-e.HorizontalChange, ctrl.ActualWidth - ctrl.MinWidth);
                            ctrl.Width -= deltaHorizontal;
                            break;
                        }
                }
            }
            // Handled is set even without a unit context, so DragDelta never bubbles on to outer
            // handlers.
            e.Handled = true;
        }

    }

}
