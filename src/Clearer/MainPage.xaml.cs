/*
 * Runs the app's main page: it loads settings and saved task lists from XML in isolated storage,
 * shows the lists, lets the user restyle the open list through a slide-up app bar, and saves
 * everything when the page is left with Back. On the first Loaded it reads settings and either
 * sends a first-time user to the tutorial or loads the lists at once. When the tutorial returns, a
 * later Loaded loads the lists, and the taskDataLoaded flag keeps this to one load. Saving also
 * renders the live tile image and sets the app tile's count.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.ComponentModel;
using Clearer.Util;
using AppBuilder.Util;
using Clearer.Data;
using Microsoft.Phone.Tasks;
using System.Windows.Controls.Primitives;
using Coding4Fun.Phone.Controls;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;

namespace Clearer
{
    public partial class MainPage : PhoneApplicationPage
    {
        private const string DATA_FILENAME = "task list.xml";
        private const string SETTINGS_FILENAME = "settings.xml";
        private const string EMAIL = "feedback@todoapp.example";
        private const string GUID = "00000000-0000-0000-0000-000000000000";
        
        /// <summary>
        /// Static reference to the page, reassigned on every Loaded.
        /// </summary>
        public static MainPage self;
        private SettingsData SETTINGS_DATA;
        private bool firstLoad = true;
        /// <summary>
        /// True while onTapAppBar copies the list's current style into the colour, opacity and
        /// gradient controls. The change handlers return early while it is set, so syncing the
        /// controls neither recolours the list nor deletes its background image.
        /// </summary>
        private bool lockChanged;
        /// <summary>
        /// Set once the lists have been added to tasklist_listbox, so returning to this page does
        /// not add them again.
        /// </summary>
        private bool taskDataLoaded;
        
        public MainPage()
        {
            InitializeComponent();
            // Loaded fires each time the page is shown, including after coming back from the
            // tutorial, so initPage must handle being called more than once.
            this.Loaded += initPage;
        }

        void initPage(object sender, RoutedEventArgs args)
        {
            self = this;
            // Each list box gets a reference to the other before any data is loaded.
            tasklist_listbox.task_listbox = task_listbox;
            task_listbox.tasklist_listbox = tasklist_listbox;
            task_listbox.IsHitTestVisible = false;
            
            // The first Loaded only loads settings. If the user is new, loadSettings navigates
            // away without loading data, and the data is loaded on the next Loaded instead.
            if (firstLoad)
            {
                firstLoad = false;
                loadSettings();
                return;
            }

            if (!taskDataLoaded)
            {
                taskDataLoaded = true;
                loadData();
            }            
        }

        /// <summary>
        /// Back is handled in priority order: an open app bar is closed, then an open task list
        /// gets the key, and only after that is the page left. Each of the first two cancels the
        /// navigation and returns before anything is saved.
        /// </summary>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            if (appBarTapEventTrapper.Visibility == System.Windows.Visibility.Visible)
            {
                e.Cancel = true;
                hideAppBar();
                return;
            }
            
            // task_listbox takes taps only while a list is open, so this tells whether Back should
            // go to the list instead of leaving the page.
            if (task_listbox.IsHitTestVisible)
            {
                e.Cancel = true;
                task_listbox.onBackKey();
                return;
            }

            // In trial mode the user is offered a purchase. Choosing OK cancels leaving the page
            // and opens the marketplace page, but the data below is still saved in both cases.
            if (App.IsTrial)
            {
                MessageBoxResult result = MessageBox.Show("试用版只能保存1个列表。你想现在购买?", "有限的试用", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                {
                    e.Cancel = true;
                    MarketplaceDetailTask mdTask = new MarketplaceDetailTask();
                    mdTask.Show();
                }
            }
            
            saveData();
        }

        private void loadSettings()
        {
            // readXmlAsData returns null when the file is missing or cannot be read, so a missing
            // settings file is created here with default values.
            SETTINGS_DATA = FileIoUtil.readXmlAsData<SettingsData>(SETTINGS_FILENAME, new SettingsData());
            if (SETTINGS_DATA == null)
            {
                SETTINGS_DATA = new SettingsData();
                FileIoUtil.writeDataAsXml<SettingsData>(SETTINGS_FILENAME, SETTINGS_DATA, System.IO.FileMode.Create);
            }
            
            // The flag is cleared and written to disk before navigating, so the tutorial opens
            // automatically only once.
            if (SETTINGS_DATA.isFirstTimeUser)
            {
                SETTINGS_DATA.isFirstTimeUser = false;
                FileIoUtil.writeDataAsXml<SettingsData>(SETTINGS_FILENAME, SETTINGS_DATA, System.IO.FileMode.Create);
                NavigationUtil.goTo(this, "/Tutorial.xaml");
                return;
            }
            
            taskDataLoaded = true;
            loadData();
        }

        private void loadData()
        {
            List<TaskListData> data = new List<TaskListData>();
            
            // A null result means the file is missing or could not be deserialized, which loads
            // the sample lists below. An empty saved list is not null, so it shows no lists.
            data = FileIoUtil.readXmlAsData<List<TaskListData>>(DATA_FILENAME, data);
            if (data != null)
            {
                foreach (TaskListData taskListData in data)
                {
                    tasklist_listbox.addItem(taskListData);
                }
            }
            else
            {
                // Five sample lists with the same nine tasks, the last two already completed, so a
                // new user sees both open and completed tasks.
                TaskListData td1 = new TaskListData();
                td1.title = "这些都是列表";
                td1.taskDataList.Add(new TaskData { content = "这些都是任务" });
                td1.taskDataList.Add(new TaskData { content = "下拉添加" });
                td1.taskDataList.Add(new TaskData { content = "捏住添加" });
                td1.taskDataList.Add(new TaskData { content = "向左滑删除" });
                td1.taskDataList.Add(new TaskData { content = "向右滑完成" });
                td1.taskDataList.Add(new TaskData { content = "点击并按住重新排序" });
                td1.taskDataList.Add(new TaskData { content = "捏着关闭列表" });
                td1.taskDataList.Add(new TaskData { content = "向右滑未完成", isCompleted = true });
                td1.taskDataList.Add(new TaskData { content = "上拉清除完成", isCompleted = true });
                tasklist_listbox.addItem(td1);

                TaskListData td2 = new TaskListData();
                td2.title = "下拉添加";
                td2.taskDataList.Add(new TaskData { content = "这些都是任务" });
                td2.taskDataList.Add(new TaskData { content = "下拉添加" });
                td2.taskDataList.Add(new TaskData { content = "捏住添加" });
                td2.taskDataList.Add(new TaskData { content = "向左滑删除" });
                td2.taskDataList.Add(new TaskData { content = "向右滑完成" });
                td2.taskDataList.Add(new TaskData { content = "点击并按住重新排序" });
                td2.taskDataList.Add(new TaskData { content = "捏着关闭列表" });
                td2.taskDataList.Add(new TaskData { content = "向右滑未完成", isCompleted = true });
                td2.taskDataList.Add(new TaskData { content = "上拉清除完成", isCompleted = true });
                tasklist_listbox.addItem(td2);

                TaskListData td3 = new TaskListData();
                td3.title = "捏住添加";
                td3.taskDataList.Add(new TaskData { content = "这些都是任务" });
                td3.taskDataList.Add(new TaskData { content = "下拉添加" });
                td3.taskDataList.Add(new TaskData { content = "捏住添加" });
                td3.taskDataList.Add(new TaskData { content = "向左滑删除" });
                td3.taskDataList.Add(new TaskData { content = "向右滑完成" });
                td3.taskDataList.Add(new TaskData { content = "点击并按住重新排序" });
                td3.taskDataList.Add(new TaskData { content = "捏着关闭列表" });
                td3.taskDataList.Add(new TaskData { content = "向右滑未完成", isCompleted = true });
                td3.taskDataList.Add(new TaskData { content = "上拉清除完成", isCompleted = true });
                tasklist_listbox.addItem(td3);

                TaskListData td4 = new TaskListData();
                td4.title = "向左滑删除";
                td4.taskDataList.Add(new TaskData { content = "这些都是任务" });
                td4.taskDataList.Add(new TaskData { content = "下拉添加" });
                td4.taskDataList.Add(new TaskData { content = "捏住添加" });
                td4.taskDataList.Add(new TaskData { content = "向左滑删除" });
                td4.taskDataList.Add(new TaskData { content = "向右滑完成" });
                td4.taskDataList.Add(new TaskData { content = "点击并按住重新排序" });
                td4.taskDataList.Add(new TaskData { content = "捏着关闭列表" });
                td4.taskDataList.Add(new TaskData { content = "向右滑未完成", isCompleted = true });
                td4.taskDataList.Add(new TaskData { content = "上拉清除完成", isCompleted = true });
                tasklist_listbox.addItem(td4);

                TaskListData td5 = new TaskListData();
                td5.title = "点击并按住重新排序";
                td5.taskDataList.Add(new TaskData { content = "这些都是任务" });
                td5.taskDataList.Add(new TaskData { content = "下拉添加" });
                td5.taskDataList.Add(new TaskData { content = "捏住添加" });
                td5.taskDataList.Add(new TaskData { content = "向左滑删除" });
                td5.taskDataList.Add(new TaskData { content = "向右滑完成" });
                td5.taskDataList.Add(new TaskData { content = "点击并按住重新排序" });
                td5.taskDataList.Add(new TaskData { content = "捏着关闭列表" });
                td5.taskDataList.Add(new TaskData { content = "向右滑未完成", isCompleted = true });
                td5.taskDataList.Add(new TaskData { content = "上拉清除完成", isCompleted = true });
                tasklist_listbox.addItem(td5);
            }
        }

        /// <summary>
        /// Writes every list to DATA_FILENAME, replacing the whole file, and rebuilds the live
        /// tile. The four tile title and counter slots are cleared first because setTileTxt fills
        /// the first empty slot it finds.
        /// </summary>
        private void saveData()
        {
            tileTxt1.Text = "";
            tileTxt2.Text = "";
            tileTxt3.Text = "";
            tileTxt4.Text = "";
            tileTxtCounter1.Text = "";
            tileTxtCounter2.Text = "";
            tileTxtCounter3.Text = "";
            tileTxtCounter4.Text = "";
            int count = 0;

            List<TaskListData> data = new List<TaskListData>();
            for (int i = 0; i < tasklist_listbox.itemList.Count; i++)
            {
                // A trial version saves only the first list; the rest are left out of the file and
                // the tile.
                if (App.IsTrial && i > 0)
                {
                    break;
                }
                
                TaskList_ListBoxItem item = tasklist_listbox.itemList[i];
                // Each list item's Tag holds its TaskListData.
                TaskListData tld = item.Tag as TaskListData;

                // Counts tasks up to the first completed one. For tasks [open, open, done, open]
                // the count is 2.
                int openTaskCount = 0;
                foreach (TaskData td in tld.taskDataList)
                {
                    if (td.isCompleted)
                    {
                        break;
                    }

                    openTaskCount++;
                }

                // The title comes from the item's text box, not tld.title, so a title edited in
                // the list is what gets saved and shown on the tile.
                setTileTxt(item.text.Text, openTaskCount);
                // Sum of the open counts over all saved lists, passed to the app tile as its
                // count.
                count += openTaskCount;

                // A new TaskListData is built per list so the saved title is the displayed one;
                // the task list itself is shared with the item, not copied.
                data.Add(new TaskListData { title = item.text.Text, taskDataList = tld.taskDataList, colour = tld.colour, opacity = tld.opacity, imgFilename = tld.imgFilename, isColourBkgrd = tld.isColourBkgrd, isUsingGradient = tld.isUsingGradient });
            }
            FileIoUtil.writeDataAsXml<List<TaskListData>>(DATA_FILENAME, data, System.IO.FileMode.Create);

            // Tile images are written under /Shared/ShellContent, where the phone shell can read
            // them for a tile.
            string tileFilename = "/Shared/ShellContent/tile icon.png";
            {
                // Renders the tileImgSaver element, whose text blocks setTileTxt just filled, into
                // a bitmap that becomes the tile image.
                WriteableBitmap wb = new WriteableBitmap(tileImgSaver, null);
                FileIoUtil.writeWriteableBitmapAsPNG(wb, tileFilename);
                ShellTileUtil.updateAppTile("Clearer", null, count, "", tileFilename);
            }
        }
        
        /// <summary>
        /// Puts a list's title and open-task count into the first empty tile slot. Lists with no
        /// open tasks are skipped, and once all four slots are full any further lists are left off
        /// the tile.
        /// </summary>
        private void setTileTxt(string title, int count)
        {
            if (count > 0)
            {
                if (tileTxt1.Text == "")
                {
                    tileTxt1.Text = title;
                    tileTxtCounter1.Text = "" + count;
                }
                else if (tileTxt2.Text == "")
                {
                    tileTxt2.Text = title;
                    tileTxtCounter2.Text = "" + count;
                }
                else if (tileTxt3.Text == "")
                {
                    tileTxt3.Text = title;
                    tileTxtCounter3.Text = "" + count;
                }
                else if (tileTxt4.Text == "")
                {
                    tileTxt4.Text = title;
                    tileTxtCounter4.Text = "" + count;
                }
            }
        }
        
        public void showAppBarHint()
        {
            // Peeks the app bar 40 units higher than the resting position set by hideAppBarHint.
            AnimationUtil.translateY(appBar, 760, 100);
        }

        public void hideAppBarHint()
        {
            AnimationUtil.translateY(appBar, 800, 100);
        }

        public void hideAppBar()
        {
            // The buttons are collapsed only when the slide-down ends, so they stay visible while
            // the bar moves.
            AnimationUtil.translateY(appBar, 760, 200, (object s, EventArgs e) =>
            {
                appBarBtns.Visibility = System.Windows.Visibility.Collapsed;
            });
            // Removes the overlay that catches taps outside the bar and gives taps back to the
            // open task list.
            appBarTapEventTrapper.Visibility = System.Windows.Visibility.Collapsed;
            task_listbox.IsHitTestVisible = true;
        }

        /// <summary>
        /// A tap on the bar toggles it. Opening it blocks the task list, slides the bar up by its
        /// own height, and loads the open list's current style into the controls.
        /// </summary>
        private void onTapAppBar(object sender, GestureEventArgs e)
        {
            if (appBarTapEventTrapper.Visibility == System.Windows.Visibility.Visible)
            {
                hideAppBar();
                return;
            }

            task_listbox.IsHitTestVisible = false;
            // For an app bar 300 high this animates to 500, so its bottom edge meets the 800 line
            // it hides below.
            AnimationUtil.translateY(appBar, 800 - appBar.Height, 200);
            appBarTapEventTrapper.Visibility = System.Windows.Visibility.Visible;
            appBarBtns.Visibility = System.Windows.Visibility.Visible;

            Color c = task_listbox.colorPivot;
            double oV = task_listbox.opacityValue;
            bool b = task_listbox.isColourBkgrd;
            bool u = task_listbox.isUsingGradient;

            // Without this lock, setting colourSlider.Color would run onColourChanged, which
            // switches the list to a colour background and deletes its picture file.
            lockChanged = true;

            colourSlider.Color = c;
            // The list stores opacity from 0 to 1 and the slider runs from 0 to 100, so 0.75 shows
            // as 75.
            opacitySlider.Value = oV * 100;
            gradientChkBox.IsChecked = u;
            // The saved values are put back on the list and recoloured so that list and controls
            // agree.
            task_listbox.opacityValue = oV;
            task_listbox.colorPivot = c;
            task_listbox.isColourBkgrd = b;
            task_listbox.isUsingGradient = u;
            task_listbox.recolour();
            
            lockChanged = false;
        }

        private void onTapAppBarEventTrapper(object sender, GestureEventArgs e)
        {
            hideAppBar();
        }

        /// <summary>
        /// Choosing a colour makes the list use a colour background, so any picture file used as
        /// its background is deleted and the picture is cleared.
        /// </summary>
        private void onColourChanged(object sender, Color color)
        {
            if (lockChanged)
            {
                return;
            }   
            // The slider value is scaled back to 0–1, so 60 becomes 0.6.
            task_listbox.opacityValue = opacitySlider.Value / 100;
            task_listbox.colorPivot = color;
            task_listbox.isColourBkgrd = true;
            task_listbox.recolour();
            
            if (task_listbox.imgFilename != "")
            {
                FileIoUtil.deleteFile(task_listbox.imgFilename);
                task_listbox.imgFilename = "";
            }

            bkgrdImg.Source = null;
        }

        private void onOpacityValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (lockChanged)
            {
                return;
            }

            // Takes the colour from colourSlider as well, so list and picker stay in step.
            task_listbox.opacityValue = opacitySlider.Value / 100;
            task_listbox.colorPivot = colourSlider.Color;
            task_listbox.recolour();
        }

        private void onTapUsePicture(object sender, GestureEventArgs e)
        {
            PhotoChooserTask photoChooserTask = new PhotoChooserTask();
            photoChooserTask.ShowCamera = true;
            photoChooserTask.Completed += new EventHandler<PhotoResult>(photoChooserCallback);
            photoChooserTask.Show();
        }

        /// <summary>
        /// When the user picks or takes a photo, it is shown as the background and saved as a JPEG
        /// under a new unique name. The list then uses that picture instead of a colour.
        /// </summary>
        private void photoChooserCallback(object sender, PhotoResult ev)
        {
            if (ev.TaskResult == TaskResult.OK)
            {
                // Display the image
                BitmapImage bitmap = new BitmapImage();
                bitmap.SetSource(ev.ChosenPhoto);
                bkgrdImg.Opacity = 1;
                bkgrdImg.Source = bitmap;

                // The bitmap is made from the bkgrdImg element, so the saved JPEG holds the image
                // as that element shows it.
                WriteableBitmap wb = new WriteableBitmap(bkgrdImg, null);
                // The photo is drawn into wb by now, so its stream is no longer needed.
                ev.ChosenPhoto.Close();

                // Only one picture per list is kept: the earlier file is deleted before the new
                // one is saved.
                if (task_listbox.imgFilename != "")
                {
                    FileIoUtil.deleteFile(task_listbox.imgFilename);
                    task_listbox.imgFilename = "";
                }

                // A new GUID for each picture keeps file names from colliding. Files go in the
                // root of isolated storage.
                string filename = "/" + Guid.NewGuid().ToString() + ".jpg";

                FileIoUtil.writeWriteableBitmapAsJPG(wb, filename);
                task_listbox.imgFilename = filename;
                task_listbox.isColourBkgrd = false;
                task_listbox.recolour();
            }
        }

        /// <summary>
        /// Both gradient handlers skip changes made while onTapAppBar is syncing the checkbox.
        /// </summary>
        private void onUseGradientChecked(object sender, RoutedEventArgs e)
        {
            if (lockChanged)
            {
                return;
            }

            task_listbox.isUsingGradient = true;
            task_listbox.recolour();
        }

        private void onUseGradientUnchecked(object sender, RoutedEventArgs e)
        {
            if (lockChanged)
            {
                return;
            }   
            
            task_listbox.isUsingGradient = false;
            task_listbox.recolour();
        }

        private void onTapContactUs(object sender, GestureEventArgs e)
        {
            // Each button here bounces with the same settings before opening its phone task.
            AnimationUtil.bounce(contactBtn, 4, 350);
            EmailComposeTask emt = new EmailComposeTask();
            emt.Subject = "";
            emt.Body = "";
            emt.To = EMAIL;
            emt.Show();
        }

        private void onTapRateUs(object sender, GestureEventArgs e)
        {
            AnimationUtil.bounce(rateBtn, 4, 350);
            MarketplaceReviewTask mrTask = new MarketplaceReviewTask();
            mrTask.Show();
        }

        private void onTapShare(object sender, GestureEventArgs e)
        {
            AnimationUtil.bounce(shareBtn, 4, 350);
            SmsComposeTask smsTask = new SmsComposeTask();
            // The share message links to the app's store page by its app id.
            string link = "http://windowsphone.com/s?appid=" + GUID;
            smsTask.To = "";
            smsTask.Body = "Hey, check out this super cool todo app! \n\n" + link;
            smsTask.Show();
        }

        private void onTapHelp(object sender, GestureEventArgs e)
        {
            AnimationUtil.bounce(helpBtn, 4, 350);
            NavigationUtil.goTo(this, "/Tutorial.xaml");
        }
    }
}
