using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Clearer.Util;

namespace Clearer
{
    /// <summary>
    /// A list's row in TaskList_ListBox: a tap opens the list, hold then drag reorders, a swipe
    /// left deletes. Lists have no complete swipe.
    /// </summary>
    public partial class TaskList_ListBoxItem : UserControl
    {
        public SolidColorBrush normalBrush = new SolidColorBrush(Colors.Black);

        public bool disableGesture = false;
        private bool reorderStarted = false;
        private bool draggingToDelete = false;

        TaskList_ListBox listbox;

        public TaskList_ListBoxItem()
        {
            InitializeComponent();

            grid.Background = normalBrush;
        }

        public TaskList_ListBoxItem(TaskList_ListBox listbox)
            : this()
        {
            this.listbox = listbox;
        }

        public void setText(string title)
        {
            text.Text = title;
        }

        /// <summary>
        /// With the trapper on, taps land on the trapper instead of the TextBox. Turning it off
        /// puts the caret at the end of the title and focuses the box.
        /// </summary>
        public void enableTextEventTrapper(bool enable)
        {
            if (enable)
            {
                textEventTrapper.IsHitTestVisible = true;
                text.IsHitTestVisible = false;
            }
            else
            {
                textEventTrapper.IsHitTestVisible = false;
                text.IsHitTestVisible = true;
                text.Select(text.Text.Length, text.Text.Length);
                text.Focus();
            }
        }

        private void onTapTextEventTrapper(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (disableGesture) return;
            e.Handled = true;
            listbox.maximizeTaskList(this);
        }

        private void onGotFocusText(object sender, RoutedEventArgs e)
        {
            listbox.onEditText();
        }

        /// <summary>
        /// A list whose title was left empty is removed.
        /// </summary>
        private void onLostFocusText(object sender, RoutedEventArgs e)
        {
            enableTextEventTrapper(true);
            listbox.onCompletedEditText();

            if (text.Text.Length == 0)
            {
                listbox.onDeleteItem(this);
            }
        }

        private void onHold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (disableGesture) return;

            if (!reorderStarted)
            {
                e.Handled = true;
                listbox.onReorderStarted(this);
            }
        }

        private void onDragStarted(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            if (disableGesture) return;

            // During a reorder the drag belongs to the reorder, so the row can't swipe.
            if (reorderStarted)
            {
                e.Handled = true;
            }
        }

        private void onManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // A gesture that ends without a DragCompleted still settles the row.
            onDragCompleted(grid, null);
        }

        private void onDragCompleted(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            if (disableGesture) return;
            if (reorderStarted)
            {
                if (e != null)
                    e.Handled = true;

                listbox.onReorderCompleted(this);
            }
            else if (draggingToDelete)
            {
                if (e != null)
                    e.Handled = true;

                draggingToDelete = false;
                listbox.onDraggingToDeleteEnded();

                deleteTxtPanel.Visibility = System.Windows.Visibility.Collapsed;

                double horizonOffset = TransformUtil.getTranslateX(grid);

                // The row has to be dragged at least 150 px left or it snaps back.
                if (horizonOffset > -150)
                {
                    AnimationUtil.translateX(grid, horizonOffset, 0, 100, null);
                    AnimationUtil.translateX(deleteTxtPanel, horizonOffset, 0, 100, null);
                }
                else
                {
                    // The row slides fully off to the left and is removed when the slide ends.
                    AnimationUtil.translateX(deleteTxtPanel, horizonOffset, -this.ActualWidth - deleteTxtPanel.ActualWidth, 100, null);
                    AnimationUtil.translateX(grid, horizonOffset, -this.ActualWidth - deleteTxtPanel.ActualWidth, 100, (s, ev) =>
                    {
                        listbox.onDeleteItem(this);
                    });
                }
            }
        }

        private void onDragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            if (disableGesture) return;

            bool dragLeft = e.HorizontalChange < 0 && e.Direction == System.Windows.Controls.Orientation.Horizontal;

            if (reorderStarted)
            {
                e.Handled = true;

                listbox.onReorderDelta(this, e.VerticalChange);
            }
            else if (!draggingToDelete && dragLeft)
            {
                e.Handled = true;
                draggingToDelete = true;
                listbox.onDraggingToDelete();
                TransformUtil.addTranslateDelta(grid, e.HorizontalChange, 0);
                TransformUtil.addTranslateDelta(deleteTxtPanel, e.HorizontalChange, 0);
                deleteTxtPanel.Visibility = System.Windows.Visibility.Visible;
            }
            else if (draggingToDelete)
            {
                e.Handled = true;

                TransformUtil.addTranslateDelta(grid, e.HorizontalChange, 0);
                TransformUtil.addTranslateDelta(deleteTxtPanel, e.HorizontalChange, 0);
            }
        }

        public void onReorderStarted()
        {
            reorderStarted = true;
            AnimationUtil.zoom(this, 70, 100, null);
            // The raised z-index keeps the lifted row above its siblings while it is dragged.
            Canvas.SetZIndex(this, 32766);
        }

        public void onReorderCompleted()
        {
            reorderStarted = false;
            AnimationUtil.zoom(this, 0, 100, null);
        }

        public void setNormalLook()
        {
            grid.Background = normalBrush;
            text.Opacity = 1;
        }
    }
}
