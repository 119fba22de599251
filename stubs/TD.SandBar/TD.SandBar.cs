// Stand-in for TD.SandBar, a menu and toolbar library that no package registry serves: only the
// menu bar classes and members that this project's code calls, built on the Windows Forms
// MenuStrip. File and More pop up, BeforePopup is raised before a popup and Activate on a click.
using System;
using System.Windows.Forms;

namespace TD.SandBar
{
	/// <summary>
	/// Holds the four containers that bars dock into and paints the bars with its renderer.
	/// </summary>
	public class SandBarManager : System.ComponentModel.Component
	{
		public ToolBarContainer TopContainer { get; set; }
		public ToolBarContainer BottomContainer { get; set; }
		public ToolBarContainer LeftContainer { get; set; }
		public ToolBarContainer RightContainer { get; set; }
		public System.Windows.Forms.Form OwnerForm { get; set; }

		public System.Windows.Forms.ToolStripRenderer Renderer
		{
			get { return System.Windows.Forms.ToolStripManager.Renderer; }
			set { System.Windows.Forms.ToolStripManager.Renderer = value; }
		}
	}

	/// <summary>
	/// Paints bars and menus in the flat look of Office 2002.
	/// </summary>
	public class Office2002Renderer : System.Windows.Forms.ToolStripProfessionalRenderer
	{
	}

	/// <summary>
	/// A docked area of the form that holds bars.
	/// </summary>
	public class ToolBarContainer : System.Windows.Forms.Panel
	{
		public SandBarManager Manager { get; set; }
	}

	/// <summary>
	/// The menu bar: its buttons are the top-level menus.
	/// </summary>
	public class MenuBar : System.Windows.Forms.MenuStrip
	{
		/// <summary>
		/// Identifies the bar when its layout is saved.
		/// </summary>
		public System.Guid Guid { get; set; }

		public System.Windows.Forms.ToolStripItemCollection Buttons
		{
			get { return this.Items; }
		}

		/// <summary>
		/// A movable bar shows a grip to drag it by.
		/// </summary>
		public bool Movable
		{
			get { return this.GripStyle == System.Windows.Forms.ToolStripGripStyle.Visible; }
			set { this.GripStyle = value ? System.Windows.Forms.ToolStripGripStyle.Visible : System.Windows.Forms.ToolStripGripStyle.Hidden; }
		}
	}

	public class ToolbarItemBase : System.Windows.Forms.ToolStripMenuItem
	{
	}

	public class MenuPopupEventArgs : System.EventArgs
	{
	}

	/// <summary>
	/// An item that can pop up a menu of its own. Before the menu shows, a separator is put above
	/// each item that begins a group, then BeforePopup lets the owner set the items up.
	/// </summary>
	public class MenuItemBase : ToolbarItemBase
	{
		public delegate void BeforePopupEventHandler(object sender, MenuPopupEventArgs e);

		public event BeforePopupEventHandler BeforePopup;

		public MenuItemBase() :
			base()
		{
			this.DropDownOpening += new System.EventHandler(this.MenuItemBase_DropDownOpening);
		}

		public System.Windows.Forms.ToolStripItemCollection MenuItems
		{
			get { return this.DropDownItems; }
		}

		private void MenuItemBase_DropDownOpening(object sender, System.EventArgs e)
		{
			for (int i = this.DropDownItems.Count - 1; i > 0; --i)
			{
				MenuButtonItem Item = this.DropDownItems[i] as MenuButtonItem;

				if (Item != null && Item.BeginGroup && !(this.DropDownItems[i - 1] is System.Windows.Forms.ToolStripSeparator))
					this.DropDownItems.Insert(i, new System.Windows.Forms.ToolStripSeparator());
			}

			if (this.BeforePopup != null)
				this.BeforePopup(this, new MenuPopupEventArgs());
		}
	}

	/// <summary>
	/// A top-level menu on the menu bar.
	/// </summary>
	public class MenuBarItem : MenuItemBase
	{
	}

	/// <summary>
	/// A command in a menu: a click raises Activate.
	/// </summary>
	public class MenuButtonItem : MenuItemBase
	{
		/// <summary>
		/// A separator line stands above an item that begins a group.
		/// </summary>
		public bool BeginGroup { get; set; }

		public event System.EventHandler Activate;

		protected override void OnClick(System.EventArgs e)
		{
			base.OnClick(e);

			if (this.Activate != null)
				this.Activate(this, e);
		}
	}
}
