/*
 * Builds a checklist of files and folders found from a Borland project file or a directory, then
 * deletes the checked entries once the user confirms. Every way in goes through TryOpen,
 * OpenProject or OpenDirectory. These call the AddXxxToList helpers, and all of them end in
 * AddFileToList, which uses PathTable to drop duplicate paths. A whole folder is listed as its
 * path plus separator plus "*.*", and DoClear deletes such an entry recursively. Options and
 * ApplicationSts are loaded in the constructor and saved in Dispose. With "/a" as the second
 * command-line argument, the form cleans without asking and then closes itself.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Borland.Delphi;
using BorlandProjectSettings;
using Options;
using Visibles;
using Invisibles;
using Confirm;
using TD.SandBar;

namespace Main
{
	[Borland.Delphi.TUnitName("Main")]
	public class TFormMain : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container Components;
		private System.Windows.Forms.ListView ListFile;
		private Visibles.TBorderExtender BorderExtender;
		private System.Windows.Forms.StatusBarPanel StatusBarPanelAppData;
		private System.Windows.Forms.OpenFileDialog DialogOpenFile;
		private System.Windows.Forms.StatusBarPanel StatusBarPanelFilters;
		private Invisibles.TExceptionHandler ExceptionHandler;
		private Options.TOptions Options;
		private Options.TApplicationSts ApplicationSts;
		private System.Windows.Forms.Panel Panel;
		private System.Windows.Forms.TextBox TextFilters;
		private TD.SandBar.SandBarManager SandBarManager;
		private TD.SandBar.ToolBarContainer leftSandBarDock;
		private TD.SandBar.ToolBarContainer rightSandBarDock;
		private TD.SandBar.ToolBarContainer bottomSandBarDock;
		private TD.SandBar.ToolBarContainer topSandBarDock;
		private TD.SandBar.MenuBar MenuBar;
		private TD.SandBar.MenuBarItem ItemFile;
		private TD.SandBar.MenuButtonItem ItemOpenProject;
		private TD.SandBar.MenuButtonItem ItemOpenDirectory;
		private TD.SandBar.MenuButtonItem ItemReset;
		private TD.SandBar.MenuButtonItem ItemClear;
		private TD.SandBar.MenuButtonItem ItemExit;
		private TD.SandBar.MenuBarItem ItemMore;
		private System.Windows.Forms.StatusBar StatusBar;
		private TD.SandBar.MenuButtonItem ItemLoadOptions;
		private System.Windows.Forms.CheckBox CheckAppDataClear;
		private TD.SandBar.MenuButtonItem ItemAbout;
		private System.Windows.Forms.FolderBrowserDialog DialogFolder;
		/// <summary>
		/// Holds the upper-cased text of every ListFile entry as a key, with null values, so the
		/// same path in different case is listed once. Any code that removes list items must remove
		/// the matching keys too.
		/// </summary>
		private Hashtable PathTable;
		/// <summary>
		/// Created once in the constructor, reused for every Clear, and freed in Dispose.
		/// </summary>
		private Confirm.TFormConfirm FormConfirm;
		/// <summary>
		/// Lays out the controls and wires their events. DialogFolder, FormConfirm and PathTable
		/// are not created here, so the constructor creates them before any of them is used.
		/// </summary>
		private void  InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(TFormMain));
			this.BorderExtender = new Visibles.TBorderExtender();
			this.Panel = new System.Windows.Forms.Panel();
			this.ListFile = new System.Windows.Forms.ListView();
			this.TextFilters = new System.Windows.Forms.TextBox();
			this.leftSandBarDock = new TD.SandBar.ToolBarContainer();
			this.SandBarManager = new TD.SandBar.SandBarManager();
			this.bottomSandBarDock = new TD.SandBar.ToolBarContainer();
			this.rightSandBarDock = new TD.SandBar.ToolBarContainer();
			this.topSandBarDock = new TD.SandBar.ToolBarContainer();
			this.MenuBar = new TD.SandBar.MenuBar();
			this.ItemFile = new TD.SandBar.MenuBarItem();
			this.ItemOpenProject = new TD.SandBar.MenuButtonItem();
			this.ItemOpenDirectory = new TD.SandBar.MenuButtonItem();
			this.ItemReset = new TD.SandBar.MenuButtonItem();
			this.ItemClear = new TD.SandBar.MenuButtonItem();
			this.ItemExit = new TD.SandBar.MenuButtonItem();
			this.ItemMore = new TD.SandBar.MenuBarItem();
			this.ItemLoadOptions = new TD.SandBar.MenuButtonItem();
			this.ItemAbout = new TD.SandBar.MenuButtonItem();
			this.StatusBar = new System.Windows.Forms.StatusBar();
			this.StatusBarPanelAppData = new System.Windows.Forms.StatusBarPanel();
			this.StatusBarPanelFilters = new System.Windows.Forms.StatusBarPanel();
			this.CheckAppDataClear = new System.Windows.Forms.CheckBox();
			this.DialogOpenFile = new System.Windows.Forms.OpenFileDialog();
			this.ExceptionHandler = new Invisibles.TExceptionHandler();
			this.Panel.SuspendLayout();
			this.topSandBarDock.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.StatusBarPanelAppData)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StatusBarPanelFilters)).BeginInit();
			this.SuspendLayout();
			// 
			// Panel
			// 
			this.BorderExtender.SetBorder3DStyle(this.Panel, System.Windows.Forms.Border3DStyle.SunkenOuter);
			this.Panel.Controls.Add(this.ListFile);
			this.Panel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Panel.Location = new System.Drawing.Point(0, 24);
			this.Panel.Name = "Panel";
			this.Panel.Size = new System.Drawing.Size(488, 287);
			this.Panel.TabIndex = 6;
			// 
			// ListFile
			// 
			this.ListFile.AllowDrop = true;
			this.ListFile.BackColor = System.Drawing.SystemColors.Control;
			this.BorderExtender.SetBorder3DStyle(this.ListFile, System.Windows.Forms.Border3DStyle.Adjust);
			this.ListFile.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.ListFile.CheckBoxes = true;
			this.ListFile.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ListFile.Location = new System.Drawing.Point(0, 0);
			this.ListFile.Name = "ListFile";
			this.ListFile.Size = new System.Drawing.Size(488, 287);
			this.ListFile.TabIndex = 0;
			this.ListFile.View = System.Windows.Forms.View.List;
			this.ListFile.DragDrop += new System.Windows.Forms.DragEventHandler(this.ListFile_DragDrop);
			this.ListFile.DragEnter += new System.Windows.Forms.DragEventHandler(this.ListFile_DragEnter);
			// 
			// TextFilters
			// 
			this.TextFilters.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			this.TextFilters.AutoSize = false;
			this.BorderExtender.SetBorder3DStyle(this.TextFilters, System.Windows.Forms.Border3DStyle.Adjust);
			this.TextFilters.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.TextFilters.Location = new System.Drawing.Point(136, 314);
			this.TextFilters.Name = "TextFilters";
			this.TextFilters.Size = new System.Drawing.Size(332, 18);
			this.TextFilters.TabIndex = 12;
			this.TextFilters.Text = "";
			// 
			// leftSandBarDock
			// 
			this.BorderExtender.SetBorder3DStyle(this.leftSandBarDock, System.Windows.Forms.Border3DStyle.Adjust);
			this.leftSandBarDock.Dock = System.Windows.Forms.DockStyle.Left;
			this.leftSandBarDock.Location = new System.Drawing.Point(0, 24);
			this.leftSandBarDock.Manager = this.SandBarManager;
			this.leftSandBarDock.Name = "leftSandBarDock";
			this.leftSandBarDock.Size = new System.Drawing.Size(0, 287);
			this.leftSandBarDock.TabIndex = 13;
			// 
			// SandBarManager
			// 
			this.SandBarManager.BottomContainer = this.bottomSandBarDock;
			this.SandBarManager.LeftContainer = this.leftSandBarDock;
			this.SandBarManager.OwnerForm = this;
			this.SandBarManager.Renderer = new TD.SandBar.Office2002Renderer();
			this.SandBarManager.RightContainer = this.rightSandBarDock;
			this.SandBarManager.TopContainer = this.topSandBarDock;
			// 
			// bottomSandBarDock
			// 
			this.BorderExtender.SetBorder3DStyle(this.bottomSandBarDock, System.Windows.Forms.Border3DStyle.Adjust);
			this.bottomSandBarDock.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.bottomSandBarDock.Location = new System.Drawing.Point(0, 311);
			this.bottomSandBarDock.Manager = this.SandBarManager;
			this.bottomSandBarDock.Name = "bottomSandBarDock";
			this.bottomSandBarDock.Size = new System.Drawing.Size(488, 0);
			this.bottomSandBarDock.TabIndex = 15;
			// 
			// rightSandBarDock
			// 
			this.BorderExtender.SetBorder3DStyle(this.rightSandBarDock, System.Windows.Forms.Border3DStyle.Adjust);
			this.rightSandBarDock.Dock = System.Windows.Forms.DockStyle.Right;
			this.rightSandBarDock.Location = new System.Drawing.Point(488, 24);
			this.rightSandBarDock.Manager = this.SandBarManager;
			this.rightSandBarDock.Name = "rightSandBarDock";
			this.rightSandBarDock.Size = new System.Drawing.Size(0, 287);
			this.rightSandBarDock.TabIndex = 14;
			// 
			// topSandBarDock
			// 
			this.BorderExtender.SetBorder3DStyle(this.topSandBarDock, System.Windows.Forms.Border3DStyle.Adjust);
			this.topSandBarDock.Controls.Add(this.MenuBar);
			this.topSandBarDock.Dock = System.Windows.Forms.DockStyle.Top;
			this.topSandBarDock.Location = new System.Drawing.Point(0, 0);
			this.topSandBarDock.Manager = this.SandBarManager;
			this.topSandBarDock.Name = "topSandBarDock";
			this.topSandBarDock.Size = new System.Drawing.Size(488, 24);
			this.topSandBarDock.TabIndex = 16;
			// 
			// MenuBar
			// 
			this.BorderExtender.SetBorder3DStyle(this.MenuBar, System.Windows.Forms.Border3DStyle.Adjust);
			this.MenuBar.Buttons.AddRange(new TD.SandBar.ToolbarItemBase[] {
																			   this.ItemFile,
																			   this.ItemMore});
			this.MenuBar.Guid = new System.Guid("af8dd691-d17b-4f58-9715-c0edd8143ba0");
			this.MenuBar.Location = new System.Drawing.Point(2, 0);
			this.MenuBar.Movable = false;
			this.MenuBar.Name = "MenuBar";
			this.MenuBar.Size = new System.Drawing.Size(486, 24);
			this.MenuBar.TabIndex = 0;
			// 
			// ItemFile
			// 
			this.ItemFile.MenuItems.AddRange(new TD.SandBar.MenuButtonItem[] {
																				 this.ItemOpenProject,
																				 this.ItemOpenDirectory,
																				 this.ItemReset,
																				 this.ItemClear,
																				 this.ItemExit});
			this.ItemFile.Text = "&File";
			this.ItemFile.BeforePopup += new TD.SandBar.MenuItemBase.BeforePopupEventHandler(this.ItemFile_BeforePopup);
			// 
			// ItemOpenProject
			// 
			this.ItemOpenProject.Image = (System.Drawing.Image)(resources.GetObject("ItemOpenProject.Image"));
			this.ItemOpenProject.Text = "&Open BDS Project...";
			this.ItemOpenProject.Activate += new System.EventHandler(this.ItemOpenProject_Activate);
			// 
			// ItemOpenDirectory
			// 
			this.ItemOpenDirectory.Image = (System.Drawing.Image)(resources.GetObject("ItemOpenDirectory.Image"));
			this.ItemOpenDirectory.Text = "Open &Directory...";
			this.ItemOpenDirectory.Activate += new System.EventHandler(this.ItemOpenDirectory_Activate);
			// 
			// ItemReset
			// 
			this.ItemReset.Image = (System.Drawing.Image)(resources.GetObject("ItemReset.Image"));
			this.ItemReset.Text = "&Reset List";
			this.ItemReset.Activate += new System.EventHandler(this.ItemReset_Activate);
			// 
			// ItemClear
			// 
			this.ItemClear.BeginGroup = true;
			this.ItemClear.Image = (System.Drawing.Image)(resources.GetObject("ItemClear.Image"));
			this.ItemClear.Text = "&Clear...";
			this.ItemClear.Activate += new System.EventHandler(this.ItemClear_Activate);
			// 
			// ItemExit
			// 
			this.ItemExit.BeginGroup = true;
			this.ItemExit.Image = (System.Drawing.Image)(resources.GetObject("ItemExit.Image"));
			this.ItemExit.Text = "&Exit";
			this.ItemExit.Activate += new System.EventHandler(this.ItemExit_Activate);
			// 
			// ItemMore
			// 
			this.ItemMore.MenuItems.AddRange(new TD.SandBar.MenuButtonItem[] {
																				 this.ItemLoadOptions,
																				 this.ItemAbout});
			this.ItemMore.Text = "&More";
			// 
			// ItemLoadOptions
			// 
			this.ItemLoadOptions.Image = (System.Drawing.Image)(resources.GetObject("ItemLoadOptions.Image"));
			this.ItemLoadOptions.Text = "&Reload Options";
			this.ItemLoadOptions.Activate += new System.EventHandler(this.ItemLoadOptions_Activate);
			// 
			// ItemAbout
			// 
			this.ItemAbout.BeginGroup = true;
			this.ItemAbout.Image = (System.Drawing.Image)(resources.GetObject("ItemAbout.Image"));
			this.ItemAbout.Text = "&About...";
			this.ItemAbout.Activate += new System.EventHandler(this.ItemAbout_Activate);
			// 
			// StatusBar
			// 
			this.BorderExtender.SetBorder3DStyle(this.StatusBar, System.Windows.Forms.Border3DStyle.Adjust);
			this.StatusBar.Location = new System.Drawing.Point(0, 311);
			this.StatusBar.Name = "StatusBar";
			this.StatusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						 this.StatusBarPanelAppData,
																						 this.StatusBarPanelFilters});
			this.StatusBar.ShowPanels = true;
			this.StatusBar.Size = new System.Drawing.Size(488, 22);
			this.StatusBar.TabIndex = 17;
			this.StatusBar.Text = "Filters";
			// 
			// StatusBarPanelAppData
			// 
			this.StatusBarPanelAppData.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.None;
			this.StatusBarPanelAppData.Text = "AppData Clear";
			// 
			// StatusBarPanelFilters
			// 
			this.StatusBarPanelFilters.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.None;
			this.StatusBarPanelFilters.Text = "Filters";
			// 
			// CheckAppDataClear
			// 
			this.CheckAppDataClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.BorderExtender.SetBorder3DStyle(this.CheckAppDataClear, System.Windows.Forms.Border3DStyle.Adjust);
			this.CheckAppDataClear.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.CheckAppDataClear.Location = new System.Drawing.Point(76, 318);
			this.CheckAppDataClear.Name = "CheckAppDataClear";
			this.CheckAppDataClear.Size = new System.Drawing.Size(12, 12);
			this.CheckAppDataClear.TabIndex = 18;
			this.CheckAppDataClear.Click += new System.EventHandler(this.CheckAppDataClear_Click);
			// 
			// DialogOpenFile
			// 
			this.DialogOpenFile.AddExtension = false;
			// 
			// ExceptionHandler
			// 
			this.ExceptionHandler.ExitOnError = false;
			this.ExceptionHandler.SimpleMessageBox = false;
			// 
			// TFormMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(488, 333);
			this.Controls.Add(this.CheckAppDataClear);
			this.Controls.Add(this.TextFilters);
			this.Controls.Add(this.Panel);
			this.Controls.Add(this.leftSandBarDock);
			this.Controls.Add(this.rightSandBarDock);
			this.Controls.Add(this.bottomSandBarDock);
			this.Controls.Add(this.topSandBarDock);
			this.Controls.Add(this.StatusBar);
			this.Icon = resources.GetObject("$this.Icon") as System.Drawing.Icon;
			this.Name = "TFormMain";
			this.Panel.ResumeLayout(false);
			this.topSandBarDock.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.StatusBarPanelAppData)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.StatusBarPanelFilters)).EndInit();
			this.ResumeLayout(false);
		}
		
		private void ItemOpenProject_Activate(object sender, System.EventArgs e)
		{
			this.DialogOpenFile.Title = "Open Project";
			this.DialogOpenFile.Filter = "BDS Project File (*.bdsproj)|*.bdsproj|Any File (*.*)|*.*";
			
			if (this.DialogOpenFile.ShowDialog() == System.Windows.Forms.DialogResult.OK) 
				this.OpenProject(this.DialogOpenFile.FileName);
		}
		
		private void ItemOpenDirectory_Activate(object sender, System.EventArgs e)
		{
			if (this.DialogFolder.ShowDialog() == System.Windows.Forms.DialogResult.OK) 
				this.OpenDirectory(this.DialogFolder.SelectedPath);
		}
		
		private void ItemExit_Activate(object sender, System.EventArgs e)
		{
			this.Close();
		}
		
		private void ItemClear_Activate(object sender, System.EventArgs e)
		{
			// Nothing is deleted unless the confirmation form returns OK.
			if (this.FormConfirm.ShowDialog() == System.Windows.Forms.DialogResult.OK) 
				this.DoClear();
		}
		
		private void ItemFile_BeforePopup(object sender, TD.SandBar.MenuPopupEventArgs e)
		{
			// Worked out again each time the File menu opens, so Reset and Clear are available
			// only while the list has entries.
			this.ItemReset.Enabled = this.ListFile.Items.Count > 0;
			this.ItemClear.Enabled = this.ItemReset.Enabled;
		}
		
		private void ItemReset_Activate(object sender, System.EventArgs e)
		{
			// The list and PathTable are cleared together. If PathTable kept its keys, opening the
			// same folder again would add nothing.
			this.ListFile.Items.Clear();
			this.PathTable.Clear();
		}
		
		private void ItemAbout_Activate(object sender, System.EventArgs e)
		{
			// A new About form is made for each showing and freed after its modal dialog closes.
			About.TFormAbout FormAbout = new About.TFormAbout();
		
			FormAbout.ShowDialog();
			Borland.Delphi.TObjectHelper.Free(FormAbout);
		}
		
		private void ItemLoadOptions_Activate(object sender, System.EventArgs e)
		{
			// Reloading overwrites the filter text box with the stored filters, so any text typed
			// but not yet saved is lost.
			this.Options = TOptions.Load(TOptions.MetaTOptions.Instance);
			// The AppDataClear option only enables the check box; it does not check it.
			this.CheckAppDataClear.Enabled = this.Options.AppDataClear;
			this.TextFilters.Text = this.Options.Filters;
		}
		
		private void CheckAppDataClear_Click(object sender, System.EventArgs e)
		{
			// Only entries whose Tag is set, which are the AppData folders added with IsMarked,
			// follow the check box. OpenProject and OpenDirectory uncheck the box and call this
			// with nulls to reset those entries.
			foreach (System.Windows.Forms.ListViewItem Item in this.ListFile.Items)
			    {
				if (Item.Tag != null) 
					Item.Checked = this.CheckAppDataClear.Checked;
			    }
		}
		
		private void ListFile_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			try
			    {
				string[] DropList;
			
			    // Only the first dropped path is opened. Any exception, including one from
			    // scanning, is swallowed, so a bad drop changes nothing more.
			    DropList = e.Data.GetData(System.Windows.Forms.DataFormats.FileDrop) as string[];
			
				if (DropList != null && DropList.Length > 0) 
					this.TryOpen(DropList[0], false);
			    }
			catch (System.Exception)
			    {
			    }
		}
		
		private void ListFile_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Every drag is accepted as a copy; DragDrop decides what to do with the data.
			e.Effect = System.Windows.Forms.DragDropEffects.Copy;
		}
		
		/// <summary>
		/// Settings are saved only on an explicit dispose. The filter text and window size are
		/// written back before the owned dialogs and components are freed.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (Disposing)
			    {
				this.Options.Filters = this.TextFilters.Text;
				this.Options.Store();
			
				this.ApplicationSts.MainFormSize = this.Size;
				this.ApplicationSts.Store();
			
				Borland.Delphi.TObjectHelper.Free(this.FormConfirm);
				Borland.Delphi.TObjectHelper.Free(this.DialogFolder);
			
				if (this.Components != null) 
					this.Components.Dispose();
			}
			
			base.Dispose(Disposing);
		}
		
		/// <summary>
		/// Attached only in "/a" mode. It closes the form at the first idle moment after the
		/// automatic clean, so the program ends without user input.
		/// </summary>
		private void IdleHandler(object Sender, System.EventArgs e)
		{
			this.Close();
		}
		
		/// <summary>
		/// Tried in order: an existing file with a ".bdsproj" extension in any case opens as a
		/// project; an existing directory opens as a directory; otherwise the path's parent folder
		/// is opened if it exists, so "C:\src\a.txt" opens "C:\src". AutoClean deletes the checked
		/// entries without confirmation.
		/// </summary>
		private void TryOpen(string Path, bool AutoClean = false)
		{
			if (System.IO.File.Exists(Path) && System.String.CompareOrdinal(System.IO.Path.GetExtension(Path).ToLower(), ".bdsproj") == 0) 
				this.OpenProject(Path);
			else     if (System.IO.Directory.Exists(Path)) 
				this.OpenDirectory(Path);
			else     if (System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(Path))) 
				this.OpenDirectory(System.IO.Path.GetDirectoryName(Path));
			
			if (AutoClean) 
				this.DoClear();
		}
		
		private void OpenProject(string ProjectPath)
		{
			System.String[] ProjectFiles;
		    
		
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			this.ListFile.BeginUpdate();
		
		try
		    {
		        // The current text box contents are copied into Options before the scan, which
		        // reads Options.FilterArray.
		        this.Options.Filters = this.TextFilters.Text;
		        this.CheckAppDataClear.Checked = false;
		        this.CheckAppDataClear_Click(null, null);
		
		        // The project folder is scanned fully, including recursion and known folders. Each
		        // project source file's folder gets only its matching files and known folders,
		        // with no recursion.
		        this.AddFilesToList(System.IO.Path.GetDirectoryName(ProjectPath), true);
		        this.AddDirectoriesToListFrom(System.IO.Path.GetDirectoryName(ProjectPath), true);
		        this.AddKnownDirectoriesToList(System.IO.Path.GetDirectoryName(ProjectPath), true);
		
		        this.GetProjectFiles(ProjectPath, out ProjectFiles);
		foreach (System.String Target in ProjectFiles)
		        {
		            this.AddFilesToList(System.IO.Path.GetDirectoryName(Target), true);
		            this.AddKnownDirectoriesToList(System.IO.Path.GetDirectoryName(Target), true);
		        }
		
		        if (this.Options.AppDataClear) 
		        {
		            // AppData folders start unchecked, because the box was just cleared, and are
		            // marked so that the check box can toggle them later.
		            this.GetProjectAppDataPaths(ProjectPath, out ProjectFiles);
		            this.AddDirectoriesToList(ProjectFiles, this.CheckAppDataClear.Checked, true);
		        }
		    }
		finally
		    {
		        this.ListFile.EndUpdate();
		        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
		        ProjectFiles = null;
		    }
		}
		
		private void OpenDirectory(string Path)
		{
			this.ListFile.BeginUpdate();
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
		
		try
		    {
		        this.Options.Filters = this.TextFilters.Text;
		        this.CheckAppDataClear.Checked = false;
		        this.CheckAppDataClear_Click(null, null);
		
		        this.AddFilesToList(Path, true);
		        this.AddDirectoriesToListFrom(Path, true);
		    }
		finally
		    {
		        this.ListFile.EndUpdate();
		        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
		    }
		}
		
		private void DoClear()
		{
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			this.ListFile.BeginUpdate();
		
		try
		    {
		        // Walks backwards so RemoveAt(i) never shifts an index still to be visited. A
		        // folder's contents, listed after the folder itself, are also reached before the
		        // folder.
		        for (int i = this.ListFile.Items.Count - 1; i >= 0; --i)
		            {
		                if (this.ListFile.Items[i].Checked) 
		                {
		                    string FileName = this.ListFile.Items[i].Text;
		
		                    if (FileName.EndsWith(System.IO.Path.DirectorySeparatorChar + "*.*")) 
		                    	{
		                        try
		                            {
		                                // Removes the separator plus "*.*" suffix (4 characters)
		                                // to get the folder, then deletes it with everything in
		                                // it. If the delete fails, the entry and its PathTable key
		                                // stay.
		                                System.IO.Directory.Delete(FileName.Substring(0, FileName.Length - (System.IO.Path.DirectorySeparatorChar + "*.*").Length), true);
		
		                                this.PathTable.Remove(this.ListFile.Items[i].Text.ToUpper());
		                                this.ListFile.Items.RemoveAt(i);
		                            }
		                        catch (System.Exception)
		                            {
		                            }
		                    } 
		                    else
		                    {
		                        try
		                            {
		                                // With no filters, subfolders are listed as plain paths
		                                // too. Such a folder goes once its checked entries are gone.
		                                if (System.IO.Directory.Exists(FileName))
		                                    System.IO.Directory.Delete(FileName);
		                                else
		                                    System.IO.File.Delete(FileName);
		
		                                // Keys are stored upper-cased, so the text is upper-cased
		                                // again to find the matching key.
		                                this.PathTable.Remove(this.ListFile.Items[i].Text.ToUpper());
		                                this.ListFile.Items.RemoveAt(i);
		                            }
		                        catch (System.Exception)
		                            {
		                            }
		                    }
		                }
		            }
		    }
		finally
		    {
		        this.ListFile.EndUpdate();
		        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
		    }
		}
		
		/// <summary>
		/// Keeps only FileList entries that have a file name and no container id, each made
		/// absolute with the project folder as prefix. The array is sized for all entries and then
		/// cut down, so 5 entries with 3 kept gives length 3; a null FileList gives an empty array.
		/// </summary>
		private void GetProjectFiles(string ProjectPath, out string[] ProjectFiles)
		{
			ProjectFiles = null;
		
			BorlandProjectSettings.TBorlandProject BorlandProject;
			
			try
			    {
			        BorlandProject = Commons.TSettingsObject.LoadFrom(BorlandProjectSettings.TBorlandProject.MetaTBorlandProject.Instance, ProjectPath) as BorlandProjectSettings.TBorlandProject;
			
				ProjectPath = System.IO.Path.GetDirectoryName(ProjectPath) + System.IO.Path.DirectorySeparatorChar;
			
				TFileInfo[] FileList = BorlandProject.DelphiDotNet.FileList;
			    string[] List = new string[FileList != null ? FileList.Length : 0];
			
				int NoL = 0;
				if (FileList != null)
			foreach (TFileInfo Item in FileList)
			   {
			        if (System.String.CompareOrdinal(Item.FileName, "") != 0 && System.String.CompareOrdinal(Item.ContainerId, "") == 0) 
			            {
			            List[NoL] = ProjectPath + Item.FileName;
			            ++NoL;
			        }
			}
			          System.Array.Resize(ref List, NoL);
			        ProjectFiles = List;
			    }
			finally
			    {
			        BorlandProject = null;
			    }
		}
		
		/// <summary>
		/// Tries one folder under the local AppData root and one under the roaming root. NoD
		/// advances only for a non-empty result, so a miss is overwritten or trimmed away: if only
		/// the roaming lookup succeeds, the result has length 1.
		/// </summary>
		private void GetProjectAppDataPaths(string ProjectPath, out string[] DataPaths)
		{
			const int NoP = 2;
		
			string[] Paths = new string[NoP];
			string Target = System.IO.Path.GetFileNameWithoutExtension(ProjectPath);
			int NoD = 0;
		
			// Application paths end in company, product and version folders, so removing three
			// levels leaves the AppData root itself.
			Paths[NoD] = GetAppDataPath(RemovePathTail(System.Windows.Forms.Application.LocalUserAppDataPath, 3), Target);
		if (System.String.CompareOrdinal(Paths[NoD], "") != 0) 
		             NoD++;
		
			Paths[NoD] = GetAppDataPath(RemovePathTail(System.Windows.Forms.Application.UserAppDataPath, 3), Target);
		if (System.String.CompareOrdinal(Paths[NoD], "") != 0) 
		             NoD++;
		
			System.Array.Resize(ref Paths, NoD);
			DataPaths = Paths;
		}
		
		/// <summary>
		/// Recurses through every subfolder. A known folder is listed once as a whole "*.*" entry
		/// and not entered; any other folder has its own files listed and is then walked in turn.
		/// </summary>
		private void AddDirectoriesToListFrom(string Path, bool IsChecked)
		{
			foreach (string Target in System.IO.Directory.GetDirectories(Path))
			    {
			    if (this.Options.IsKnownDirectory(Target)) 
			        this.AddDirectoryToList(Target, IsChecked, false);
			    else
			        {
			        this.AddFilesToList(Target, IsChecked);
			        this.AddDirectoriesToListFrom(Target, IsChecked);
			        }
			}
		}
		
		private void AddFilesToList(string Path, bool IsChecked)
		{
			if (System.String.CompareOrdinal(Path, "") != 0) 
			    {
				// Each pattern is searched separately, so an entry that matches two patterns is
				// dropped the second time by AddFileToList. The search returns subfolders too, so
				// folders that match, or all folders when there are no filters, are listed as
				// plain paths.
				if (this.Options.FilterArray != null && this.Options.FilterArray.Length > 0) 
			        {
					foreach (string Filter in this.Options.FilterArray)
			            {
					foreach (string Target in System.IO.Directory.GetFileSystemEntries(Path, Filter))
			                this.AddFileToList(Target, IsChecked, false);
			            }
				}
			    else
			        {
					foreach (string Target in System.IO.Directory.GetFileSystemEntries(Path))
			            this.AddFileToList(Target, IsChecked, false);
			    }
			}
		}
		
		/// <summary>
		/// Case is ignored when checking for duplicates, so "C:\A.txt" and "c:\a.TXT" give one
		/// entry. Tag byte 1 marks the entry for CheckAppDataClear_Click.
		/// </summary>
		private void AddFileToList(string Path, bool IsChecked, bool IsMarked)
		{
			if (!this.PathTable.ContainsKey(Path.ToUpper())) 
			    {
			    this.PathTable.Add(Path.ToUpper(), null);
			
			    System.Windows.Forms.ListViewItem Item = this.ListFile.Items.Add(Path);
			
			    Item.Checked = IsChecked;
			
			    if (IsMarked) 
			        Item.Tag = (byte) 1;
			}
		}
		
		private void AddDirectoryToList(string Path, bool IsChecked, bool IsMarked)
		{
			// Folders that do not exist are skipped. The "*.*" suffix is what DoClear looks for
			// before deleting recursively.
			if (System.IO.Directory.Exists(Path)) 
			    this.AddFileToList(Path + System.IO.Path.DirectorySeparatorChar + "*.*", IsChecked, IsMarked);
		}
		
		private void AddDirectoriesToList(string[] Paths, bool IsChecked, bool IsMarked)
		{
		foreach (string Target in Paths)
		    	this.AddDirectoryToList(Target, IsChecked, IsMarked);
		}
		
		private void AddKnownDirectoriesToList(string Path, bool IsChecked)
		{
			if (this.Options.KnownDirectoryArray != null)
			foreach (string Target in this.Options.KnownDirectoryArray)
			    this.AddDirectoryToList(Path + System.IO.Path.DirectorySeparatorChar + Target, IsChecked, false);
		}

		/// <summary>
		/// PathTable and Options must exist before TryOpen runs, because the scan uses both.
		/// Args[0] is the program itself, Args[1] the target and Args[2] the optional "/a".
		/// </summary>
		public TFormMain() :
			base()
		{
			this.InitializeComponent();
		
			this.Text = Application.ProductName;
			this.DockPadding.All = 0;
			this.TextFilters.BackColor = this.BorderExtender.TweakColor(this.TextFilters.BackColor, -20);
			this.ListFile.BackColor = this.BorderExtender.TweakColor(this.ListFile.BackColor, 10);
		
			this.DialogFolder = new System.Windows.Forms.FolderBrowserDialog();
			this.DialogFolder.SelectedPath = Environment.CurrentDirectory;
			this.DialogOpenFile.InitialDirectory = Environment.CurrentDirectory;
			this.FormConfirm = new Confirm.TFormConfirm();
			this.PathTable = new System.Collections.Hashtable();
		
			this.ApplicationSts = TApplicationSts.Load(TApplicationSts.MetaTApplicationSts.Instance);
			this.Size = this.ApplicationSts.MainFormSize;
		
			this.Options = TOptions.Load(TOptions.MetaTOptions.Instance);
			this.CheckAppDataClear.Enabled = this.Options.AppDataClear;
			this.TextFilters.Text = this.Options.Filters;
		
			System.String[] Args = System.Environment.GetCommandLineArgs();
		
			if (Args.Length > 2 && Args[2].CompareTo("/a") == 0) 
			    {
				this.TryOpen(Args[1], true);
		        Application.Idle += new EventHandler(this.IdleHandler);
			}
			else     if (Args.Length > 1) 
			    this.TryOpen(Args[1], false);
		}
		
		/// <summary>
		/// Cuts at the last separator TailN times, so "A\B\C\D" with 3 gives "A". If there are
		/// fewer separators, LastIndexOf returns -1 and Substring throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		private static string RemovePathTail(string S, int TailN)
		{
			string Result = S;
			
			for (int i = 0; i < TailN; i++)
			    Result = Result.Substring(0, Result.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
		
			return Result;
		}
		
		/// <summary>
		/// For each folder under Path, a child whose name starts with Target is taken first. If
		/// there is none, spaces are stripped, and the search starts after the stripped parent
		/// length, so only the child's own name is matched. With Target "MyApp", the child "X\V\My
		/// App 2" becomes "X\V\MyApp2" and matches. If no folder matches, the result is "".
		/// </summary>
		private static string GetAppDataPath(string Path, string Target)
		{
			string Result = "";
		
		foreach (string AppPath in System.IO.Directory.GetDirectories(Path))
			    {
			    string[] Paths = System.IO.Directory.GetDirectories(AppPath, Target + "*");
			
			    if (Paths.Length > 0) 
			        {
			        Result = Paths[0];
			        break;
			    }
			    else
			        {
			        Paths = System.IO.Directory.GetDirectories(AppPath);
			
			        string[] TmpList = new string[Paths.Length];
			
			        for (int i = 0; i < Paths.Length; i++)
			            TmpList[i] = Paths[i].Replace(" ", "");
			
			        for (int i = 0; i < Paths.Length; i++)
			            if (TmpList[i].IndexOf(Target, AppPath.Replace(" ", "").Length) >= 0) 
			                return Paths[i];
			    }
			}
		
			return Result;
		}
	}
}
