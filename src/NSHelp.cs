using System;
using System.Drawing;
using System.Windows.Forms;


namespace ZalviMex
{
	/// <summary>
	/// Help Interface
	/// </summary>
	public class NSHelp : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// HelpClosedHandler
		/// </summary>
		public delegate void HelpClosedHandler(object sender, HelpClosedArgs e);
		/// <summary>
		/// HelpClosed
		/// </summary>
		public event HelpClosedHandler HelpClosed;
		/// <summary>
		/// HelpModes
		/// </summary>
		public class HelpModes {
			public const int Help = 0;
			public const int License = 1;
		}
		private MainMenu MenuHelp = null;
		private System.Windows.Forms.WebBrowser webBrowser;
		private int Mode       = NSHelp.HelpModes.Help;
		private string helpStr = null;
		private string licenseStr = null;
		private string txtLabelLicense = null;
		private string txtLabelHelp = null;
		MenuItem menuOk = null;
		MenuItem menuExt = null;

		/// <summary>
		/// Constructor
		/// </summary>
		public NSHelp(string htmlSourceHelp, string htmlSourceLicense) {
			helpStr = htmlSourceHelp;
			licenseStr = htmlSourceLicense;
			Mode	= HelpModes.Help;

			txtLabelHelp = MultiLang.LangItem("Help");
			// An empty lookup result falls back to the English label.
			if (txtLabelHelp == "") txtLabelHelp = "Help"; 
			txtLabelLicense = MultiLang.LangItem("license");
			if (txtLabelLicense == "") txtLabelLicense = "License"; 

			MenuHelp = new MainMenu();
									
			menuOk = new MenuItem();
			menuOk.Text = MultiLang.LangItem("ok");
			if (menuOk.Text == "") menuOk.Text = "OK";
			MenuHelp.MenuItems.Add(menuOk);
			menuOk.Click += new EventHandler(this.OnOkClicked);

			menuExt = new MenuItem();
			// The second item always names the page not currently shown, starting as the licence
			// label because the help page opens first.
			menuExt.Text = txtLabelLicense;
			MenuHelp.MenuItems.Add(menuExt);
			menuExt.Click += new EventHandler(this.OnExtClicked);

			webBrowser = new WebBrowser();			
			Controls.Add(this.webBrowser);
			// The help page is shown first, matching the initial Mode.
			webBrowser.DocumentText = helpStr;
			webBrowser.Focus();
		} //constructor

		/// <summary>
		/// Return the Help Menu
		/// </summary>
		public MainMenu LocalMenu {
			get { return MenuHelp; }
		} //LocalMenu

		/// <summary>
		/// Focus the WebBrowser
		/// <remarks>User may not call this function</remarks>
		/// </summary>
		public void FocusNow() {
			webBrowser.Focus();
		}

		/// <summary>
		/// Makes the Help visible
		/// <remarks>User may not call this function</remarks>
		/// </summary>
		public void SetVisible() {
			forceResize(true);
			Visible = true;
			webBrowser.Focus();
		}

		/// <summary>
		/// Resize the Object, if Size from Parents has changed 
		/// <remarks>User may not call this function</remarks>
		/// </summary>
		public void ForceResize() {
			// Parent must be set before this is called, otherwise Parent is null and this throws.
			if (ClientSize.Width != Parent.ClientSize.Width || ClientSize.Height != Parent.ClientSize.Height) {
				forceResize(false);
			}
		}

		/// <summary>
		/// Internal function to handle the Resize()
		/// </summary>
		private void forceResize(bool visibleNotMatters) {
			// A visible control is only resized when the caller forces it, so ForceResize leaves a
			// showing panel untouched.
			if (! Visible || visibleNotMatters) {
				Location = new Point(0, 0);
				// The browser is given the same size as the panel so it fills it from the origin.
				ClientSize = new Size(Parent.ClientSize.Width, Parent.ClientSize.Height);				
				webBrowser.ClientSize = new Size(Parent.ClientSize.Width, Parent.ClientSize.Height);
			}
		} //forceResize

		/// <summary>
		/// Handle the OK Menuitem click
		/// </summary>
		private void OnOkClicked(object sender, EventArgs e) {
			OnHelpClosed();
		} //OnOKClicked

		/// <summary>
		/// Handle the License/Help Menuitem Click
		/// </summary>
		private void OnExtClicked(object sender, EventArgs e) {
			// Each click swaps the page, the item label and Mode together; they must stay in step
			// or the label would name the wrong page.
			switch (this.Mode) {
				case HelpModes.Help:
					webBrowser.DocumentText = licenseStr;
					menuExt.Text = txtLabelHelp;
					webBrowser.Focus();
					this.Mode = HelpModes.License;
					break;
				case HelpModes.License:
					webBrowser.DocumentText = helpStr;
					menuExt.Text = txtLabelLicense;
					webBrowser.Focus();
					this.Mode = HelpModes.Help;
					break;
			}
		} //OnExtClicked

		/// <summary>
		/// Handle the delegat Event OnHelpClosed
		/// </summary>
		protected virtual void OnHelpClosed() {
			HelpClosedArgs e = new HelpClosedArgs();
			// The delegate is copied first so a handler removed between the null check and the
			// call cannot cause a null call.
			HelpClosedHandler handler = HelpClosed;
			if (handler != null)
				handler(this, e);
		}

	} // class NSHelp

	/// <summary>
	/// Delegate Class for Help OnHelpClosed
	/// </summary>
	public class HelpClosedArgs : System.EventArgs {
	}
}
