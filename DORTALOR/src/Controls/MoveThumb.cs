/*
 * Drag thumb that moves the MultiBoxUnit it has as DataContext across a Canvas. Each DragDelta
 * shifts the unit's Canvas Left and Top by the pointer change, so only the WPF visual moves during
 * the drag; DragCompleted then places the docked native window once through UpdateWindowPosition.
 */
using System.Windows.Controls;

namespace DORTALOR.Controls
{
    public class MoveThumb : System.Windows.Controls.Primitives.Thumb
    {
        public MoveThumb()
        {
            this.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(this.MoveThumb_DragDelta);
            this.DragCompleted += new System.Windows.Controls.Primitives.DragCompletedEventHandler(this.MoveThumb_DragCompleted);
        }

        /* On DragCompleted move the attached window to the new position */
        private void MoveThumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e) {
            MultiBoxUnit designerItem = this.DataContext as MultiBoxUnit;
            if (designerItem != null) {
                designerItem.UpdateWindowPosition();
            }
        }

        private void MoveThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            MultiBoxUnit designerItem = this.DataContext as MultiBoxUnit;
            if (designerItem != null)
            {
                // Canvas.GetLeft and GetTop return NaN when no coordinate was set, and NaN plus
                // the change stays NaN, so the unit needs explicit Canvas coordinates.
                double left = Canvas.GetLeft(designerItem);
                double top = Canvas.GetTop(designerItem);

                Canvas.SetLeft(designerItem, left + e.HorizontalChange);
                Canvas.SetTop(designerItem, top + e.VerticalChange);
            }
        }
    }
}
