/*
 * Implements one row of a task list that turns touch gestures into requests to its owning
 * Task_ListBox. A hold asks the list box to start reordering, a rightward horizontal drag slides
 * the row to toggle completion, a leftward one slides it toward deletion, and a tap over the text
 * starts editing. The drag handlers share the reorderStarted, draggingToComplete and
 * draggingToDelete flags, so the mode that starts first handles every later delta of that gesture
 * until onDragCompleted clears it. Handlers call into listbox, which only the second constructor
 * sets.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Coding4Fun.Phone.Controls;
using Clearer.Util;

namespace Clearer
{
    public partial class Task_ListBoxItem : UserControl
    {



        public SolidColorBrush normalBrush = new SolidColorBrush(Colors.Black);
        public SolidColorBrush reorderingBrush = new SolidColorBrush(Colors.Cyan);
        /// <summary>
        /// Fully opaque; completedBrush below has alpha 100, so completed rows let what is behind
        /// them show through.
        /// </summary>
        public SolidColorBrush completingBrush = new SolidColorBrush(Color.FromArgb(255, 24, 255, 0));
        public SolidColorBrush completedBrush = new SolidColorBrush(Color.FromArgb(100, 40, 40, 40));



        /// <summary>
        /// When true, every gesture and tap handler returns at once without marking the event
        /// handled.
        /// </summary>
        public bool disableGesture = false;
        /// <summary>
        /// Set only by the item's own onReorderStarted and cleared by onReorderCompleted; onHold
        /// merely notifies the list box.
        /// </summary>
        private bool reorderStarted = false;

        private double dragStartX = 0;
        private bool draggingToComplete = false;
        private bool draggingToDelete = false;
        public bool isCompleted = false;

        Task_ListBox listbox;

        public Task_ListBoxItem()
        {
            InitializeComponent();

            grid.Background = normalBrush;
        }

        public Task_ListBoxItem(Task_ListBox listbox)
            : this()
        {
            this.listbox = listbox;
            
        }



        /// <summary>
        /// Passing true puts the overlay on top of hit testing so taps reach onTapTextEventTrapper
        /// instead of the text box. Passing false makes the text box hit-testable, puts the caret
        /// after the last character and focuses it, which raises onGotFocusText.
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
            // Marked handled so the tap that starts editing is not also processed further up the
            // tree.
            e.Handled = true;
            enableTextEventTrapper(false);
        }
        private void onGotFocusText(object sender, RoutedEventArgs e)
        {
            listbox.onEditText();
        }
        private void onLostFocusText(object sender, RoutedEventArgs e)
        {
            enableTextEventTrapper(true);
            listbox.onCompletedEditText();
            
            // An edit that leaves the text empty removes the row.
            if (text.Text.Length == 0)
            {
                listbox.onDeleteItem(this);
            }

            
        }


        private void onHold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (disableGesture) return;

            // A hold while already reordering is left unhandled, so only the first hold notifies
            // the list box.
            if (!reorderStarted)
            {
                e.Handled = true;
                listbox.onReorderStarted(this);
            }

        }
        private void onDragStarted(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            if (disableGesture) return;

            // While reordering, horizontal drag start is swallowed; vertical movement is handled
            // in onDragDelta.
            if (reorderStarted) 
            {
                e.Handled = true;
                return;
            }


            if (!draggingToComplete || !draggingToDelete)
            {
                dragStartX = e.GetPosition(this).X;
            }
        }
        /// <summary>
        /// Routes a finished manipulation through the drag-completed logic with a null argument,
        /// which is why onDragCompleted checks e for null before setting Handled.
        /// </summary>
        private void onManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            onDragCompleted(grid, null);
        }
        private void onDragCompleted(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            if (disableGesture) return;
            if (reorderStarted)
            {
                if(e != null)
                    e.Handled = true;

                listbox.onReorderCompleted(this);
            }
            else if (draggingToComplete)
            {
                if (e != null)
                    e.Handled = true;

                draggingToComplete = false;
                listbox.onDraggingToCompleteEnded();


                completeTxtPanel.Visibility = System.Windows.Visibility.Collapsed;

                // The current slide distance decides the outcome: for example 120 is below 150, so
                // the row and label animate back to 0 in 100 ms, while 200 completes or
                // uncompletes the row.
                double horizonOffset = TransformUtil.getTranslateX(grid);

                if (horizonOffset < 150)
                {
                    AnimationUtil.translateX(grid, horizonOffset, 0, 100, null);
                    AnimationUtil.translateX(completeTxtPanel, horizonOffset, 0, 100, null);
                }
                else
                {
                    setCompletingLook();
                    AnimationUtil.translateX(completeTxtPanel, horizonOffset, 0, 100, null);
                    // The list box is told only after the 100 ms slide back finishes; isCompleted
                    // picks which call, so the same gesture toggles either way.
                    AnimationUtil.translateX(grid, horizonOffset, 0, 100, (s, ev) =>
                    {
                        if (isCompleted)
                            listbox.onUncompleteItem(this);
                        else
                            listbox.onCompleteItem(this);
                    });

                    
                }
            }
            else if (draggingToDelete)
            {
                if (e != null)
                    e.Handled = true;

                draggingToDelete = false;
                listbox.onDraggingToDeleteEnded();




                deleteTxtPanel.Visibility = System.Windows.Visibility.Collapsed;

                double horizonOffset = TransformUtil.getTranslateX(grid);

                // Mirror of the completion threshold: an offset of -100 snaps back, while -200
                // slides the row off the left edge.
                if (horizonOffset > -150)
                {
                    AnimationUtil.translateX(grid, horizonOffset, 0, 100, null);
                    AnimationUtil.translateX(deleteTxtPanel, horizonOffset, 0, 100, null);
                }
                else
                {
                    // The target is the row width plus the label width to the left, so both end
                    // fully outside the row before onDeleteItem runs in the grid animation's
                    // callback.
                    AnimationUtil.translateX(
                        deleteTxtPanel, horizonOffset,
                        -this.ActualWidth - deleteTxtPanel.ActualWidth,
                        100, null
                    );
                    AnimationUtil.translateX(
                        grid, horizonOffset,
                        -this.ActualWidth - deleteTxtPanel.ActualWidth,
                        100, (s, ev) =>
                        {
                            listbox.onDeleteItem(this);
                        });
                }
            }
        }


        private void onDragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            if (disableGesture) return;

            // Both flags need a horizontal direction, so a vertical drag that has any horizontal
            // change starts neither mode.
            bool dragRight = e.HorizontalChange > 0 && e.Direction == System.Windows.Controls.Orientation.Horizontal;
            bool dragLeft = e.HorizontalChange < 0 && e.Direction == System.Windows.Controls.Orientation.Horizontal;

            if (reorderStarted)
            {
                e.Handled = true;

                listbox.onReorderDelta(this, e.VerticalChange);
            }
            else if (!draggingToComplete && dragRight && !draggingToDelete)
            {
                e.Handled = true;

                draggingToComplete = true;
                listbox.onDraggingToComplete();

                // The row and the label behind it get the same delta so they stay aligned while
                // sliding.
                TransformUtil.addTranslateDelta(grid, e.HorizontalChange, 0);
                TransformUtil.addTranslateDelta(completeTxtPanel, e.HorizontalChange, 0);

                completeTxtPanel.Visibility = System.Windows.Visibility.Visible;

                // The label names the opposite of the current state, since finishing the drag
                // toggles it.
                completeTxt.Text = isCompleted ? "未完成" : "完成";
            }
            else if (draggingToComplete)
            {
                e.Handled = true;

                TransformUtil.addTranslateDelta(grid, e.HorizontalChange, 0);
                TransformUtil.addTranslateDelta(completeTxtPanel, e.HorizontalChange, 0);
            }
            else if (!draggingToDelete && dragLeft && !draggingToComplete)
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
            // Zooming with 70 starts the lifted look; onReorderCompleted zooms back with 0.
            AnimationUtil.zoom(this, 70, 100, null);
            // A high Z index makes the dragged row draw above sibling rows with lower values while
            // it moves.
            Canvas.SetZIndex(this, 32766);
        }

        public void onReorderCompleted()
        {
            reorderStarted = false;
            AnimationUtil.zoom(this, 0, 100, null);
        }

        public void onCompleted()
        {
            isCompleted = true;
            // Resets the slide offset so the row rests in place after the list box acts on it.
            TransformUtil.setTranslateX(grid, 0);
            setCompletedLook();
        }
        public void onUncompleted()
        {
            isCompleted = false;
            TransformUtil.setTranslateX(grid, 0);
            setNormalLook();
        }


        public void setNormalLook()
        {
            grid.Background = normalBrush;
            text.Opacity = 1;
        }
        private void setCompletingLook()
        {
            // Raised like a reordering row so the highlighted row draws above its neighbours.
            Canvas.SetZIndex(this, 32766);
            grid.Background = completingBrush;
        }
        public void setCompletedLook()
        {
            grid.Background = completedBrush;
            text.Opacity = 0.3;
        }
    }
}
