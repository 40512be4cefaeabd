/*
 * A Windows Forms control that builds option pages from an XML page description and stores each
 * option as a child element of one XML settings file. Static members hold the loaded settings
 * document: Init loads or creates the file, and the typed getters and setters read and write it,
 * saving the whole file on each write. InitControl splits the description into pages and builds
 * the page menu. ActivatePage rebuilds one page's controls, reusing controls already recorded in
 * changedControls so edits survive page switches and resizes. Control events record edits, the
 * done item writes them through the setters before raising OptionsClosed, and cancel drops them.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using System.IO;
using System.Globalization;

namespace ZalviMex {
    /// <summary>
    /// The menu is exposed through OptionsMenu for the host to show. Before it opens, Init must
    /// have loaded the settings file, InitControl must have been given the page XML, and
    /// OptionsClosed should have a subscriber.
    /// </summary>
    public class NSOptions : UserControl {
		/// <summary>
		/// ÇÑ°³ÀÎ·Î¼­ÀÇ Å¬·¡½º¸¦ À§ÇÑ ¸ÞÀÎ¸Þ´º 
		/// </summary>
        private MainMenu				oMenu;
		/// <summary>
		/// ÄÁÆ®·ÑÀÇ Á¤º¸¸¦ À§ÇÑ Å¬·¡½º 
		/// </summary>
        public class CntrlItem { 
            /// <summary>
            /// Each entry pairs a built control with its option name and its type string.
            /// configDone_Click switches on the type to pick the setter, and dependentOn names a
            /// checkbox option whose checked state enables or disables this control.
            /// </summary>
            public Control	control;
			public string	name;
			public string	type;
			public string	dependentOn;		// afhaengighed?
			/// <summary>
			/// This is set the first time ActivatePage attaches the dependency handler to this
			/// checkbox, so a reused entry does not get a second subscription.
			/// </summary>
			public EventHandler eventHandler = null;
        }

		/// <summary>
		/// ÇÑ°³ÀÎ·Î¼­ÀÇ comboÅ¬·¡½º¸¦ À§ÇÑ °ÍÀÌ´Ù. 
		/// </summary>
        public class comboItem {
            /// <summary>
            /// ID is the value written to the settings file, and Text is the localized label;
            /// ToString returns Text so the combo box shows the label.
            /// </summary>
            public string id;
			public string text;
			override public string ToString() { return Text; }
			public string ID { get { return id; } set { id=value; } }
			public string Text { get { return text; } set { text=value; } }
		}

		/// <summary>
		/// ÇÑ°³ÀÎ·Î¼­ÀÇ MainMenu¸¦ ÃÊ±âÈ­ ÇÏ´Â property
		/// </summary>
        public MainMenu OptionsMenu {
            get { return oMenu; }
        }

        /// <summary>
        /// configDone commits the changes. configPages is either a submenu of page items followed
        /// by a separator and cancel, or, with only one page, the cancel item itself.
        /// </summary>
        private MenuItem            configDone;
        private MenuItem            configPages;

        public delegate void OptionsClosedHandler(object sender, OptionsClosedArgs e);

        public event OptionsClosedHandler OptionsClosed;
        /// <summary>
        /// ChangesDone is true when the options closed through the done item and false after
        /// cancel.
        /// </summary>
        protected virtual void OnOptionsClosed(bool changed) {
            OptionsClosedArgs args = new OptionsClosedArgs();
            args.ChangesDone = changed;
            OptionsClosed(this, args);
        }

		/// <summary>
		/// Controls that's used right now.
		/// </summary>
        private ArrayList currentControls;
		/// <summary>
		/// controller that has changed. CntrlItem클래스의 Array 
		/// </summary>
        private ArrayList changedControls;
		/// <summary>
		/// Current Page... ÇöÀç ÆäÀÌÁö 
		/// </summary>
		private ArrayList pages;
        /// <summary>
        /// This is an index into pages; forceResize uses it to rebuild the page currently shown.
        /// </summary>
        private int       CurrentPage;
		/// <summary>
		/// The delegate is kept so the same instance can be removed from the shared message box
		/// once it closes.
		/// </summary>
		private NSMessageBox.MessageBoxClosedHandler mbHandler;
		/// <summary>
		/// While this is true, the Build methods for date, checkbox, static list and up-down only
		/// write defaults and return 0 instead of creating controls.
		/// </summary>
		private bool CompleteFirstTime = false;

        /// <summary>
        /// Only the fixed menu skeleton is built here; configPages gets its text and children in
        /// InitControl.
        /// </summary>
        public NSOptions() {
            currentControls	= new ArrayList();
            changedControls	= new ArrayList();
            pages			= new ArrayList();
            oMenu			= new MainMenu();
            configDone		= new MenuItem();
            configDone.Text = MultiLang.LangItem("config_done");
            configDone.Click += new EventHandler(configDone_Click);
            oMenu.MenuItems.Add(configDone);
            configPages		= new MenuItem();
            oMenu.MenuItems.Add(configPages);
            this.BackColor	= Color.FromArgb(240, 240, 240);
        }

        /// <summary>
        /// Each changed control's current value is written with the setter for its type, and each
        /// setter saves the file. The lists are then cleared so the next opening builds fresh
        /// controls from the stored values. If the language changed, OptionsClosed is held back
        /// until the message box closes.
        /// </summary>
        private void configDone_Click(object sender, EventArgs e) {
			bool languageChanged = false;
			/// 등록된 컨트롤에 대해서 실행한다. 				
            foreach (CntrlItem ci in changedControls) {
                switch (ci.type) {
                    case "date": 
						setDateValue(ci.name,((DateTimePicker)ci.control).Value);
						break; 
                    case "checkbox": 
						setBoolValue(ci.name,((CheckBox)ci.control).Checked);
						break;
                    case "language":
						// The value is compared with GetLanguage, so choosing the language already
						// stored is not counted as a change.
						if (((ComboBox)ci.control).SelectedItem.ToString() != GetLanguage()) {
						    setStrValue("language",((ComboBox)ci.control).SelectedItem.ToString());
							MultiLang.SetLanguage(((ComboBox)ci.control).SelectedItem.ToString());
							languageChanged = true;
						}
						break; 
                    case "numericupdown":
						setIntValue(ci.name, (int)((NumericUpDown)ci.control).Value);
						break;
                    case "staticlist":
						// For a static list the item's ID is stored, not its localized display
						// text.
						setStrValue(ci.name,((comboItem)((ComboBox)ci.control).SelectedItem).ID);
						break; 
                }
            }
            // After this, no control survives into the next build, so every control is created
            // anew from the settings file.
            currentControls.Clear();
            changedControls.Clear();
			if (languageChanged) {
				// This handler is attached to the shared message box instance and removed again in
				// self_MessageBoxClosed, so one language change raises one OptionsClosed.
				mbHandler = new NSMessageBox.MessageBoxClosedHandler(self_MessageBoxClosed);
				NSMessageBox.self.MessageBoxClosed += mbHandler;
				NSMessageBox.Show(this, MultiLang.LangItem("language_change"), NSMessageBox.MessageTypes.Info);
			}
			else 
	            OnOptionsClosed(true);
        }

		/// <summary>
		/// It unsubscribes first so that later message boxes shown elsewhere do not raise
		/// OptionsClosed again.
		/// </summary>
		private void self_MessageBoxClosed(object sender, MessageBoxClosedArgs e) {
			NSMessageBox.self.MessageBoxClosed -= mbHandler;
            OnOptionsClosed(true);
		}

		/// <summary>
		/// Ãë¼ÒÄÜÆ®·Ñ 
		/// </summary>
        private void miCancel(object sender, EventArgs e) {
            // The controls recorded as changed are dropped without their values being written.
            currentControls.Clear();
            changedControls.Clear();
            OnOptionsClosed(false);
        }


		/// <summary>
		/// resized¸¦ ÀÌ¿ëÇÑ windowcontrol ÃÊ±âÈ­ 
		/// </summary>
        public void InitControl(string xmlConfig) {
			// The root of xmlConfig is expected to hold one child element per page, each with a
			// name attribute. Each page is kept as its own XML string for ActivatePage.
			CompleteFirstTime = firstTimeStart;
            currentControls.Clear();
            pages.Clear();
            configPages.MenuItems.Clear();
			// Init configure pages menu
			string pageXml;
			MenuItem mi;
			XmlDocument xmlDoc =new XmlDocument();
			// With a null resolver, no external resources are resolved while the page XML loads.
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(xmlConfig);
			XmlNode root = xmlDoc.DocumentElement;
			XmlNodeList xl = root.ChildNodes;
			bool first = true;
			// 차일드 노드의 갯수를 검사한다. 2개 이상이면 실행		
			if (xl.Count > 1) {
				foreach (XmlNode node in xl) {
					pageXml = node.OuterXml;
					pages.Add(pageXml);
	                mi = new MenuItem();
		            // The localized text is looked up by the page's name attribute.
		            mi.Text = MultiLang.LangItem(node.Attributes["name"].Value);
			        mi.Click += new EventHandler(mi_Click);
					if (first) {
						first = false;
						mi.Checked = true;
					}
				    configPages.MenuItems.Add(mi);
				}
	            mi = new MenuItem();
		        mi.Text = "-";
			    configPages.MenuItems.Add(mi);
		        mi = new MenuItem();
			    mi.Text = MultiLang.LangItem("cancel");
				configPages.MenuItems.Add(mi);
		        mi.Click += new EventHandler(miCancel);
				configPages.Text = MultiLang.LangItem("config_pages");
			} else {
				foreach (XmlNode node in xl) {
					pageXml = node.OuterXml;
					pages.Add(pageXml);
				}
				// With one page there is nothing to choose, so the top-level item itself cancels.
				configPages.Text = MultiLang.LangItem("cancel");
				configPages.Click += new EventHandler(miCancel);
			}
			// On the first run every page is built once, only to write each option's default. The
			// flags are cleared before the final ActivatePage so that it builds real controls.
			if (CompleteFirstTime) {
				for (int i = 0; i < pages.Count; i++)
					ActivatePage(i);
				CompleteFirstTime = false;
				// Clearing the static flag keeps later InitControl calls from rewriting the
				// defaults.
				firstTimeStart = false;
			}
			CurrentPage = 0;
            ActivatePage(CurrentPage);
        }

		/// <summary>
		/// Activates a page and builds the controls making up the page
		/// í˜„ìž¬ íŽ˜ì´ì§€ì˜ í™œì„±í™” 
		/// </summary>
        private void ActivatePage(int page) {
            // The stored page XML is parsed again on each call. Controls are stacked top to bottom
            // under a centred header, with curHeight as the running y offset.
            CurrentPage = page;
			XmlDocument xmlDoc;
			string pageText;
			XmlNode root;
            pageText = (string) pages[page];
			xmlDoc =new XmlDocument();
			xmlDoc.LoadXml(pageText);
			root = xmlDoc.DocumentElement;
            // Controls that were edited are removed from the form here but are still held in
            // changedControls, so the Build methods add them back with their edited values.
            this.Controls.Clear();
            currentControls.Clear();
            this.SuspendLayout();

            Label hdr = new Label();
            hdr.Font = new Font("Verdana", 12, FontStyle.Bold);
            hdr.Location = new Point(0, 0);
            hdr.Text = MultiLang.LangItem(root.Attributes["name"].Value);
            hdr.Width = ClientSize.Width;
            hdr.TextAlign = ContentAlignment.TopCenter;
            Graphics g = this.CreateGraphics();
            // Heights are the measured text height plus 10 percent; a measured height of 20 gives
            // 22.
            hdr.Height = (int) (g.MeasureString(hdr.Text, hdr.Font).Height * 1.1);
            g.Dispose();
            this.Controls.Add(hdr);
            // Each builder returns the bottom of what it added, and 4 is added as a gap; a header
            // 22 high puts the first item at y 26.
            int curHeight = hdr.Height + 4;
            string type = "", name = "", defValue="", appendix="", dependentOn="";
			// ctrlitem°ú optionðð¢µñ ÂüÁ¶
			foreach (XmlNode item in root.ChildNodes) {
				 // The values are reset for each item so that a sub-element missing from one item
				 // does not carry over from the previous item.
				 type = ""; name=""; defValue=""; appendix=""; dependentOn="";
				string ctrlType="";
				foreach (XmlNode subitem in item.ChildNodes) {
					ctrlType = subitem.Name;
					switch (ctrlType) {
						case "type": 
							type	=subitem.InnerText;
							break;
						case "name": 
							name	= subitem.InnerText;
							break;
						case "default_value" : 
							defValue = subitem.InnerText;
							break;
						case "appendix" : 
							// The whole element is kept, not its text, so that the builder can
							// parse it as a document with the appendix as root.
							appendix = subitem.OuterXml;
							break;
						case "dependent_on"	: 
							dependentOn = subitem.InnerText;
							break;
					}
				}
				switch (type) {
					case "date"				: curHeight = BuildDateItem       (name, curHeight, defValue) + 4;		break;
					// A language item is built only when more than one language exists, and an
					// up-down item only on the PocketPC platform. Items of any other type are
					// skipped.
					case "language"			: if (MultiLang.GetLangCount() > 1) 
												curHeight = BuildLanguageItem   (curHeight) + 4;			break;
					case "checkbox"			: curHeight = BuildCheckboxItem   (name, curHeight, defValue) + 4; 	break;
					case "numericupdown"	: if (AlbeDex.Platform == AlbeDex.Platforms.PocketPC)
												curHeight = BuildUpDownItem	  (name, appendix, curHeight, defValue) + 4; break;
					case "staticlist" 		: curHeight = BuildStaticListItem (name, appendix, curHeight, defValue, dependentOn) + 4; break;
				}
            }
			// Every checkbox named in another item's dependentOn gets the state-change handler
			// once. The dependent control is enabled exactly when the checkbox is checked.
			foreach (CntrlItem ci in currentControls) {
				foreach (CntrlItem ci2 in currentControls) {
					if (ci.name == ci2.dependentOn && ci.type == "checkbox") {
						if (ci.eventHandler == null) {
							ci.eventHandler = new EventHandler(NSOptions_CheckStateChanged);
							((CheckBox)ci.control).CheckStateChanged += ci.eventHandler;
						}
						if (!(((CheckBox)ci.control).Checked))
							ci2.control.Enabled = false;
						else
							ci2.control.Enabled = true;
						
					}
				}
			}
			// Focus goes to the first control built on the page, if there is one.
			if (currentControls.Count > 0) {
				((CntrlItem)currentControls[0]).control.Focus();
			}
			this.ResumeLayout();
		}

		/// <summary>
		/// Any dependency checkbox change reapplies the enable rule to every dependent pair on the
		/// current page.
		/// </summary>
		private void NSOptions_CheckStateChanged(object sender, EventArgs e) {
			foreach (CntrlItem ci in currentControls) {
				foreach (CntrlItem ci2 in currentControls) {
					if (ci.name == ci2.dependentOn && ci.type == "checkbox") {
						if (!(((CheckBox)ci.control).Checked))
							ci2.control.Enabled = false;
						else
							ci2.control.Enabled = true;						
					}
				}
			}
		}

		/// <summary>
		/// MenuItem¿¡ checked°¡ ÀÖÀ» °æ¿ì paintÇÔ. 
		/// </summary>
        public void SetVisible() {
			// The first menu item is checked again, because each opening starts from page 0.
			bool first = true;
			foreach (MenuItem mi in configPages.MenuItems) {
				if (first) {
					first = false;
					mi.Checked = true;
				}
				else
					mi.Checked = false;
			}
            CurrentPage = 0;
            // The true argument resizes to the parent and rebuilds the page even while the control
            // is still hidden.
            forceResize(true);
			this.Visible = true;
        }

		/// <summary>
		/// static data¸¦ ÀÌ¿ëÇÏ¿© controlÀÇ mappingÇÔ.
		/// </summary>
        private int BuildStaticListItem(string ItemName, string Appendix, int curHeight, string defValue, string depOn) {
            // The same pattern is used by the date, up-down and checkbox builders. On a first run
            // the default is stored and 0 is returned. Otherwise an entry from changedControls is
            // reused, or a new one is created, and the bottom of the added controls is returned.
            comboItem selectedItem=null;
            ArrayList items = new ArrayList();
            CntrlItem entry = null;
			ComboBox  cl;
			// Margins are 5 percent of the width on each side; a width of 240 gives 12 pixel
			// margins and controls 216 wide.
			int hBorder = (int) (ClientSize.Width * 0.05);
			XmlDocument xmlDoc;
			XmlNode root;
            bool isChanged = false;
			if (CompleteFirstTime) {
				// Returning 0 is harmless because nothing is displayed in this mode and the page
				// is rebuilt afterwards.
				setStrValue(ItemName, defValue);
				return 0;
			}

			// Reusing the changed entry keeps the user's unsaved selection when the page is
			// rebuilt.
			foreach (CntrlItem ci in changedControls) {
				if (ci.name == ItemName) {
					isChanged = true;
					entry = ci;
					break;
				}
			}
			if (!isChanged) {
	            entry = new CntrlItem();
		        entry.name = ItemName;
			    entry.type = "staticlist";
				entry.dependentOn = depOn;
			}
			// ¶óº§ÀÇ »ý¼º 
            Label lbl = new Label();
            lbl.Font = new Font("Verdana", 10, FontStyle.Regular);
            lbl.Location = new Point(hBorder, curHeight);
            lbl.Text = MultiLang.LangItem(ItemName);
            lbl.TextAlign = ContentAlignment.TopLeft;
            Graphics g = this.CreateGraphics();
            lbl.Width = ClientSize.Width - hBorder * 2;
            lbl.Height = (int) (g.MeasureString(lbl.Text, lbl.Font).Height * 1.1);
            g.Dispose();
            this.Controls.Add(lbl);
			if (!isChanged) {
				// Äö¸Þ¹Ú½ºÀÇ »ý¼º 
				cl = new ComboBox();
				cl.DropDownStyle = ComboBoxStyle.DropDownList;
				cl.Font = new Font("Verdana", 10, FontStyle.Regular);
				entry.control = cl;
				cl.SelectedValueChanged += new EventHandler(ValueChanged);
				xmlDoc = new XmlDocument();
				// Each listitem's text serves both as the stored ID and as the key for its
				// localized label. Child elements with other names are ignored.
				xmlDoc.LoadXml(Appendix);
				root = xmlDoc.DocumentElement;
				string idValue = getStrValue(entry.name);
				foreach (XmlNode XN in root.ChildNodes) {
					switch (XN.Name) {
						case "listitem" :
							comboItem ci = new comboItem();
							ci.ID = XN.InnerText;
							ci.Text = MultiLang.LangItem(XN.InnerText);
							items.Add(ci);
							// If the stored ID matches no item, selectedItem stays null and no
							// explicit selection is made.
							if (idValue == ci.ID) {
								selectedItem = ci;
							}
							break; 
					}
				}
				cl.DisplayMember = "Text";
				cl.ValueMember = "ID";
				// DisplayMember and ValueMember are set before binding, so the list shows Text and
				// SelectedValue maps to ID.
				cl.DataSource = items;
			} else
				cl = (ComboBox) entry.control;
			// Äö¸Þ¹Ú½ºÀÇ Å©±â ±âÁØÀ» Á¤ÇÔ.
			cl.Width = ClientSize.Width - hBorder * 2;
			cl.Location = new Point(hBorder, curHeight + lbl.Height);
            g = this.CreateGraphics();
            cl.Height = (int) (g.MeasureString("1234567890", cl.Font).Height * 1.1);
            g.Dispose();
            this.Controls.Add(cl);
            currentControls.Add(entry);
			if (selectedItem != null) {
				cl.SelectedValue = selectedItem.ID;
			}
            // The 2 extra pixels come on top of the 4 pixel gap that ActivatePage adds.
            return curHeight + lbl.Height + cl.Height + 2;
        }

		/// <summary>
		/// Á¦¾îÄÁÆ®·Ñ updownÀÇ mapping
		/// </summary>
        private int BuildUpDownItem(string ItemName, string Appendix, int curHeight, string defValue) {
            // The label sits on the left and the up-down control is right-aligned on the same row.
            bool isChanged = false;
            if (CompleteFirstTime) {
                // An empty default stores 0. Convert.ToInt32 throws on any default that is not
                // numeric.
                if (defValue != "")
                    setIntValue(ItemName, Convert.ToInt32(defValue));
				else
					setIntValue(ItemName, 0);
                return 0; 
            }
            CntrlItem entry = null;
			int hBorder = (int) (ClientSize.Width * 0.05);
			// Á¦¾îÄÁÆ®·Ñ ±¸ºÐ
            foreach (CntrlItem ci in changedControls) {
                if (ci.name == ItemName) {
                    isChanged = true;
					entry = ci;
					break;
                }
            }
            if (!isChanged) {
                entry = new CntrlItem();
                entry.name = ItemName;
				entry.type = "numericupdown";
            }
			// ¶óº§ »ý¼º 
            Label lbl = new Label();
            lbl.Font = new Font("Verdana", 10, FontStyle.Regular);
            lbl.Location = new Point(hBorder, curHeight);
            lbl.Text = MultiLang.LangItem(ItemName);
            lbl.TextAlign = ContentAlignment.TopLeft;
            Graphics g = this.CreateGraphics();
            // The label is only as wide as its measured text plus 5, so the up-down control takes
            // the rest of the row.
            lbl.Width = (int) (g.MeasureString(lbl.Text, lbl.Font).Width + 5);
            lbl.Height = (int) (g.MeasureString(lbl.Text, lbl.Font).Height * 1.1);
            g.Dispose();
            this.Controls.Add(lbl);
			NumericUpDown updown;
            if (!isChanged) {
                updown = new NumericUpDown();
                updown.Font = new Font("Verdana", 10, FontStyle.Regular);
                entry.control = updown;
				// appendix ¸µÅ© ±¸Çö
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(Appendix);
				XmlNode root = xmlDoc.DocumentElement;
				foreach (XmlNode xn in root.ChildNodes) {
					switch (xn.Name) {
						// Bounds missing from the appendix keep the NumericUpDown defaults of 0
						// and 100.
						case "minvalue" : updown.Minimum = Convert.ToInt32(xn.InnerText); break;
						case "maxvalue" : updown.Maximum = Convert.ToInt32(xn.InnerText); break;
					}
				}
                // The saved value is applied once minvalue and maxvalue from the appendix are set;
                // one outside them shows as the nearer limit.
                updown.Value = Math.Min(Math.Max(getIntValue(entry.name), updown.Minimum), updown.Maximum);
                updown.ValueChanged += new EventHandler(ValueChanged);
            } else
                updown = (NumericUpDown) entry.control;
            // Take a width of 240, a border of 12 and a label 100 wide. The control is then
            // 240-24-5-100 = 111 wide at x 117, which leaves 5 pixels after the label's right edge
            // at 112.
            updown.Width = ClientSize.Width - (hBorder * 2) - 5 - lbl.Width;
			// UpDown¸¦ ¿À¸¥ÂÊ ³¡¿¡ À§Ä¡Çϵµ·Ï ÇÔ.
			updown.Location = new Point(ClientSize.Width - hBorder - updown.Width, curHeight);
            g = this.CreateGraphics();
            updown.Height = (int) (g.MeasureString("1234567890", updown.Font).Height * 1.1);
            g.Dispose();
            this.Controls.Add(updown);
            currentControls.Add(entry);
			// The row is as tall as the taller of the two controls, with no extra gap.
			if (lbl.Size.Height > updown.Size.Height)
	            return curHeight + lbl.Size.Height;
			else
				return curHeight + updown.Size.Height;
        }

		/// <summary>
		/// ¾ð¾î¼±ÅÃ Äö¸Þ¹Ú½º¸¦ À§ÇÑ mapping.
		/// combo¿¡¼­ ¸ðµÎ ÀÐ¾î¿È 
		/// </summary>
        private int BuildLanguageItem(int curHeight) {
            // Unlike the other builders, this one has no first-run branch; it always builds its
            // control, under the fixed name "language".
            CntrlItem entry = null;
            int hBorder = (int) (ClientSize.Width * 0.05);
            bool isChanged = false;
            foreach (CntrlItem ci in changedControls) {
                if (ci.name == "language") {
                    isChanged = true;
                    entry = ci;
                    break;
                }
            }
            if (!isChanged) {
                entry = new CntrlItem();
                entry.name = "language";
                entry.type = "language";
            }
            Label lbl = new Label();
            lbl.Font = new Font("Verdana", 10, FontStyle.Regular);
            lbl.Location = new Point(hBorder, curHeight);
            // The two leading spaces indent the label text.
            lbl.Text = "  " + MultiLang.LangItem(entry.name);
            lbl.Width = ClientSize.Width - hBorder * 2;
            lbl.TextAlign = ContentAlignment.TopLeft;
            Graphics g = this.CreateGraphics();
            lbl.Height = (int) (g.MeasureString(lbl.Text, lbl.Font).Height * 1.1);
            g.Dispose();
            this.Controls.Add(lbl);
			ComboBox langCombo;
			if (!isChanged) {
				langCombo = new ComboBox();
				langCombo.DropDownStyle = ComboBoxStyle.DropDownList;
				langCombo.Font = new Font("Verdana", 10, FontStyle.Regular);
				entry.control = langCombo;
				string[] availableLangs = MultiLang.AvailableLanguages();
				foreach (string lang in availableLangs)
					langCombo.Items.Add(lang);
				// GetLanguage may itself store a language derived from the current culture when
				// none is stored yet.
				langCombo.SelectedItem = GetLanguage();
				// The handler is attached only after the initial selection, so preselecting the
				// current language is not recorded as a change.
				langCombo.SelectedIndexChanged += new EventHandler(ValueChanged);
			}
			else
				langCombo = (ComboBox) entry.control;
			langCombo.Location = new Point(hBorder, lbl.Size.Height + curHeight);
            langCombo.Width = ClientSize.Width - hBorder * 2;
            g = this.CreateGraphics();
            // The height is measured from the selected language's text, with a factor of 1.2.
            langCombo.Height = (int) (g.MeasureString(langCombo.SelectedItem.ToString(), langCombo.Font).Height * 1.2);
            g.Dispose();
            this.Controls.Add(langCombo);
            currentControls.Add(entry);

			return curHeight + lbl.Size.Height + langCombo.Size.Height;
		}

		/// <summary>
		/// Äö¸Þ¹Ú½º¸¦ À§ÇÑ mapping. 
		/// combo¿¡¼­ ¸ðµÎ ÀÐ¾î¿È
		/// </summary>
        private int BuildDateItem(string ItemName, int curHeight, string defValue) {
			// A default of exactly 8 characters is read as a four-digit year followed by a
			// two-digit month and a two-digit day. Any other length stores a fixed fallback date.
			if (CompleteFirstTime) {
				if (defValue.Length == 8) {
					setDateValue(ItemName, new DateTime(Convert.ToInt32(defValue.Substring(0,4)), Convert.ToInt32(defValue.Substring(4,2)), Convert.ToInt32(defValue.Substring(6,2))));
				}
				else {
					setDateValue(ItemName, new DateTime(1977, 6, 5));
				}
				return 0;
			}
            CntrlItem entry = null;
            int hBorder = (int) (ClientSize.Width * 0.05);
            bool isChanged = false;
            foreach (CntrlItem ci in changedControls) {
                if (ci.name == ItemName) {
                    isChanged = true;
                    entry = ci;
                    break;
                }
            }
            if (!isChanged) {
                entry = new CntrlItem();
                entry.name = ItemName;
                entry.type = "date";
            }
            Label lbl = new Label();
            lbl.Font = new Font("Verdana", 10, FontStyle.Regular);
            lbl.Location = new Point(hBorder, curHeight);
			lbl.Text = "  " + MultiLang.LangItem(ItemName);
            lbl.Width = ClientSize.Width - hBorder * 2;
            lbl.TextAlign = ContentAlignment.TopLeft;
            Graphics g = this.CreateGraphics();
            lbl.Height = (int) (g.MeasureString(lbl.Text, lbl.Font).Height * 1.1);
            g.Dispose();
            this.Controls.Add(lbl);
			DateTimePicker dp;
			if (!isChanged) {
				dp = new DateTimePicker();
				dp.Font = new Font("Verdana", 10, FontStyle.Regular);
				dp.ShowUpDown = false;
				// A non-empty localized format string switches the picker to that custom format;
				// otherwise the short date format is used.
				if (MultiLang.LangItem("custom_date_format") != "") {
					dp.Format = DateTimePickerFormat.Custom;
					dp.CustomFormat= MultiLang.LangItem("custom_date_format");
				}
				else
					dp.Format = DateTimePickerFormat.Short;
				entry.control = dp;
				// ¹üÀ§ ·çÆ¾ÀÇ interval .. getdatevalue 
				DateTime current = getDateValue(entry.name);
				// getDateValue returns MinValue when nothing is stored, so the current time is
				// shown and written straight away.
				if (current == DateTime.MinValue) {
					dp.Value = System.DateTime.Now;
					setDateValue(entry.name, dp.Value);
				} else {
					dp.Value = current;
				}
				// Attaching the handler after the value is set keeps the initial value from being
				// recorded as a change.
				dp.ValueChanged += new EventHandler(ValueChanged);
			} else
				dp = (DateTimePicker) entry.control;
            dp.Location = new Point(hBorder, lbl.Size.Height + curHeight);
            dp.Width = ClientSize.Width - hBorder * 2;
            g = this.CreateGraphics();
            dp.Height = (int) (g.MeasureString("1234567890", dp.Font).Height * 1.2);
            g.Dispose();
            this.Controls.Add(dp);
            currentControls.Add(entry);
            return curHeight + lbl.Size.Height + dp.Size.Height;
        }

		/// <summary>
		/// Ã¼Å©¹Ú½º¸¦ À§ÇÑ mapping. 
		/// combo¿¡¼­ ¸ðµÎ ÀÐ¾î¿È
		/// </summary>
        private int BuildCheckboxItem(string ItemName, int curHeight, string defValue) {
			// The default counts as checked only when it equals "true", ignoring case. The
			// checkbox's own text acts as its label, so the item is a single row.
			if (CompleteFirstTime) {
				if (defValue.ToLower() == "true") {
					setBoolValue(ItemName, true);
				} else {
					setBoolValue(ItemName, false);
				}
				return 0;
			} else {
				CntrlItem entry = null;
				int hBorder = (int) (ClientSize.Width * 0.05);
				bool isChanged = false;
				foreach (CntrlItem ci in changedControls) {
					if (ci.name == ItemName) {
						isChanged = true;
						entry = ci;
						break;
					}
				}
				CheckBox cb;

				if (!isChanged) {
					entry = new CntrlItem();
					entry.name = ItemName;
					entry.type = "checkbox";
					cb = new CheckBox();
					cb.Font = new Font("Verdana", 10, FontStyle.Regular);
					cb.Text = MultiLang.LangItem(ItemName);
					cb.Checked = getBoolValue(entry.name);
					entry.control = cb;
					// The handler is attached after Checked is initialized, so the stored state is
					// not recorded as a change.
					cb.CheckStateChanged += new EventHandler(ValueChanged);
				} else {
					cb = (CheckBox) entry.control;
				}
				cb.Location = new Point(hBorder, curHeight);
				cb.Width	= ClientSize.Width - hBorder * 2;
				Graphics g	= this.CreateGraphics();
				cb.Height	= (int) (g.MeasureString(cb.Text, cb.Font).Height * 1.1);
				g.Dispose();
				this.Controls.Add(cb);
				currentControls.Add(entry);
				return curHeight + cb.Size.Height;
			}
        }

		/// <summary>
		/// Focus given to the options control is passed on to the first control on the page.
		/// </summary>
		protected override void OnGotFocus(EventArgs e) {
			if (currentControls.Count > 0) {
				((CntrlItem)currentControls[0]).control.Focus();
			}
		}

		/// <summary>
		/// ÀÎÁõÇÒ °æ¿ì
		/// </summary>
        private void ValueChanged(object sender, EventArgs e) {
            // The sender is found by reference. It is skipped if it is already in changedControls,
            // so each entry is recorded at most once; otherwise its entry is looked up in
            // currentControls.
            Control cont = (Control) sender;
			bool changedByUser = false;
			foreach (CntrlItem ci in changedControls) {
				if (ci.control == cont) {
					changedByUser=true;
					break;
				}
			}
			if (!changedByUser) {
				foreach (CntrlItem ci in currentControls) {
					if (ci.control == cont) {
						changedControls.Add(ci);
						break;
					}
				}
			}
        }




		/// <summary>
		///  »õ·Î ¸¸µé¾îÁø ¸Þ´º¸¦ ¼±ÅÃ. ±× ¾ÈÀÇ Å¬¸¯ÀÌº¥Æ®. 
		/// </summary>
        private void mi_Click(object sender, EventArgs e) {
            // After the clicked item is checked, its position among the menu items is the page
            // index. This holds because page items come first, ahead of the separator and the
            // cancel item.
            foreach (MenuItem m in configPages.MenuItems) {
                m.Checked = false;
            } 
            MenuItem n = (MenuItem) sender;
            n.Checked = true;
            int page = 0;
            bool found = false;
			foreach (MenuItem m in configPages.MenuItems) {
				if (m.Checked) {
					found=true;
					break;
				}
				page++;
			}
			if (found) {
				ActivatePage(page);
			}
		}
		
		/// <summary>
		/// Nothing is rebuilt when the size already matches the parent. A resize happens only while
		/// the control is visible, and Parent must be set.
		/// </summary>
		public void ForceResize() {
			if (this.ClientSize.Width == this.Parent.ClientSize.Width &&
				this.ClientSize.Height == this.Parent.ClientSize.Height)
					return;
			forceResize(false);
		}

		private void forceResize(bool visibleNotMatters) {
			/// If it's not visible, no need to resize
			if (!(!this.Visible && !visibleNotMatters)) {
				this.ClientSize = new Size(Parent.ClientSize.Width, Parent.ClientSize.Height);
				// The page is rebuilt because every control width and position was computed from
				// the ClientSize at build time.
				ActivatePage(CurrentPage);
			}
		}
		
		/// <summary>
		/// Init sets this to true when the settings file did not exist yet.
		/// </summary>
		private static bool firstTimeStart;
		public static bool FirstTimeStart {
			get { return firstTimeStart; }
		}

		/// <summary>
		/// A stored language is returned as is. Otherwise the first word of the current culture's
		/// English name is matched, ignoring case, against the available languages, and the result
		/// is saved. For example "German (Germany)" becomes "GERMAN" and matches "German". With no
		/// match, "English" is used.
		/// </summary>
		public static string GetLanguage() {
			string language = getStrValue("language");
			if (language == "") {
				/// Setting default language to locale language
				string[] availLang = MultiLang.AvailableLanguages();
				string engName = System.Globalization.CultureInfo.CurrentCulture.EnglishName.ToUpper();
				int spaceIndex = engName.IndexOf(" ");
				if (spaceIndex > 0) {
					engName = engName.Substring(0, spaceIndex);
				}
				foreach (string lang in availLang) {
					if (engName == lang.ToUpper()) {
						language = lang;
					}
				}
				if (language == "") 
					language = "English";
				setStrValue("language", language);
			}
			return language;
		}

		private static string		filename;
		private static XmlDocument	propDoc;
		private static XmlNode		root;

		/// <summary>
		/// Init must run before any getter or setter, because they all use root and propDoc. A
		/// missing file is created with an empty options element and saved at once.
		/// </summary>
		public static void Init(string file, string workPath) {
			filename = workPath + "\\" + file;
			propDoc = new XmlDocument();
			propDoc.XmlResolver = null;
			if (System.IO.File.Exists(filename)) {
				firstTimeStart = false;
				propDoc.Load(filename);
			} else {
				firstTimeStart = true;
				propDoc.LoadXml("<options> </options>");
				propDoc.Save(filename);
			}
			root = propDoc.DocumentElement;
		}

		/// <summary>
		/// The value is the text of the first child of the root whose name matches. A missing
		/// option and an empty one both return "".
		/// </summary>
		public static string getStrValue(string propName) {
			string propValue = "";
			XmlNodeList xn = root.ChildNodes;
			foreach (XmlNode x in xn) {
				if (x.Name == propName) {
					propValue = x.InnerText;
					break;
				}
			}
			return propValue;
		}

		/// <summary>
		/// The stored text is parsed by position as four year digits, two month digits and two day
		/// digits. A missing or empty value returns DateTime.MinValue.
		/// </summary>
		public static DateTime getDateValue(string propName) {
			DateTime propValue = DateTime.MinValue;
			string propString = "";
			XmlNodeList xn = root.ChildNodes;
			foreach (XmlNode x in xn) {
				if (x.Name == propName) {
					propString = x.InnerText;
					break;
				}
			}
			if (propString != "") {
				propValue = new DateTime(Convert.ToInt32(propString.Substring(0,4)), Convert.ToInt32(propString.Substring(4,2)), Convert.ToInt32(propString.Substring(6,2)));
			}
			return propValue;
		}

		/// <summary>
		/// The text is parsed in base 10. Text that fails to parse returns 0, the same as a missing
		/// option.
		/// </summary>
		public static int getIntValue(string propName) {
			int propValue = 0;
			XmlNodeList xn = root.ChildNodes;
			foreach (XmlNode x in xn) {
				if (x.Name == propName) {
					try {
						propValue = Convert.ToInt32(x.InnerText, 10);
					} catch {
						// not to bother, no need for exception
					}
					break;
				}
			}
			return propValue;
		}
    
		/// <summary>
		/// "true" and "false" are matched ignoring case; any other text, or a missing option,
		/// returns false.
		/// </summary>
		public static bool getBoolValue(string propName) {
			bool propValue = false;
			XmlNodeList xn = root.ChildNodes;
			foreach (XmlNode x in xn) {
				if (x.Name == propName) {
					if (x.InnerText.ToLower() == "true") {
						propValue = true;
					} else if (x.InnerText.ToLower() == "false") {
						propValue = false;
					} else {
						return false;
					}
					break;
				}
			}
			return propValue;
		}
		
		/// <summary>
		/// The first character is skipped and three two-digit hex pairs are read, so "#FF8000"
		/// gives 255, 128, 0. A short or non-hex string returns Color.Empty.
		/// </summary>
		public static Color ConvertToColor(string colorRGB) {
			try {
				int red     = Convert.ToInt32(colorRGB.Substring(1, 2), 16);
				int green   = Convert.ToInt32(colorRGB.Substring(3, 2), 16);
				int blue    = Convert.ToInt32(colorRGB.Substring(5, 2), 16);
				return Color.FromArgb(red, green, blue);
			} catch {
				return Color.Empty;
			}
		}

		/// <summary>
		/// The first matching element is updated, or a new element is appended, and then the whole
		/// file is saved. The return value is true when the option already existed and false when
		/// it was added. propName must be a valid XML element name.
		/// </summary>
		public static bool setStrValue(string propName, string propValue) {
			XmlNodeList xn = root.ChildNodes;
			XmlNode changedXN = null;
			bool retValue = false;
			foreach (XmlNode x in xn) {
				if (x.Name == propName) {
					changedXN = x;
					retValue = true;
					break;
				}
			}
			if (retValue) {
				changedXN.InnerText = propValue;
			} else {
				XmlElement myNode = propDoc.CreateElement(propName);
				myNode.InnerText = propValue;
				root.AppendChild(myNode);	
			}
			propDoc.Save(filename);
			return retValue;
		}

		/// <summary>
		/// Works like setStrValue, but stores the integer's decimal text.
		/// </summary>
		public static bool setIntValue(string propName, int propValue) {
			XmlNodeList xn = root.ChildNodes;
			XmlNode changedXN = null;
			bool retValue = false;
			foreach (XmlNode x in xn) {
				if (x.Name == propName) {
					changedXN = x;
					retValue = true;
					break;
				}
			}
			if (retValue) {
				changedXN.InnerText = propValue.ToString();
			} else {
				XmlElement myNode = propDoc.CreateElement(propName);
				myNode.InnerText = propValue.ToString();
				root.AppendChild(myNode);	
			}
			propDoc.Save(filename);
			return retValue;
		}

		/// <summary>
		/// The value is written in lowercase, matching what getBoolValue and the checkbox defaults
		/// compare against.
		/// </summary>
		public static bool setBoolValue(string propName, bool propValue) {
			XmlNodeList xn = root.ChildNodes;
			XmlNode changedXN = null;
			bool retValue = false;
			foreach (XmlNode x in xn) {
				if (x.Name == propName) {
					changedXN = x;
					retValue = true;
					break;
				}
			}
			if (retValue) {
				changedXN.InnerText = propValue.ToString().ToLower();
			} else {
				XmlElement myNode = propDoc.CreateElement(propName);
				myNode.InnerText = propValue.ToString().ToLower();
				root.AppendChild(myNode);	
			}
			propDoc.Save(filename);
			return retValue;
		}

		/// <summary>
		/// The value is written as year, month and day with no separators. Month and day are padded
		/// to two digits, so month 3 becomes "03", and the year is written as is.
		/// </summary>
		public static bool setDateValue(string propName, DateTime propValue) {
			XmlNodeList xn = root.ChildNodes;
			XmlNode changedXN = null;
			bool retValue = false;
			foreach (XmlNode x in xn) {
				if (x.Name == propName) {
					changedXN = x;
					retValue = true;
					break;
				}
			}
			// Convert date to string
			string propString;
			string propMonth = propValue.Month.ToString();
			if (propMonth.Length == 1) 
				propMonth = '0' + propMonth;
			string propDay = propValue.Day.ToString();
			if (propDay.Length == 1) 
				propDay = '0' + propDay;
			propString = propValue.Year.ToString() + propMonth + propDay;
			if (retValue) {
				changedXN.InnerText = propString;
			} else {
				XmlElement myNode = propDoc.CreateElement(propName);
				myNode.InnerText = propString;
				root.AppendChild(myNode);	
			}
			propDoc.Save(filename);
			return retValue;
		}

    }
}
