/*
 * Lays out task rows on one grid by their Y translation: a row's index in itemList is its slot,
 * and slot i sits at i * itemHeight. Touch gestures become list edits: long-press reordering with
 * auto-scroll, pinching open between rows to insert, pulling down at the top to insert first,
 * pulling up at the bottom to clear completed rows, and pinching closed or pressing back to pass
 * the list to tasklist_listbox. The public on... methods take row events such as reorder, swipe to
 * complete or delete, and text editing. They set disableTopLevelGesture and scrolling state, which
 * the gesture handlers check before doing anything. onCompleteItem and onUncompleteItem keep
 * active rows ahead of completed ones, and recolour and indexOfFirstCompletedItem rely on that
 * order.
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
using Clearer.Data;
using Clearer.Util;

namespace Clearer
{
    public partial class Task_ListBox : UserControl
    {
        public TaskList_ListBox tasklist_listbox;
        /// <summary>
        /// Order of this list sets each row's slot. Rows are also added to itemGrid.Children, and
        /// the two collections are updated together on every add and remove.
        /// </summary>
        private List<Task_ListBoxItem> itemList;

        /// <summary>
        /// Stays -1 until the first row is added; after that it is copied from each new row's
        /// Height and used by every slot calculation.
        /// </summary>
        private double itemHeight;

        /// <summary>
        /// Base colour for row brushes in colour-background mode; getItemBrush shifts its lightness
        /// per row.
        /// </summary>
        public Color colorPivot;
        public double opacityValue;
        /// <summary>
        /// Background image loaded by zoomFront when isColourBkgrd is false.
        /// </summary>
        public string imgFilename;
        public bool isColourBkgrd;
        /// <summary>
        /// When true, rows get a per-index shade and their border is hidden; when false, every row
        /// uses the index-0 brush and shows its border.
        /// </summary>
        public bool isUsingGradient;

        private ScrollViewer scrollViewer;

        /// <summary>
        /// Distance from the top or bottom edge of the visible area within which a row being
        /// reordered starts auto-scrolling.
        /// </summary>
        private double autoScrollHitAreaHeight;
        private double autoScrollDelta;
        /// <summary>
        /// Set while an auto-scroll loop is running. Clearing it is what stops beginScrollDown or
        /// beginScrollUp on their next pass.
        /// </summary>
        private bool isManualScrollingEnabled;

        private bool isReordering;

        private bool isAddingItemViaZoom;
        private bool isAddingItemViaDragTop;
        private bool isClearingCompletedItemViaDragBtm;
        private bool isDraggingListBox;

        /// <summary>
        /// Vertical drag accumulated since onDragStarted reset it to 0; it drives both the
        /// pull-down insert and the pull-up clear panel.
        /// </summary>
        private double lastDraggedYDist;
        private double dragStartY;

        private bool isPinching;
        private bool isMinimizing;
        /// <summary>
        /// Row the others collapse toward during a pinch-close, clamped into the list's index range
        /// when the pinch starts.
        /// </summary>
        private int minimizePivotIdx;
        /// <summary>
        /// 0 at the start of a pinch-close and 1 when fully collapsed; onPinchCompleted only
        /// minimises the list if it reached 1.
        /// </summary>
        private double minimizeRatio;

        /// <summary>
        /// Set while a row handles its own swipe or text edit, so the list-wide pinch and drag
        /// handlers return at once.
        /// </summary>
        private bool disableTopLevelGesture;

        /// <summary>
        /// Placeholder row being grown by a pinch-open or a pull-down; null when neither is in
        /// progress.
        /// </summary>
        private Task_ListBoxItem newItem;

        public Task_ListBox()
        {
            InitializeComponent();
            itemList = new List<Task_ListBoxItem>();
            itemHeight = -1;

            colorPivot = Colors.Blue;
            opacityValue = 1.0;
            imgFilename = "";
            isColourBkgrd = true;
            isUsingGradient = true;

            autoScrollHitAreaHeight = 100;
            autoScrollDelta = 10;

            lastDraggedYDist = -1;
            dragStartY = -1;

            minimizePivotIdx = -1;
            minimizeRatio = -1;

            // The ListBox's ScrollViewer is looked up once the control has loaded. The scrolling
            // and drag code reads scrollViewer, so it needs Loaded to have run.
            this.Loaded += (s,e) => {
                scrollViewer = UiUtil.FindChildOfType<ScrollViewer>(listbox);
            };
        }

        /// <summary>
        /// Builds a row from stored task data and appends it in the last slot. Its brush is picked
        /// for the index it is about to take (the current Count), and a completed task gets the
        /// completed look.
        /// </summary>
        public Task_ListBoxItem addItem(TaskData data) {
            Task_ListBoxItem item = new Task_ListBoxItem(this);
            item.text.Text = data.content;
            item.isCompleted = data.isCompleted;

            item.normalBrush = getItemBrush(itemList.Count);

            if (item.isCompleted) {
                item.setCompletedLook();
            } else {
                item.setNormalLook();
            }

            if (isUsingGradient) {
                item.border.Visibility = Visibility.Collapsed;
            } else {
                item.border.Visibility = Visibility.Visible;
            }

            // The row goes into itemList before indexOfItem is called below, so the index it
            // places the row at is the last slot.
            itemList.Add(item);
            itemGrid.Children.Add(item);

            // itemHeight must be set before updateItemGridHeight and the slot placement, which
            // both multiply by it.
            itemHeight = item.Height;
            updateItemGridHeight();
            moveItemToIdxPosition(item, indexOfItem(item));
            sortZIndex();

            updateInfoTxt();

            return item;
        }

        /// <summary>
        /// Appends a plain-text row. The gesture code uses this overload to create the placeholder
        /// and then moves the row to its real index.
        /// </summary>
        public Task_ListBoxItem addItem(String text) {
            Task_ListBoxItem item = new Task_ListBoxItem(this);
            item.text.Text = text;

            item.normalBrush = getItemBrush(itemList.Count);
            item.grid.Background = item.normalBrush;
            if (isUsingGradient) {
                item.border.Visibility = Visibility.Collapsed;
            } else
            {
                item.border.Visibility = Visibility.Visible;
            }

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
        /// A reorder starts only when there are at least two rows. It turns off native scrolling so
        /// the drag moves the row and not the list.
        /// </summary>
        public void onReorderStarted(Task_ListBoxItem child) {
            if (itemGrid.Children.Count > 1) {
                isReordering = true;
                enableNativeScrolling(false);
                isManualScrollingEnabled = false;

                child.onReorderStarted();
            }
        }

        /// <summary>
        /// Ends a reorder: stops any auto-scroll loop, restores scrolling, restacks and recolours
        /// for the new order, then snaps the row into its slot over 200 ms.
        /// </summary>
        public void onReorderCompleted(Task_ListBoxItem child) {
            isReordering = false;
            enableNativeScrolling(true);
            isManualScrollingEnabled = false;

            sortZIndex();

            recolour();

            AnimationUtil.translateY(child, idxToPosition(indexOfItem(child)), 200);

            child.onReorderCompleted();
        }

        public void onReorderDelta(Task_ListBoxItem child, double delta) {
            updateDeltaItemPosition(child, delta);

            checkIfScrollingIsNeeded(child);
        }

        /// <summary>
        /// Moves the dragged row by delta, clamped between the first and last slots. If that
        /// crosses into another slot, it swaps with only the adjacent row in the direction of
        /// travel, and that neighbour animates into the vacated slot. For example, with itemHeight
        /// 100 a row in slot 2 dragged to Y 260 maps to slot 3, so the row in slot 3 moves to Y 200
        /// and the two swap places.
        /// </summary>
        private void updateDeltaItemPosition(Task_ListBoxItem item, double delta) {
            int originalIdx = indexOfItem(item);
            moveDeltaItemWithinBounds(item, delta);
            double ty = TransformUtil.getTranslateY(item);
            int newIdx = positionToIdx(ty);

            if (originalIdx != newIdx) {
                // One neighbour per call even if the delta jumped several slots; later deltas
                // finish the move.
                newIdx = ((originalIdx - newIdx) < 0) ?
                    (originalIdx + 1) : (originalIdx - 1);
                AnimationUtil.translateY(itemList[newIdx], idxToPosition(originalIdx), 200);
                swapItemsInList(item, itemList[newIdx]);
            }
        }

        /// <summary>
        /// Works out the visible band in the grid's coordinates, with the offset scaled by the
        /// grid's actual height. For a 600-high viewer at offset 0, rows below Y 500 start
        /// scrolling down and rows whose bottom is above Y 100 start scrolling up. Inside the band
        /// the flag is cleared, which ends any running loop.
        /// </summary>
        private void checkIfScrollingIsNeeded(Task_ListBoxItem item) {
            double lowerLimitY = scrollViewer.RenderSize.Height + scrollViewer.VerticalOffset * itemGrid.ActualHeight - autoScrollHitAreaHeight;
            double upperLimitY = autoScrollHitAreaHeight + scrollViewer.VerticalOffset * itemGrid.ActualHeight;

            double ty = TransformUtil.getTranslateY(item);

            if (ty > lowerLimitY) {
                // The flag check stops a new loop from starting on every reorder delta while one
                // is already running.
                if (!isManualScrollingEnabled) {
                    isManualScrollingEnabled = true;
                    beginScrollDown(item);
                }
            }
            else if (ty + itemHeight < upperLimitY) {
                if (!isManualScrollingEnabled) {
                    isManualScrollingEnabled = true;
                    beginScrollUp(item);
                }
            }
            else {
                isManualScrollingEnabled = false;
            }
        }

        /// <summary>
        /// A pinch is not tracked while a row owns the gesture or while a pull-down insert or
        /// pull-up clear is in progress.
        /// </summary>
        private void onPinchStarted(object sender, PinchStartedGestureEventArgs e) {
            if (disableTopLevelGesture) {
                return;
            }

            if (isAddingItemViaDragTop || isClearingCompletedItemViaDragBtm) {
                return;
            }

            if (!isPinching) {
                isPinching = true;
            }
        }

        /// <summary>
        /// Settles whichever pinch mode was active. A zoom-insert is kept only if the placeholder
        /// opened to at least half height; otherwise it is removed. A pinch-close either springs
        /// back or passes the rows to the parent.
        /// </summary>
        private void onPinchCompleted(object sender, PinchGestureEventArgs e) {
            if (disableTopLevelGesture) {
                return;
            }

            if (isPinching) {
                isPinching = false;
                if (isAddingItemViaZoom) {
                    if (TransformUtil.getScaleY(newItem) < 0.5) {
                        itemList.Remove(newItem);
                        itemGrid.Children.Remove(newItem);
                    }
                    else {
                        TransformUtil.setScaleY(newItem, 1);
                        newItem.foldLeft.Opacity = 0;
                        newItem.foldRight.Opacity = 0;
                        sortZIndex();
                        recolour();

                        // The placeholder text is cleared and the box focused, so the kept row
                        // opens ready for typing.
                        newItem.text.Text = "";
                        newItem.text.Focus();

                        tasklist_listbox.updateList(itemList);
                    }

                    updateInfoTxt();
                    updateItemGridHeight();
                    // The new row is left in place; the others go back to their plain slots, which
                    // removes any extra spacing from the overshoot.
                    for (int i = 0; i < itemList.Count; i++) {
                        if (itemList[i] != newItem) {
                            AnimationUtil.translateY(itemList[i], idxToPosition(i), 150);
                        }
                    }

                    newItem = null;

                    isAddingItemViaZoom = false;
                }
                else if (isMinimizing) {
                    isMinimizing = false;

                    // Below 1 the collapse was not finished, so the rows animate back to their
                    // slots and the parent is told to cancel.
                    if (minimizeRatio < 1) {
                        for (int i = 0; i < itemList.Count; i++) {
                            if (i != minimizePivotIdx) {
                                AnimationUtil.translateY(
                                    itemList[i],
                                    idxToPosition(i),
                                    CommonUtil.calcAnimateYTime(itemList[i], idxToPosition(i))
                                );
                            }
                        }

                        tasklist_listbox.cancelMinimizingTaskList();
                    } else {
                        // The parent receives the current list before it is cleared here along
                        // with the grid's children.
                        tasklist_listbox.minimizedTaskList(itemList);
                        itemList.Clear();
                        itemGrid.Children.Clear();
                        updateItemGridHeight();
                        scrollViewer.ScrollToVerticalOffset(0);
                        AnimationUtil.opacity(infoTxt, 0, 200);
                    }
                }
            }
        }
        
        /// <summary>
        /// Handles a pinch in progress. A ratio above 1 opens a placeholder between the two rows
        /// under the fingers and grows it; a ratio below 1 collapses all rows toward one pivot row.
        /// A ratio of exactly 1 carries no direction and is ignored.
        /// </summary>
        private void onPinchDelta(object sender, PinchGestureEventArgs e) {
            if (disableTopLevelGesture) {
                return;
            }

            if (isPinching) {
                if (e.DistanceRatio == 1) {
                    return;
                }

                bool isExpanding = e.DistanceRatio > 1;

                if (!isAddingItemViaZoom && isExpanding && !isMinimizing) {
                    Point touch0 = e.GetPosition(itemGrid, 0);
                    Point touch1 = e.GetPosition(itemGrid, 1);
                    // Midpoint of the two touches, in grid coordinates.
                    double topTouchY = touch1.Y + (touch0.Y - touch1.Y) * 0.5;

                    int idx = positionToIdx(topTouchY);
                    // Only a point between two existing rows starts an insert; a point at or above
                    // the first row's centre or past the last row is ignored.
                    if (idx > 0 && idx < itemList.Count) {
                        isAddingItemViaZoom = true;

                        // The row is first appended by addItem, then moved to idx in the list and
                        // in position, and given the brush for that index.
                        newItem = addItem("new item");
                        newItem.text.Text = "expand to add task";                        
                        newItem.normalBrush = getItemBrush(idx);
                        newItem.setNormalLook();
                        if (isUsingGradient) {
                            newItem.border.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            newItem.border.Visibility = Visibility.Visible;
                        }

                        itemList.Remove(newItem);
                        itemList.Insert(idx, newItem);
                        moveItemToIdxPosition(newItem, idx);

                        TransformUtil.setScaleY(newItem, 0);
                        newItem.foldLeft.Opacity = 1;
                        newItem.foldRight.Opacity = 1;

                        // Grid height leaves out the placeholder, which starts at zero height.
                        itemGrid.Height = (itemGrid.Children.Count - 1) * itemHeight;
                    }
                }
                else {
                    // adding new item for expanding
                    if (isAddingItemViaZoom) {
                        // Maps the pinch ratio to the placeholder's height: ratio 1.25 gives scale
                        // 0.5, and ratio 1.5 gives 1, fully open.
                        double scale = (e.DistanceRatio - 1) * 2;
                        double scaleY = Math.Max(Math.Min(scale, 1), 0);

                        TransformUtil.setScaleY(newItem, scaleY);
                        TransformUtil.setScaleX(newItem.foldLeft, 1 - scaleY);
                        // The two fold panels shrink in mirror as the row opens; at scaleY 0.5
                        // they are 0.5 and -0.5.
                        TransformUtil.setScaleX(newItem.foldRight, -1 + scaleY);

                        double offsetY = TransformUtil.getScaleY(newItem) * itemHeight;
                        itemGrid.Height = (itemGrid.Children.Count - 1) * itemHeight + offsetY;

                        int idx = indexOfItem(newItem);

                        double extraSpacing = 0;
                        // Once fully open, further spreading pushes the rows above up and the rows
                        // below down by up to half a row. Ratio 1.75 gives scale 1.5, so the extra
                        // spacing is capped at 0.5 * itemHeight.
                        if (scaleY == 1) {
                            extraSpacing = (Math.Min(scale - 1, 0.5)) * itemHeight;
                        }

                        for (int i = 0; i < idx; i++) {
                            TransformUtil.setTranslateY(itemList[i], idxToPosition(i) - extraSpacing);
                        }
                        for (int i = idx + 1; i < itemList.Count; i++) {
                            // Rows below are placed as if the placeholder were absent (slot i -
                            // 1), plus its current height.
                            TransformUtil.setTranslateY(itemList[i], idxToPosition(i - 1) + offsetY + extraSpacing);
                        }
                    }

                    // others
                    else if (!isMinimizing && !isExpanding && !isAddingItemViaZoom) {
                        // The first inward pinch step only records the pivot row under the
                        // fingers' midpoint and starts the ratio at 0.
                        isMinimizing = true;
                        Point touch0 = e.GetPosition(itemGrid, 0);
                        Point touch1 = e.GetPosition(itemGrid, 1);
                        double middleTouchY = touch1.Y + (touch0.Y - touch1.Y) * 0.5;
                        minimizePivotIdx = (int) MathUtil.range(positionToIdx(middleTouchY), 0, itemList.Count - 1);
                        minimizeRatio = 0;
                    }
                    else if (isMinimizing) {
                        double pivotY = idxToPosition(minimizePivotIdx);

                        // Ratio 0.75 gives 0.5 and ratio 0.5 or less gives 1; each other row then
                        // moves that fraction of the way to the pivot's slot.
                        minimizeRatio = Math.Min(Math.Max(1 - e.DistanceRatio, 0) * 2, 1);

                        for (int i = 0; i < itemList.Count; i++) {
                            if (i != minimizePivotIdx) {
                                double differenceY = pivotY - idxToPosition(i);
                                double newY = idxToPosition(i) + minimizeRatio * differenceY;
                                TransformUtil.setTranslateY(itemList[i], newY);
                            }
                        }

                        // The grid's origin and the pivot row's position are converted into the
                        // parent's itemGrid coordinates so the parent can track the collapse with
                        // minimizingTaskList.
                        GeneralTransform transform = itemGrid.TransformToVisual(tasklist_listbox.itemGrid);
                        Point point = transform.Transform(new Point(0, 0));

                        if (itemList.Count > 0)
                        {
                            transform = itemList[minimizePivotIdx].TransformToVisual(tasklist_listbox.itemGrid);
                        }
                        else
                        {
                            // If minimizing an empty task list
                            transform = itemGrid.TransformToVisual(listbox);
                        }
                        Point point2 = transform.Transform(new Point(0, 0));

                        tasklist_listbox.minimizingTaskList(point.Y, point2.Y, minimizeRatio);
                    }
                }
            }
        }

        /// <summary>
        /// Starts a whole-list drag unless a row is being reordered. Marking the event handled and
        /// recording the start point let onDragDelta tell a downward pull from an upward one.
        /// </summary>
        private void onDragStarted(object sender, Microsoft.Phone.Controls.GestureEventArgs e) {
            if (disableTopLevelGesture) {
                return;
            }

            if (!isReordering && !isDraggingListBox) {
                e.Handled = true;
                isDraggingListBox = true;

                lastDraggedYDist = 0;
                dragStartY = e.GetPosition(listbox).Y;
            }
        }

        /// <summary>
        /// Finishes a pull-down insert or a pull-up clear. The inserted row is kept only if it
        /// opened to at least 0.7 of its height. The clear runs only if the arrow was turned fully
        /// to 180 degrees.
        /// </summary>
        private void onDragCompleted(object sender, Microsoft.Phone.Controls.GestureEventArgs e) {
            if (disableTopLevelGesture) {
                return;
            }

            if (!isDraggingListBox) {
                return;
            }
            isDraggingListBox = false;

            if (isAddingItemViaDragTop) {
                if (TransformUtil.getScaleY(newItem) < 0.7) {
                    itemList.Remove(newItem);
                    itemGrid.Children.Remove(newItem);
                }
                else {
                    TransformUtil.setScaleY(newItem, 1);
                    TransformUtil.setRotateX(newItem, 0);
                    sortZIndex();
                    recolour();

                    newItem.text.Text = "";
                    newItem.text.Focus();

                    tasklist_listbox.updateList(itemList);
                }

                updateInfoTxt();
                updateItemGridHeight();

                // If the placeholder was removed, indexOfItem gives -1, so this re-lays out every
                // row from slot 0.
                int startIdx = indexOfItem(newItem) + 1;
                for (int i = startIdx; i < itemList.Count; i++) {
                    TransformUtil.setTranslateY(itemList[i], idxToPosition(i));
                }

                newItem = null;

                isAddingItemViaDragTop = false;
                enableNativeScrolling(true);
                enableAllChildrenGesture(true);
            }
            else if (isClearingCompletedItemViaDragBtm) {
                // Exact comparison: onDragDelta clamps the rotation at 180, so only a pull that
                // reached the clamp counts.
                if (TransformUtil.getRotateZ(clearCompletedImg) == 180) {
                    int idxOfFirstCompleted = indexOfFirstCompletedItem();

                    // Walks from the end so removing an item does not shift the indices still to
                    // be visited. Each completed row slides down out of view and is taken from the
                    // grid's children only when its animation ends.
                    for (int i = itemList.Count - 1; i >= 0; i--) {
                        if (itemList[i].isCompleted) {
                            Task_ListBoxItem item = itemList[i];
                            itemList.Remove(item);
                            item.disableGesture = true;

                            // Below both the content and the viewport, so the row leaves the
                            // visible area.
                            double destY = Math.Max(itemGrid.ActualHeight, listbox.ActualHeight);
                            int idx = i;
                            AnimationUtil.translateY(item, destY, CommonUtil.calcAnimateYTime(item, destY, 0.5), (s, ev) => {
                                itemGrid.Children.Remove(item);
                                if (idx == idxOfFirstCompleted) {
                                    updateItemGridHeight();
                                }
                            });
                        }
                    }

                    updateInfoTxt();
                }
                // The panel always slides back out and is hidden, whether or not anything was
                // cleared.
                AnimationUtil.translateY(clearCompletedPanel, 120, 100, (s, ev) => {
                    clearCompletedPanel.Opacity = 0;
                });

                isClearingCompletedItemViaDragBtm = false;
                enableAllChildrenGesture(true);
            }
        }

        /// <summary>
        /// Turns a drag at the top of the scroll range into a pull-down insert and a drag at the
        /// bottom into a pull-up clear. Both start only after a step with the matching direction
        /// and position, and that starting step only sets up state and returns.
        /// </summary>
        private void onDragDelta(object sender, Microsoft.Phone.Controls.DragDeltaGestureEventArgs e) {
            if (disableTopLevelGesture) {
                return;
            }

            if (!isDraggingListBox) {
                return;
            }

            double posY = e.GetPosition(listbox).Y;
            bool isDownDrag = (posY > dragStartY);
            bool isUpDrag = (posY < dragStartY && e.Direction == Orientation.Vertical);
            // The offset is compared to 10 / grid height, which the code treats as ten pixels of
            // the grid's height.
            double hitTestValue = 10.0 / itemGrid.Height;

            bool isAtTop = scrollViewer.VerticalOffset < hitTestValue;
            bool isAtBottom = scrollViewer.VerticalOffset >= (scrollViewer.ScrollableHeight - hitTestValue);

            if (!isAddingItemViaDragTop) {
                if (isAtTop && isDownDrag) {
                    e.Handled = true;
                    isAddingItemViaDragTop = true;
                    enableAllChildrenGesture(false);

                    newItem = addItem("new item");
                    // Placeholder text for the pull-down row; it is cleared when the row is kept.
                    newItem.text.Text = "下拉添加任务";                    
                    newItem.normalBrush = getItemBrush(0);
                    newItem.setNormalLook();
                    if (isUsingGradient) {
                        newItem.border.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        newItem.border.Visibility = Visibility.Visible;
                    }

                    itemList.Remove(newItem);
                    itemList.Insert(0, newItem);
                    moveItemToIdxPosition(newItem, 0);

                    TransformUtil.setScaleY(newItem, 0);
                    // The new row starts at zero height and tilted -90 degrees about X, and
                    // unfolds as the pull grows.
                    TransformUtil.setRotateX(newItem, -90);

                    itemGrid.Height = (itemGrid.Children.Count - 1) * itemHeight;
                    return;
                }
            }
            
            if (isAddingItemViaDragTop) {
                e.Handled = true;

                // Fraction of one row height pulled so far, clamped to 0 to 1. With itemHeight 100
                // and 50 pulled, the row is at half height and tilted -45 degrees.
                double factorY = Math.Max(Math.Min((lastDraggedYDist + e.VerticalChange) / itemHeight, 1), 0);
                lastDraggedYDist += e.VerticalChange;

                TransformUtil.setScaleY(newItem, factorY);
                TransformUtil.setRotateX(newItem, factorY * 90 - 90);

                double offsetY = TransformUtil.getScaleY(newItem) * itemHeight;
                itemGrid.Height = Math.Max((itemGrid.Children.Count - 1) * itemHeight + offsetY, 0);

                int startIdx = indexOfItem(newItem) + 1;
                for (int i = startIdx; i < itemList.Count; i++) {
                    TransformUtil.setTranslateY(itemList[i], idxToPosition(i - 1) + offsetY);
                }
            }
            else if (!isClearingCompletedItemViaDragBtm) {
                // The clear panel appears only when at least one completed row exists;
                // indexOfFirstCompletedItem returns Count when none does.
                if (isAtBottom && isUpDrag && indexOfFirstCompletedItem() < itemList.Count) {
                    e.Handled = true;

                    clearCompletedPanel.Opacity = 1;
                    isClearingCompletedItemViaDragBtm = true;
                    enableAllChildrenGesture(false);
                    return;
                }
            }

            if (isClearingCompletedItemViaDragBtm) {
                e.Handled = true;

                lastDraggedYDist += e.VerticalChange;

                double maxValue = 32;

                // The panel starts at 32 and moves up as the pull grows. The inner term is floored
                // at -1, so the lowest value is 32 - 82 = -50. With itemHeight 100, a 100-pixel
                // pull gives about -4.9.
                double posValue = Math.Min(maxValue + Math.Max((lastDraggedYDist / itemHeight * 0.45), -1) * (maxValue + 50), maxValue);
                // Rotation grows only once the panel passes 0, reaching 1, that is 180 degrees, at
                // the lowest value of -50. For itemHeight 100 that takes a pull of about 222
                // pixels.
                double rotValue = Math.Max(posValue * -0.02, 0);

                TransformUtil.setTranslateY(clearCompletedPanel, posValue);
                TransformUtil.setRotateZ(clearCompletedImg, (rotValue * 180));
            }
        }

        /// <summary>
        /// While a row is swiped toward completion, list-wide gestures and scrolling are turned off
        /// so the swipe is not taken as a drag or pinch.
        /// </summary>
        public void onDraggingToComplete() {
            disableTopLevelGesture = true;

            enableNativeScrolling(false);
        }

        public void onDraggingToCompleteEnded() {
            disableTopLevelGesture = false;

            enableNativeScrolling(true);
        }

        /// <summary>
        /// Moves a newly completed row to just ahead of the completed block. The index is one less
        /// because removing this active row shifts the block up by one. With rows [a, b, c, d, e]
        /// where d and e are completed, completing b gives a target of 2, and the list becomes [a,
        /// c, b, d, e].
        /// </summary>
        public void onCompleteItem(Task_ListBoxItem item) {
            int originalIdx = indexOfItem(item);
            int idxOfFirstCompleted = indexOfFirstCompletedItem() - 1;

            itemList.Remove(item);
            itemList.Insert(idxOfFirstCompleted, item);

            // The row's completed styling, restacking and recolouring wait until it has reached
            // its new slot.
            AnimationUtil.translateY(item, idxToPosition(idxOfFirstCompleted), CommonUtil.calcAnimateYTime(item, idxToPosition(idxOfFirstCompleted), 0.5), (s,e) => { 
                item.onCompleted();
                sortZIndex();
                recolour();
            });
            // Rows from the old index onward shifted up by one and animate to their slots.
            for (int i = originalIdx; i < itemList.Count; i++) {
                if (itemList[i] != item) {
                    AnimationUtil.translateY(itemList[i], idxToPosition(i), 100);
                }
            }
        }

        /// <summary>
        /// Moves an uncompleted row to the front of the completed block, directly after the last
        /// active row. No minus one is needed here because the row already sits inside the block.
        /// With [a, b, c, d, e] where c to e are completed, uncompleting e gives [a, b, e, c, d].
        /// </summary>
        public void onUncompleteItem(Task_ListBoxItem item) {
            int originalIdx = indexOfItem(item);
            int idxOfFirstCompleted = indexOfFirstCompletedItem();

            itemList.Remove(item);
            itemList.Insert(idxOfFirstCompleted, item);

            AnimationUtil.translateY(item, idxToPosition(idxOfFirstCompleted), CommonUtil.calcAnimateYTime(item, idxToPosition(idxOfFirstCompleted)), (s, e) => {
                item.onUncompleted();
                sortZIndex();
                recolour();
            });
            // Rows between the first completed index and the old index shifted down by one and
            // animate to their slots.
            for (int i = originalIdx; i >= idxOfFirstCompleted; i--) {
                if (itemList[i] != item) {
                    AnimationUtil.translateY(itemList[i], idxToPosition(i), 100);
                }
            }
        }

        public void onDraggingToDelete() {
            disableTopLevelGesture = true;

            enableNativeScrolling(false);
        }

        public void onDraggingToDeleteEnded() {
            disableTopLevelGesture = false;

            enableNativeScrolling(true);
        }

        /// <summary>
        /// Removes a row at once, closes the gap with 100 ms slides, refreshes stacking and
        /// colours, and sends the new list to the parent.
        /// </summary>
        public void onDeleteItem(Task_ListBoxItem item) {
            int originalIdx = indexOfItem(item);

            itemList.Remove(item);
            itemGrid.Children.Remove(item);
            updateItemGridHeight();

            for (int i = originalIdx; i < itemList.Count; i++) {
                AnimationUtil.translateY(itemList[i], idxToPosition(i), 100);
            }

            sortZIndex();
            recolour();

            updateInfoTxt();

            tasklist_listbox.updateList(itemList);
        }

        /// <summary>
        /// Editing a row's text turns off list gestures, scrolling and every row's own gestures
        /// until onCompletedEditText.
        /// </summary>
        public void onEditText() {
            disableTopLevelGesture = true;
            enableNativeScrolling(false);
            enableAllChildrenGesture(false);
        }

        public void onCompletedEditText() {
            disableTopLevelGesture = false;
            enableNativeScrolling(true);
            enableAllChildrenGesture(true);
        }

        /// <summary>
        /// The info text fades in only when the list is empty.
        /// </summary>
        public void updateInfoTxt() {
            if (itemList.Count > 0) {
                AnimationUtil.opacity(infoTxt, 0, 200);
            }
            else {
                AnimationUtil.opacity(infoTxt, 1, 200);
            }
        }

        /// <summary>
        /// Slides every row up above the top and blocks touches during the exit. Only the last
        /// row's animation callback hands the list to the parent and clears it.
        /// </summary>
        public void onBackKey() {
            this.IsHitTestVisible = false;

            for (int i = 0; i < itemList.Count; i++) {
                if (i != itemList.Count - 1) {
                    AnimationUtil.translateY(itemList[i], -itemHeight, CommonUtil.calcAnimateYTime(itemList[i], -itemHeight, 0.5));
                } else {
                    Task_ListBoxItem item = itemList[i];
                    double destY = -itemHeight;
                    int animateTime = CommonUtil.calcAnimateYTime(itemList[i], -itemHeight, 0.5);
                    AnimationUtil.translateY(item, destY, animateTime, (s, e) => {
                        tasklist_listbox.minimizedTaskList(itemList);
                        itemList.Clear();
                        itemGrid.Children.Clear();
                        updateItemGridHeight();
                        scrollViewer.ScrollToVerticalOffset(0);
                        AnimationUtil.opacity(infoTxt, 0, 200);
                    });
                }
            }

            // With no rows, no animation callback will run, so the hand-off happens here at once.
            if (itemList.Count == 0) {
                updateItemGridHeight();
                tasklist_listbox.minimizedTaskList(itemList);
                scrollViewer.ScrollToVerticalOffset(0);
                AnimationUtil.opacity(infoTxt, 0, 200);
            }
        }

        /// <summary>
        /// Stacks every row at one Y position and pushes it back in depth; zoomFront reverses this.
        /// </summary>
        public void zoomBack(double position) {
            for (int i = 0; i < itemList.Count; i++) {
                TransformUtil.setTranslateY(itemList[i], position);
                TransformUtil.setGlobalOffsetZ(itemList[i], -600);
            }
        }

        public void zoomFront() {
            for (int i = 0; i < itemList.Count; i++) {
                AnimationUtil.translateY(itemList[i], idxToPosition(i), CommonUtil.calcAnimateYTime(itemList[i], idxToPosition(i)));
                // Each row's zoom lasts 25 ms longer than the previous one, so they arrive one
                // after another.
                AnimationUtil.zoom(itemList[i], 0, 300 + i *25);
            }
            // In image mode the stored background image is loaded and faded in over one second.
            if (!isColourBkgrd) {
                MainPage.self.bkgrdImg.Opacity = 0;
                MainPage.self.bkgrdImg.Source = FileIoUtil.readBitmapFromFile(imgFilename);
                AnimationUtil.opacity(MainPage.self.bkgrdImg, 1, 1000);
            }
        }

        /// <summary>
        /// Earlier rows get higher Z values (Count down to 1), so a row draws over the rows below
        /// it when they overlap during reorder or insert animations.
        /// </summary>
        private void sortZIndex() {
            for (int i = 0; i < itemList.Count; i++) {
                Canvas.SetZIndex(itemList[i], itemList.Count - i);
            }
        }

        /// <summary>
        /// Returns Count when there is no completed row. Callers use that to mean no completed
        /// rows, or an insertion point at the end.
        /// </summary>
        private int indexOfFirstCompletedItem() {
            for (int i = 0; i < itemList.Count; i++) {
                if (itemList[i].isCompleted) {
                    return i;
                }
            }
            return itemList.Count;
        }

        /// <summary>
        /// Each row's disableGesture is set to the opposite of enable, and only rows whose value
        /// differs are written.
        /// </summary>
        private void enableAllChildrenGesture(bool enable) {
            foreach (var item in itemList) {
                if (item.disableGesture == enable) {
                    item.disableGesture = !enable;
                }
            }
        }

        /// <summary>
        /// Grid height is a whole number of rows; gesture code sets fractional heights while a
        /// placeholder is opening.
        /// </summary>
        private void updateItemGridHeight() {
            itemGrid.Height = itemList.Count * itemHeight;
        }

        /// <summary>
        /// Scrolls one step and moves the dragged row by the same amount so it stays under the
        /// finger. It then queues itself on the dispatcher, repeating until
        /// isManualScrollingEnabled is cleared.
        /// </summary>
        private void beginScrollDown(Task_ListBoxItem item) {
            if (isManualScrollingEnabled) {
                // The step is scaled by viewport height over rendered height to turn the pixel
                // delta into the viewer's offset units.
                double viewportRatio = scrollViewer.ViewportHeight / (scrollViewer.RenderSize.Height);
                double delta = autoScrollDelta * viewportRatio;
                double newOffset = (scrollViewer.VerticalOffset) + delta;
                scrollViewer.ScrollToVerticalOffset(newOffset);
                updateDeltaItemPosition(item, autoScrollDelta);

                Dispatcher.BeginInvoke(() => { beginScrollDown(item); });
            }
        }

        /// <summary>
        /// Mirror of beginScrollDown, moving up by the same step.
        /// </summary>
        private void beginScrollUp(Task_ListBoxItem item) {
            if (isManualScrollingEnabled) {
                double viewportRatio = scrollViewer.ViewportHeight / (scrollViewer.RenderSize.Height);
                double delta = autoScrollDelta * viewportRatio;
                double newOffset = (scrollViewer.VerticalOffset) - delta;
                scrollViewer.ScrollToVerticalOffset(newOffset);
                updateDeltaItemPosition(item, -autoScrollDelta);

                Dispatcher.BeginInvoke(() => { beginScrollUp(item); });
            }
        }

        /// <summary>
        /// Native scrolling is turned off by disabling the vertical scroll bar and back on by
        /// setting it to Auto.
        /// </summary>
        private void enableNativeScrolling(bool enable) {
            if (enable) {
                scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
            else {
                scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            }
        }

        /// <summary>
        /// Rounds to the nearest slot, with a half rounding up. With itemHeight 100, Y 149 gives
        /// slot 1 and Y 150 gives slot 2.
        /// </summary>
        private int positionToIdx(double y) {
            return (int)Math.Floor((y + itemHeight / 2) / itemHeight);
        }

        private double idxToPosition(int idx) {
            return idx * itemHeight;
        }

        private void moveItemToIdxPosition(Task_ListBoxItem item, int idx) {
            TransformUtil.setTranslateY(item, idxToPosition(idx));
        }

        /// <summary>
        /// Keeps a dragged row between slot 0 and the last slot, so it cannot be dragged past
        /// either end.
        /// </summary>
        private void moveDeltaItemWithinBounds(Task_ListBoxItem item, double delta) {
            int totalSize = itemList.Count;
            double ty = TransformUtil.getTranslateY(item);
            ty += delta;
            if (ty < 0) {
                ty = 0;
            } else if (ty > idxToPosition(totalSize - 1)) {
                ty =idxToPosition(totalSize - 1);
            }

            TransformUtil.setTranslateY(item, ty);
        }

        private int indexOfItem(Task_ListBoxItem item) {
            return itemList.IndexOf(item);
        }

        /// <summary>
        /// Swaps two rows in itemList only; their positions are animated by the caller.
        /// </summary>
        private void swapItemsInList(Task_ListBoxItem a, Task_ListBoxItem b) {
            int indexA = indexOfItem(a);
            int indexB = indexOfItem(b);
            itemList[indexA] = b;
            itemList[indexB] = a;
        }

        /// <summary>
        /// Reapplies shaded brushes from the top and stops at the first completed row, so completed
        /// rows keep their completed look.
        /// </summary>
        public void recolour() {
            for (int i = 0; i < itemList.Count; i++) {
                if (itemList[i].isCompleted) {
                    break;
                }
                else {
                    itemList[i].normalBrush = getItemBrush(i);
                    itemList[i].setNormalLook();
                    if (isUsingGradient) {
                        itemList[i].border.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        itemList[i].border.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// In colour mode, raises the base colour's HSL lightness by 0.03 per index and lowers it
        /// for opacity below 1, clamped to 0 to 0.8. Lightness 0.5 at opacity 1 and index 2 gives
        /// 0.56. In image mode it returns black whose alpha drops 30 per index, clamped to 50 to
        /// 255. At opacity 1 that gives 127 for index 0 and the floor of 50 by index 3.
        /// </summary>
        private SolidColorBrush getItemBrush(int idx) {
            if (!isUsingGradient) {
                idx = 0;
            }

            if (isColourBkgrd) {
                double h, s, l;
                ColourUtil.rgbToHsl(colorPivot, out h, out s, out l);
                var resultRGB = ColourUtil.hslToRgb(h, s, Math.Min(Math.Max(l + idx * 0.03 - (1 - opacityValue) * 0.5, 0), 0.8));
                return new SolidColorBrush(resultRGB);
            }
            else {
                Color resultB = Colors.Black;
                resultB.A = (byte) Math.Max(Math.Min(255 - (idx * 30) - opacityValue * 0.5 * 255, 255), 50);
                return new SolidColorBrush(resultB);
            }
        }
    }
}
