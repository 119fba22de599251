/*
 * Shows task lists as a vertical stack of items inside a scroll viewer. Each item is placed by a Y
 * translation equal to its index times the item height, not by layout. itemList holds the logical
 * order, and the position, colour and z-index helpers all read from it, so any reordering must
 * change itemList before calling moveItemToIdxPosition, sortZIndex or recolour. Pinching between
 * two items or dragging down at the top inserts a temporary item whose height follows the finger;
 * the item is kept only if it is opened far enough when the gesture ends. maximizeTaskList hands
 * an item's stored data to task_listbox, and minimizedTaskList writes the edited tasks back
 * through updateList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

using Clearer.Util;
using Coding4Fun.Phone.Controls;


namespace Clearer
{
    public partial class TaskList_ListBox : UserControl
    {
        // ------ Public Variables ------
        public Color colorPivot = Color.FromArgb(255, 50, 50, 50);
        /// <summary>
        /// Task view that shows the tasks of the maximized item. It must be assigned before
        /// maximizeTaskList or updateList runs, because both read and write it.
        /// </summary>
        public Task_ListBox task_listbox;


        // ------ Private Variables ------
        private TaskList_ListBoxItem maximizedTaskList;

        // The list item must be ordered in intended sequence.
        public List<TaskList_ListBoxItem> itemList;
        /// <summary>
        /// Stays -1 until the first item is added, when it takes that item's Height. Every
        /// index/position conversion multiplies or divides by it.
        /// </summary>
        private double itemHeight = -1;

        /// <summary>
        /// Found inside listbox on Loaded. The scrolling and drag methods dereference it, so they
        /// depend on the control having loaded.
        /// </summary>
        private ScrollViewer scrollViewer;

        /// <summary>
        /// Distance in pixels from either viewport edge within which a reordered item starts
        /// auto-scrolling.
        /// </summary>
        private double autoScrollHitAreaHeight = 100;
        /// <summary>
        /// Distance the dragged item moves on each auto-scroll tick; the scroll offset step is this
        /// value scaled by the viewport-to-render height ratio.
        /// </summary>
        private double autoScrollDelta = 10;


        /// <summary>
        /// True while an auto-scroll loop runs. beginScrollDown and beginScrollUp keep rescheduling
        /// themselves until it turns false.
        /// </summary>
        private bool isManualScrollingEnabled = false;
        private bool isReordering = false;
        /// <summary>
        /// Set while a pinch has inserted newItem between two items; cleared when the pinch
        /// completes.
        /// </summary>
        private bool isAddingItemViaZoom = false;
        /// <summary>
        /// Set while a downward drag at the top has inserted newItem at index 0. Pinch starts are
        /// ignored while it is set.
        /// </summary>
        private bool isAddingItemViaDragTop = false;
        /// <summary>
        /// Set on drag start when no reorder is running. The drag delta and completed handlers do
        /// nothing unless it is set.
        /// </summary>
        private bool isDraggingListBox = false;

        /// <summary>
        /// Accumulated vertical drag since the top insert began. The new item's scale is this
        /// distance divided by itemHeight.
        /// </summary>
        private double lastDraggedYDist = -1;
        /// <summary>
        /// Y position within listbox where the drag began. Later positions are compared to it to
        /// tell the drag direction.
        /// </summary>
        private double dragStartY = -1;

        private bool isPinching = false;
        /// <summary>
        /// Set during drag-to-delete and text editing. Every pinch and drag handler returns at once
        /// while it is set.
        /// </summary>
        private bool disableTopLevelGesture = false;

        /// <summary>
        /// Item being inserted by a pinch or a top drag; null when no insertion is in progress.
        /// </summary>
        private TaskList_ListBoxItem newItem;
        public TaskList_ListBox()
        {
            InitializeComponent();

            itemList = new List<TaskList_ListBoxItem>();

            this.Loaded += (s,e) =>
            {
                // The ScrollViewer lives inside listbox's template, so it can only be found once
                // the control has loaded.
                scrollViewer =
                    UiUtil.FindChildOfType<ScrollViewer>(listbox);
            };
        }

        // ------ Public Functions ------
        public TaskList_ListBoxItem addItem(Data.TaskListData data)
        {
            // The brushes use the current count as the index because the item is appended at the
            // end.
            TaskList_ListBoxItem item = new TaskList_ListBoxItem(this);
            item.Tag = data;
            item.setText(data.title);
            item.normalBrush = getItemBrush(itemList.Count);
            item.grid.Background = item.normalBrush;
            item.counterGrid.Background = getCounterGridBrush(itemList.Count);

            // The counter shows tasks not yet completed; for example, three tasks with one done
            // show 2.
            int leftToCompleteTaskCnt = 0;
            foreach (Data.TaskData taskData in data.taskDataList)
            {
                if (taskData.isCompleted == false)
                {
                    leftToCompleteTaskCnt++;
                }
            }
            item.counter.Text = "" + leftToCompleteTaskCnt;

            itemList.Add(item);
            itemGrid.Children.Add(item);
            // All items are treated as equally tall, so the last added item's Height sets the row
            // pitch for every item.
            itemHeight = item.Height;
            updateItemGridHeight();
            // The appended item sits at index Count-1, so its Y becomes (Count-1)*itemHeight.
            moveItemToIdxPosition(item, indexOfItem(item));
            sortZIndex();
            updateInfoTxt();

            return item;
        }
        
        /// <summary>
        /// Creates fresh list data titled with text. The counter background is not set here; the
        /// gesture callers set it after choosing the final index.
        /// </summary>
        public TaskList_ListBoxItem addItem(string text)
        {
            Data.TaskListData data = new Data.TaskListData();
            data.title = text;

            TaskList_ListBoxItem item = new TaskList_ListBoxItem(this);
            item.Tag = data;
            item.setText(text);
            item.normalBrush = getItemBrush(itemList.Count);
            item.grid.Background = item.normalBrush;
            itemList.Add(item);
            itemGrid.Children.Add(item);
            itemHeight = item.Height;
            updateItemGridHeight();
            moveItemToIdxPosition(item, indexOfItem(item));
            sortZIndex();
            updateInfoTxt();
            return item;
        }

        /// <summary>
        /// Animates the maximized item back to one row above the top (Y = -itemHeight), where
        /// maximizeTaskList parks it. This undoes any partial minimizingTaskList motion.
        /// </summary>
        public void cancelMinimizingTaskList()
        {
            AnimationUtil.translateY(maximizedTaskList, -itemHeight,
                CommonUtil.calcAnimateYTime(maximizedTaskList, -itemHeight, 0.7), null);
        }

        /// <summary>
        /// Moves the maximized item's Y linearly from one row above topPosition to pivotPosition.
        /// Example: topPosition 100, itemHeight 80, pivot 300 and ratio 0.5 give a start of 20, a
        /// distance of 280 and a position of 160.
        /// </summary>
        public void minimizingTaskList(double topPosition, double pivotPosition, double ratio)
        {
            topPosition -= itemHeight;
            // Let ratio decide how the top position moves to the pivot position.
            double totalDist = pivotPosition - topPosition;
            double position = topPosition + (ratio * totalDist);
            TransformUtil.setTranslateY(maximizedTaskList, position);
        }

        /// <summary>
        /// Finishes closing the task view. It writes the tasks back into the maximized item's data,
        /// then animates every item to its index position over 200 ms. updateList reads
        /// maximizedTaskList, so it must run before that field is cleared.
        /// </summary>
        public void minimizedTaskList(List<Task_ListBoxItem> taskList)
        {
            // Blocks touches on the task view while it closes; this control becomes hit-testable
            // again further down.
            this.task_listbox.IsHitTestVisible = false;

            // Fade out bkgrd image
            AnimationUtil.opacity(MainPage.self.bkgrdImg, 0, 300,
                (s, e) =>
                {
                    // The image source is released only after the fade finishes, so the fade stays
                    // visible.
                    MainPage.self.bkgrdImg.Source = null;
                });


            // Hide app bar hint
            MainPage.self.hideAppBarHint();

            // Update item in item list
            updateList(taskList);

            // Send back the other tasks to their original position
            for (int i = 0; i < itemList.Count; i++)
            {
                AnimationUtil.translateY(itemList[i], idxToPosition(i), 200, null);
            }

            this.IsHitTestVisible = true;
            maximizedTaskList = null;
        }

        /// <summary>
        /// Opens an item. It disables touch on this control and copies the item's stored colour and
        /// background settings to task_listbox. It then zooms the item away and, when that
        /// animation ends, fills task_listbox and zooms it in from the item's on-screen Y. Items
        /// above slide off the top and items below slide past the bottom.
        /// </summary>
        public void maximizeTaskList(TaskList_ListBoxItem item)
        {
            this.IsHitTestVisible = false;
            maximizedTaskList = item;

            // Transform the offset from item to caller (this object)
            GeneralTransform gt = item.TransformToVisual(this);
            // The item's top-left relative to this control, captured now so the task view's
            // zoom-back starts where the item was on screen.
            Point offset = gt.Transform(new Point(0, 0));

            // Initialize task_listbox with the required task items and color
            Data.TaskListData listData = item.Tag as Data.TaskListData;
            task_listbox.colorPivot = Util.ColourUtil.hexStringToColor(listData.colour);
            task_listbox.opacityValue = listData.opacity;
            task_listbox.imgFilename = listData.imgFilename;
            task_listbox.isColourBkgrd = listData.isColourBkgrd;
            task_listbox.isUsingGradient = listData.isUsingGradient;

            AnimationUtil.zoom(item, -600, 100,
                (s, ev) =>
                {
                    // At this moment, the task list should be completely transparent.

                    // Initialize the data first
                    foreach (Data.TaskData taskData in listData.taskDataList)
                    {
                        task_listbox.addItem(taskData);
                    }

                    // Start zooming back the list
                    task_listbox.zoomBack(offset.Y);

                    // Do other stuff after a while
                    TimerUtil.Perform(() =>
                    {
                        // Resume the item position and zoom it back to default position
                        // as it is invisible by now. This is so that when the item returns to
                        // its former position, it will look like it is moving back slowly instead
                        // of being pop-out.
                        AnimationUtil.translateY(item, -itemHeight, 200, null);
                        AnimationUtil.zoom(item, 0, 100, null);

                        task_listbox.updateInfoTxt();
                        task_listbox.zoomFront();
                        // Touch returns to the task view here. This control stays non-hit-testable
                        // until minimizedTaskList.
                        task_listbox.IsHitTestVisible = true;

                        MainPage.self.showAppBarHint();
                    }, 150);
                });


            int selectedItemIndex = indexOfItem(item);

            // The selected item itself is skipped; it is handled by the zoom animation.
            for (int i = 0; i < itemList.Count; i++)
            {
                if (i < selectedItemIndex)
                {
                    AnimationUtil.translateY(itemList[i], -itemHeight, 
                        CommonUtil.calcAnimateYTime(itemList[i], -itemHeight), null);
                }
                else if (i > selectedItemIndex)
                {
                    // Calcualte new y position making sure that items are not visible after
                    // translating them out to the bottom

                    double lowestYPos = Math.Max(
                        itemGrid.ActualHeight, this.listbox.ActualHeight);

                    AnimationUtil.translateY(itemList[i], lowestYPos, 
                        CommonUtil.calcAnimateYTime(
                        itemList[i], lowestYPos), null);
                }
            }

            // Read before queuing, so the restore uses the offset from the moment of opening.
            double pos = scrollViewer.VerticalOffset;
            this.Dispatcher.BeginInvoke(() =>
            {
                // Prevent the list box scrolling to top after completing
                scrollViewer.ScrollToVerticalOffset(pos);
            });
        }

        public void onReorderStarted(TaskList_ListBoxItem child)
        {
            // Only if there is more than one item, reordering
            // is valid. Else it is not valid. 
            if (itemGrid.Children.Count > 1)
            {
                // Native scroll is turned off so finger movement drives the item;
                // checkIfScrollingIsNeeded handles scrolling instead.
                isReordering = true;
                enableNativeScrolling(false);
                isManualScrollingEnabled = false;

                child.onReorderStarted();
            }
        }

        /// <summary>
        /// Clearing isManualScrollingEnabled ends any running auto-scroll loop. Z-order and colours
        /// are then reapplied for the new order, and the child snaps to the slot its index now
        /// gives.
        /// </summary>
        public void onReorderCompleted(TaskList_ListBoxItem child)
        {
            isReordering = false;
            enableNativeScrolling(true);
            isManualScrollingEnabled = false;

            sortZIndex();
            recolour();
            AnimationUtil.translateY(child,
                idxToPosition(indexOfItem(child)), 200, null);

            child.onReorderCompleted();
        }

        /// <summary>
        /// Called for each drag delta of a reordering child. It moves the child, swaps it past
        /// neighbours and may start auto-scroll.
        /// </summary>
        public void onReorderDelta(TaskList_ListBoxItem child, double delta)
        {
            updateDeltaItemPosition(child, delta);
            checkIfScrollingIsNeeded(child);
        }

        /// <summary>
        /// Moves item by delta, clamped to the list's extent. When its position rounds to a
        /// different slot, it swaps with the neighbour in that direction. Only one step is taken
        /// per call, even if the position is several slots away.
        /// </summary>
        private void updateDeltaItemPosition(TaskList_ListBoxItem item, double delta)
        {
            int i = indexOfItem(item);

            // Move the item within bounds
            moveDeltaItemWithinBounds(item, delta);

            // Check if item can be swapped with another item.
            double yPos = TransformUtil.getTranslateY(item);
            int newIdx = positionToIdx(yPos);
            if (i != newIdx)
            {
                // Example: an item at i=2 dragged to newIdx 4 gives i-newIdx = -2 < 0, so it swaps
                // with index 3; the next delta can step again.
                newIdx = (i - newIdx) < 0 ? (i + 1) : (i - 1);

                // The neighbour animates into the dragged item's old slot while the dragged item
                // keeps following the finger.
                AnimationUtil.translateY(itemList[newIdx],
                    idxToPosition(i), 200, null);

                // Do internal swap
                swapItemsInList(item, itemList[newIdx]);
            }
        }

        /// <summary>
        /// Compares the item's Y with thresholds near the bottom and top of the visible area and
        /// starts a repeating scroll loop in that direction. The flag check stops a second loop
        /// from starting while one runs. Once the item is back between the thresholds, the flag is
        /// cleared and the loop ends on its next tick.
        /// </summary>
        private void checkIfScrollingIsNeeded(TaskList_ListBoxItem item)
        {
            double maxBottomScrollThreshold =
                scrollViewer.RenderSize.Height +
                scrollViewer.VerticalOffset * itemGrid.ActualHeight - autoScrollHitAreaHeight;

            double maxTopScrollThreshold =
                autoScrollHitAreaHeight +
                scrollViewer.VerticalOffset * itemGrid.ActualHeight;

            double itemYPos = TransformUtil.getTranslateY(item);

            if (itemYPos > maxBottomScrollThreshold)
            {
                if (this.isManualScrollingEnabled == false)
                {
                    this.isManualScrollingEnabled = true;
                    beginScrollDown(item);
                }
            }
            else if (itemYPos + itemHeight < maxTopScrollThreshold)
            {
                if (this.isManualScrollingEnabled == false)
                {
                    this.isManualScrollingEnabled = true;
                    beginScrollUp(item);
                }
            }
            else
            {
                isManualScrollingEnabled = false;
            }
        }

        /// <summary>
        /// Only marks a pinch as active. Insertion waits for the first delta, when the finger
        /// positions are known.
        /// </summary>
        private void onPinchStarted(object sender, PinchStartedGestureEventArgs e)
        {
            if (disableTopLevelGesture)
            {
                return;
            }

            if (isAddingItemViaDragTop)
            {
                return;
            }

            if (isPinching == false)
            {
                isPinching = true;
            }
        }

        private void onPinchCompleted(object sender, PinchGestureEventArgs e)
        {
            if (disableTopLevelGesture)
            {
                return;
            }

            if (isPinching)
            {
                isPinching = false;

                if (isAddingItemViaZoom)
                {
                    // The insert is kept only if the new item opened to at least half height;
                    // otherwise it is removed from both the order list and the grid.
                    if (TransformUtil.getScaleY(newItem) < 0.5)
                    {
                        // Remove item
                        itemList.Remove(newItem);
                        this.itemGrid.Children.Remove(newItem);
                    }
                    else
                    {
                        // A kept item snaps to full height and its fold overlays are hidden.
                        TransformUtil.setScaleY(newItem, 1);
                        newItem.foldLeft.Opacity = 0;
                        newItem.foldRight.Opacity = 0;

                        sortZIndex();
                        recolour();

                        // Allow user to edit text
                        newItem.enableTextEventTrapper(false);
                        // The placeholder text is cleared and the text box is focused so the title
                        // can be typed.
                        newItem.setText("");
                        newItem.text.Focus();
                    }

                    updateInfoTxt();
                    updateItemGridHeight();

                    // Neighbours were moved directly during the pinch; they now animate to their
                    // index positions.
                    for (int i = 0; i < itemList.Count; i++)
                    {
                        if (itemList[i] != newItem)
                        {
                            AnimationUtil.translateY(itemList[i],
                                idxToPosition(i), 150, null);
                        }
                    }

                    newItem = null;
                    isAddingItemViaZoom = false;
                }
            }
        }

        /// <summary>
        /// On the first delta of a pinch, finds the slot between the two fingers and, if it lies
        /// strictly between existing items, inserts a zero-height item there. Later deltas grow
        /// that item with the pinch spread and push the neighbours apart.
        /// </summary>
        private void onPinchDelta(object sender, PinchGestureEventArgs e)
        {
            if (disableTopLevelGesture)
            {
                return;
            }

            if (isPinching)
            {
                if (isAddingItemViaZoom == false)
                {
                    Point p1 = e.GetPosition(itemGrid, 0);
                    Point p2 = e.GetPosition(itemGrid, 1);

                    // Take midpoint of two fingers as the position to decide where
                    // to insert the new item
                    double midPoint = p2.Y + ((p1.Y - p2.Y) * 0.5);
                    int idx = positionToIdx(midPoint);

                    // Index 0 and index Count are excluded, so pinching above the first item or
                    // below the last one inserts nothing; with 4 items, only idx 1 to 3 qualify.
                    if (idx > 0 && idx < itemList.Count)
                    {
                        isAddingItemViaZoom = true;
                        // addItem appends, so the item is taken out of itemList and reinserted at
                        // idx. Grid child order does not matter because placement uses transforms.
                        newItem = addItem("new item");
                        newItem.setText("扩展添加到列表");
                        // The brushes are recomputed for idx because addItem used the end index.
                        newItem.normalBrush = getItemBrush(idx);
                        newItem.setNormalLook();
                        newItem.counterGrid.Background = getCounterGridBrush(idx);

                        // Remove the item and add back to the required position
                        itemList.Remove(newItem);
                        itemList.Insert(idx, newItem);
                        moveItemToIdxPosition(newItem, idx);

                        // The item starts flat with its fold overlays showing. The grid height
                        // leaves it out (Children.Count - 1) until it grows.
                        TransformUtil.setScaleY(newItem, 0);
                        newItem.foldLeft.Opacity = 1;
                        newItem.foldRight.Opacity = 1;

                        // Adjust the height of the list grid
                        itemGrid.Height = (itemGrid.Children.Count - 1) * itemHeight;
                    }
                }
                else if (isAddingItemViaZoom)
                {
                    // Do zoom in/out stuff here
                    double amt = (e.DistanceRatio - 1) * 2;
                    // Maps the spread to a scale: DistanceRatio 1.25 gives amt 0.5 and half
                    // height; 1.5 or more gives full height; anything below 1 clamps to 0.
                    double newScale = Math.Max(Math.Min(amt, 1), 0);
                    TransformUtil.setScaleY(newItem, newScale);
                    // The fold overlays shrink as the item opens; the opposite signs keep the left
                    // and right folds mirrored.
                    TransformUtil.setScaleX(newItem.foldLeft, 1 - newScale);
                    TransformUtil.setScaleX(newItem.foldRight, -1 + newScale);

                    // Adjust the height of the list grid
                    double addOnHeight = TransformUtil.getScaleY(newItem) * itemHeight;
                    // The grid grows by the visible part of the new item, so the scroll extent
                    // follows it.
                    itemGrid.Height = (itemGrid.Children.Count - 1) * itemHeight + addOnHeight;

                    // Translate down all the items below this item
                    int idx = indexOfItem(newItem);
                    double outfactor = 0;
                    // Past full height, extra spread pushes the neighbours further apart, up to
                    // half a row each way; for example, amt 1.3 gives 0.3*itemHeight.
                    if (newScale == 1)
                    {
                        // Increase the spacing between the two items in stepwise manner
                        outfactor = Math.Min(amt - 1, 0.5) * itemHeight;
                    }


                    // Items above the new one move up by outfactor from their own slots.
                    for (int i = 0; i < idx; i++)
                    {
                        TransformUtil.setTranslateY(itemList[i], 
                            idxToPosition(i) - outfactor);
                    }
                    // Items below sit one slot higher than their index, as if the new item took no
                    // slot, plus its current height and outfactor.
                    for (int i = idx + 1; i < itemList.Count; i++)
                    {
                        TransformUtil.setTranslateY(itemList[i], 
                            idxToPosition(i - 1) + addOnHeight + outfactor);
                    }
                }
            }
        }

        private void onDragStarted(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            if (disableTopLevelGesture)
            {
                return;
            }

            // A whole-list drag is tracked only when no item is being reordered; marking the event
            // handled keeps it from going further.
            if (isReordering == false && isDraggingListBox == false)
            {
                e.Handled = true;
                isDraggingListBox = true;

                // Reset so a later top insert measures its scale from zero.
                lastDraggedYDist = 0;
                dragStartY = e.GetPosition(listbox).Y;
            }
        }

        private void onDragCompleted(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            if (disableTopLevelGesture)
            {
                return;
            }

            if (isDraggingListBox == false)
            {
                return;
            }

            isDraggingListBox = false;

            if (isAddingItemViaDragTop)
            {
                // The threshold here is 0.7, stricter than the 0.5 used by pinch insertion; below
                // it the item is discarded.
                if (TransformUtil.getScaleY(newItem) < 0.7)
                {
                    // Remove item
                    itemList.Remove(newItem);
                    this.itemGrid.Children.Remove(newItem);
                }
                else
                {
                    // A kept item has its rotation flattened and its height set to full, then
                    // z-order and colours are recomputed for the shifted indices.
                    TransformUtil.setScaleY(newItem, 1);
                    TransformUtil.setRotateX(newItem, 0);

                    sortZIndex();
                    recolour();

                    // Prompt user to enter text
                    newItem.setText("");
                    newItem.text.Focus();
                }
                updateInfoTxt();
                updateItemGridHeight();

                // Translate back items that were originally below this item
                int startIdx = indexOfItem(newItem) + 1;

                // If the item was removed, IndexOf returns -1, so startIdx is 0 and every item is
                // reset to its slot.
                for (int i = startIdx; i < itemList.Count; i++)
                {
                    TransformUtil.setTranslateY(itemList[i],
                        idxToPosition(i));
                }

                newItem = null;
                isAddingItemViaDragTop = false;

                // Re-enable scrolling and the gestures of the items
                enableNativeScrolling(true);
                // Undoes what onDragDelta turned off when the insert began.
                enableAllChildrenGesture(true);
            }
        }

        private void onDragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            if (disableTopLevelGesture)
            {
                return;
            }

            if (isDraggingListBox == false)
            {
                return;
            }

            // Check the direction of drag
            double currentPos = e.GetPosition(listbox).Y;
            // Direction is judged against the start point, not the previous delta.
            bool isDraggingDown = currentPos > dragStartY;
            double accuracyThreshold = 10 / itemGrid.Height;
            // The list counts as at its top when VerticalOffset is below 10 divided by the grid
            // height; for example, a grid 800 tall gives 0.0125.
            bool isFirst = scrollViewer.VerticalOffset < accuracyThreshold;

            if (isAddingItemViaDragTop == false)
            {
                // Insertion starts on a downward delta while at the top. This call only creates
                // the item and returns; it starts growing on the next delta.
                if (isFirst && isDraggingDown)
                {
                    e.Handled = true;

                    // Begin add new item
                    isAddingItemViaDragTop = true;
                    // Child gestures are turned off so the existing items don't react while the
                    // new one is pulled down.
                    this.enableAllChildrenGesture(false);

                    newItem = addItem("new item");
                    newItem.setText("下拉添加列表");
                    newItem.normalBrush = getItemBrush(0);
                    newItem.setNormalLook();
                    newItem.counterGrid.Background = getCounterGridBrush(0);

                    // Remove the item and add back to the required position
                    itemList.Remove(newItem);
                    // Moved to index 0 because addItem appended it.
                    itemList.Insert(0, newItem);
                    moveItemToIdxPosition(newItem, 0);

                    // Starts folded: zero height and rotated -90 degrees about X.
                    TransformUtil.setScaleY(newItem, 0);
                    TransformUtil.setRotateX(newItem, -90);

                    // Adjust the height of the list grid
                    itemGrid.Height = (itemGrid.Children.Count - 1) * itemHeight;
                    return;
                }
            }
            

            if (isAddingItemViaDragTop)
            {
                e.Handled = true;

                // Do zoom in/out stuff here
                double newScale = Math.Max(Math.Min((lastDraggedYDist + e.VerticalChange) / itemHeight, 1), 0);
                // The scale uses the distance including this delta, clamped to 0..1. With
                // itemHeight 80 and 40 pixels pulled, the scale is 0.5 and the rotation is -45
                // degrees.
                lastDraggedYDist += e.VerticalChange;
                TransformUtil.setScaleY(newItem, newScale);
                TransformUtil.setRotateX(newItem, (newScale * 90) - 90);

                // Adjust the height of the list grid
                double addOnHeight = TransformUtil.getScaleY(newItem) * itemHeight;
                // Clamped at zero so dragging back up past the start cannot give a negative
                // height.
                itemGrid.Height =
                    Math.Max((itemGrid.Children.Count - 1) * itemHeight + addOnHeight, 0);

                // Translate down all the items below this item
                int startIdx = indexOfItem(newItem) + 1;

                // Items after the new one sit at their old slot (index minus one) plus the visible
                // height of the new item.
                for (int i = startIdx; i < itemList.Count; i++)
                {
                    TransformUtil.setTranslateY(itemList[i],
                        idxToPosition(i - 1) + addOnHeight);
                }
            }
        }

        /// <summary>
        /// Called while an item is being dragged to delete. It blocks list-level gestures and
        /// native scroll until onDraggingToDeleteEnded.
        /// </summary>
        public void onDraggingToDelete()
        {
            disableTopLevelGesture = true;
            enableNativeScrolling(false);
        }

        public void onDraggingToDeleteEnded()
        {
            disableTopLevelGesture = false;
            enableNativeScrolling(true);
        }

        /// <summary>
        /// Removes the item, shrinks the grid and animates only the items that followed it up one
        /// slot; earlier items keep their positions.
        /// </summary>
        public void onDeleteItem(TaskList_ListBoxItem item)
        {
            int i = indexOfItem(item);
            
            // Delete the item and move the others up a slot
            itemList.Remove(item);
            itemGrid.Children.Remove(item);
            updateItemGridHeight();

            // j starts at the removed index, which now holds the item that followed the removed
            // one.
            for (int j = i; j < itemList.Count; j++)
            {
                AnimationUtil.translateY(itemList[j],
                    idxToPosition(j), 100, null);
            }

            sortZIndex();
            recolour();
            updateInfoTxt();
        }

        /// <summary>
        /// Freezes list gestures, scrolling and item gestures while text is edited;
        /// onCompletedEditText reverses each step.
        /// </summary>
        public void onEditText()
        {
            disableTopLevelGesture = true;
            enableNativeScrolling(false);
            enableAllChildrenGesture(false);
        }

        public void onCompletedEditText()
        {
            disableTopLevelGesture = false;
            enableNativeScrolling(true);
            enableAllChildrenGesture(true);
        }

        /// <summary>
        /// Rebuilds the maximized item's task data from the given task items in their order,
        /// replacing the previous list, and copies task_listbox's appearance settings back.
        /// maximizedTaskList must be set.
        /// </summary>
        public void updateList(List<Task_ListBoxItem> itemList)
        {
            Data.TaskListData listData = 
                maximizedTaskList.Tag as Data.TaskListData;

            listData.taskDataList.Clear(); 
            int leftToCompleteTaskCnt = 0;

            foreach (Task_ListBoxItem item in itemList)
            {
                listData.taskDataList.Add(new Data.TaskData()
                {
                    content = item.text.Text,
                    isCompleted = item.isCompleted
                });


                if (item.isCompleted == false)
                {
                    leftToCompleteTaskCnt++;
                }
            }

            // Same counting rule as addItem: only tasks not yet completed are shown.
            maximizedTaskList.counter.Text = "" + leftToCompleteTaskCnt;

            // The colour is stored as the Color's string form, which maximizeTaskList parses back
            // with hexStringToColor.
            listData.colour = task_listbox.colorPivot.ToString();
            listData.opacity = task_listbox.opacityValue;
            listData.imgFilename = task_listbox.imgFilename;
            listData.isColourBkgrd = task_listbox.isColourBkgrd;
            listData.isUsingGradient = task_listbox.isUsingGradient;
        }

        private void updateInfoTxt()
        {
            // The info text fades out when the list has items and fades back in when it is empty.
            if (itemList.Count > 0)
            {
                AnimationUtil.opacity(infoTxt, 0, 200, null);
            }
            else
            {
                AnimationUtil.opacity(infoTxt, 1, 200, null);
            }
        }

        // ------ Private Functions ------
        private void sortZIndex()
        {
            // This sorts the items such that the top item will have the
            // greatest z-index value

            for (int i = 0; i < itemList.Count; i++)
            {
                // Example: with 3 items, indices 0, 1 and 2 get z 3, 2 and 1, so each item draws
                // over the one below it.
                Canvas.SetZIndex(itemList[i],
                    itemList.Count - i);
            }
        }

        private void enableAllChildrenGesture(bool enable)
        {
            foreach (TaskList_ListBoxItem item in itemList)
            {
                // disableGesture is the inverse of enable; items already in the requested state
                // are left untouched.
                if (item.disableGesture == enable)
                {
                    item.disableGesture = !enable;
                }
            }
        }

        private void updateItemGridHeight()
        {
            // Sets the scroll extent; for example, 5 items of 80 give 400.
            itemGrid.Height =
                itemList.Count * itemHeight;
        }


        /// <summary>
        /// Each tick scrolls by autoScrollDelta scaled by the viewport-to-render height ratio and
        /// moves the item by the full autoScrollDelta. It then queues itself on the dispatcher and
        /// stops once isManualScrollingEnabled is false.
        /// </summary>
        private void beginScrollDown(TaskList_ListBoxItem item)
        {
            if (isManualScrollingEnabled)
            {
                // Scroll down as requested
                double velocityRatio = scrollViewer.ViewportHeight / scrollViewer.RenderSize.Height;
                double adjustedDelta = autoScrollDelta * velocityRatio; // Deceleration

                double newScrollHeight = scrollViewer.VerticalOffset + adjustedDelta;
                scrollViewer.ScrollToVerticalOffset(newScrollHeight);

                // This may swap the item with a neighbour, so reordering continues while the list
                // scrolls.
                updateDeltaItemPosition(item, autoScrollDelta);

                this.Dispatcher.BeginInvoke(() =>
                {
                    beginScrollDown(item);
                });
            }
        }

        /// <summary>
        /// Mirror of beginScrollDown, with negative steps for both the scroll offset and the item.
        /// </summary>
        private void beginScrollUp(TaskList_ListBoxItem item)
        {
            if (isManualScrollingEnabled)
            {
                // Scroll up as requested
                double velocityRatio = scrollViewer.ViewportHeight / scrollViewer.RenderSize.Height;
                double adjustedDelta = autoScrollDelta * velocityRatio; // Deceleration

                double newScrollHeight = scrollViewer.VerticalOffset - adjustedDelta;
                scrollViewer.ScrollToVerticalOffset(newScrollHeight);

                updateDeltaItemPosition(item, -autoScrollDelta);

                this.Dispatcher.BeginInvoke(() =>
                {
                    beginScrollUp(item);
                });
            }
        }

        private void enableNativeScrolling(bool enable)
        {
            if (enable)
            {
                // Auto restores panning; Disabled in the other branch stops the scroll viewer from
                // panning under the finger.
                scrollViewer.VerticalScrollBarVisibility =
                    ScrollBarVisibility.Auto;
            }
            else
            {
                scrollViewer.VerticalScrollBarVisibility =
                    ScrollBarVisibility.Disabled;
            }
        }

        // Note: Items in the position/index varies as they could
        //       be greater/equal/less than the number of items.
        private int positionToIdx(double y)
        {
            // Rounds to the nearest slot: with itemHeight 80, y 39 gives floor(79/80) = 0 and y 40
            // gives 1.
            return (int)Math.Floor((y + itemHeight / 2) / itemHeight);
        }

        private double idxToPosition(int idx)
        {
            return idx * itemHeight;
        }

        private void moveItemToIdxPosition(TaskList_ListBoxItem item, int idx)
        {
            TransformUtil.setTranslateY(item, idxToPosition(idx));
        }

        /// <summary>
        /// Clamps Y between the first slot (0) and the last slot ((Count-1)*itemHeight); with 4
        /// items of 80, Y is limited to 0..240.
        /// </summary>
        private void moveDeltaItemWithinBounds(TaskList_ListBoxItem item, double delta)
        {
            int len = itemList.Count;
            double yPos = TransformUtil.getTranslateY(item);
            yPos += delta;

            if (yPos < 0)
            {
                yPos = 0;
            }
            else if (yPos > idxToPosition(len - 1))
            {
                yPos = idxToPosition(len - 1);
            }

            TransformUtil.setTranslateY(item, yPos);
        }

        private int indexOfItem(TaskList_ListBoxItem item)
        {
            return itemList.IndexOf(item);
        }

        /// <summary>
        /// Swaps the two entries in itemList only; callers animate the on-screen positions.
        /// </summary>
        private void swapItemsInList(TaskList_ListBoxItem a, TaskList_ListBoxItem b)
        {
            int ai = indexOfItem(a);
            int bi = indexOfItem(b);

            itemList[ai] = b;
            itemList[bi] = a;
        }

        /// <summary>
        /// Reapplies index-based brushes so the colours follow the current order after inserts,
        /// deletes or reorders.
        /// </summary>
        private void recolour()
        {
            for (int i = 0; i < itemList.Count; i++)
            {
                TaskList_ListBoxItem item = itemList[i];
                item.normalBrush = getItemBrush(i);
                item.setNormalLook();
                item.counterGrid.Background = getCounterGridBrush(i);
            }
        }

        /// <summary>
        /// Keeps colorPivot's hue and saturation and raises lightness by 0.05 per index, capped at
        /// 0.7; lightness 0.2 at index 4 gives 0.4.
        /// </summary>
        private SolidColorBrush getItemBrush(int idx)
        {
            double h, s, l;
            Util.ColourUtil.rgbToHsl(colorPivot, out h, out s, out l);
            Color newColor = Util.ColourUtil.hslToRgb(h, s, Math.Min(l + idx * 0.05, 0.7));
            return new SolidColorBrush(newColor);
        }

        /// <summary>
        /// The counter background is 0.1 darker than the item at the same index, with the same 0.7
        /// cap; lightness 0.2 at index 4 gives 0.3.
        /// </summary>
        private SolidColorBrush getCounterGridBrush(int idx)
        {
            double h, s, l;
            Util.ColourUtil.rgbToHsl(colorPivot, out h, out s, out l);
            Color newColor = Util.ColourUtil.hslToRgb(h, s, Math.Min(l + idx * 0.05 - 0.1, 0.7));
            return new SolidColorBrush(newColor);
        }
    }
}
