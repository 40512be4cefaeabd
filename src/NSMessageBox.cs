/*
 * Shows a message panel inside the main form instead of a separate dialog. Init builds the one
 * shared instance and two menus. Show saves the form's current menu, hides the calling control,
 * fills the label and icon for the message type, and swaps in the OK menu or the Yes/No menu. A
 * menu click reverses those steps and raises MessageBoxClosed on the shared instance with the
 * matching DialogResult. Init must run before Show, and the shared instance must be placed in a
 * container, because ForceResize sizes it to its parent.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.IO;

namespace ZalviMex
{
    public class NSMessageBox : UserControl
    {
        private Bitmap ErrorIcon;
        protected Bitmap InfoIcon;
        private Bitmap QuestionIcon;
        private Bitmap warningIcon;

        protected Label lMessageType;
        protected PictureBox pbIndication;
        protected Label lMessageText;
        /// <summary>
        /// The one instance used by all the static methods; subscribers attach to MessageBoxClosed
        /// here.
        /// </summary>
        public static NSMessageBox self;

        /// <summary>
        /// The form's menu, saved by Show and put back by each click handler.
        /// </summary>
        private static MainMenu menuStorage;
        private static Form mainForm;
        /// <summary>
        /// The control that Show hid, made visible again on close; null when the main form itself
        /// called Show.
        /// </summary>
        private static Control lastCaller;
        private static MainMenu mbMenuOk;
        private static MainMenu mbMenuYesNo;

        public class MessageTypes
        {
            public const int Info = 0;
            public const int Question = 1;
            public const int Warning = 2;
            public const int Error = 3;
        }

        public delegate void MessageBoxClosedHandler(Object sender, MessageBoxClosedArgs e);

        /// <summary>
        /// Loads the four icons from this assembly's embedded resources; a missing resource makes
        /// construction throw.
        /// </summary>
        public NSMessageBox()
        {
          

            Stream s;
            Assembly Asm = Assembly.GetExecutingAssembly();
            s = Asm.GetManifestResourceStream("ZalviMex.images.information.png");
            InfoIcon = new Bitmap(s);
            s.Close();
            s = Asm.GetManifestResourceStream("ZalviMex.images.warning.png");
            warningIcon = new Bitmap(s);
            s.Close();
            s = Asm.GetManifestResourceStream("ZalviMex.images.error.png");
            ErrorIcon = new Bitmap(s);
            s.Close();
            s = Asm.GetManifestResourceStream("ZalviMex.images.question.png");
            QuestionIcon = new Bitmap(s);
            s.Close();

            lMessageType = new Label();
            lMessageText = new Label();
            // A smaller font is used on a SmartPhone so the text fits its smaller screen.
            if (AlbeDex.Platform == AlbeDex.Platforms.SmartPhone)
            {
                lMessageType.Font = new Font("Verdana", 9,FontStyle.Bold);
                lMessageText.Font = new Font("Verdana", 9,FontStyle.Regular);
            }
            else {
                lMessageType.Font = new Font("Verdana", 10, FontStyle.Bold);
                lMessageText.Font = new Font("Verdana", 10, FontStyle.Regular);
            }
            lMessageType.TextAlign = ContentAlignment.TopCenter;
            this.BackColor = Color.White;
            pbIndication = new PictureBox();
            pbIndication.SizeMode = PictureBoxSizeMode.StretchImage;
            this.Controls.Add(lMessageType);
            this.Controls.Add(lMessageText);
            this.Controls.Add(pbIndication);
        }
        
        /// <summary>
        /// Fills the parent's client area, so Parent must be set. For a 480x640 parent the icon is
        /// 128: it sits at (10,10) at 128x128, the type label at (138,64) at 342x63, and the text
        /// at (10,138) at 460x502.
        /// </summary>
        public void ForceResize()
        {
            this.ClientSize = new Size(this.Parent.ClientSize.Width, this.Parent.ClientSize.Height);
            int iconSize;
            if (this.ClientSize.Width > 320)
                iconSize = 128;
            else
                iconSize = 64;
            pbIndication.Location = new Point(10, 10);
               pbIndication.Size =  new Size(iconSize, iconSize);
            lMessageType.Location = new Point(10 + iconSize, (iconSize / 2));
            lMessageType.Size = new Size(this.ClientSize.Width  - iconSize -10, (iconSize / 2 -1));

            lMessageText.Location = new Point(10, iconSize + 10);
            lMessageText.Size = new Size(this.ClientSize.Width -20, this.ClientSize.Height - iconSize - 10);
        }

        /// <summary>
        /// Menu texts are read from MultiLang only here. The language must be set before Init, and
        /// a later SetLanguage does not change them.
        /// </summary>
        public static void Init(Form mForm)
        {
            mainForm = mForm;
            self = new NSMessageBox();
            self.Visible = false;
            mbMenuOk = new MainMenu();
            MenuItem mi = new MenuItem();
            mi.Text = MultiLang.LangItem("ok");
            mi.Click += new EventHandler(miOk_Click);
            mbMenuOk.MenuItems.Add(mi);

            mbMenuYesNo = new MainMenu();
            MenuItem mYes = new MenuItem();
            mYes.Text = MultiLang.LangItem("yes");
            mYes.Click += new EventHandler(miYes_Click);
            mbMenuYesNo.MenuItems.Add(mYes);
            MenuItem mNo = new MenuItem();
            mNo.Text = MultiLang.LangItem("no");
            mNo.Click += new EventHandler(miNo_Click);
            mbMenuYesNo.MenuItems.Add(mNo);
        }

        /// <summary>
        /// Each click handler undoes Show in the same steps: it hides the panel, restores the saved
        /// menu, shows the hidden caller again, then notifies subscribers.
        /// </summary>
        private static void miNo_Click(object sender, EventArgs e)
        {
            self.Visible = false;
            mainForm.Menu = menuStorage;
            if (lastCaller != null){
                lastCaller.Visible = true;
                lastCaller = null;
            }
            if (self.messageBoxClosed != null)
            {
                self.OnMessageBoxClosed(DialogResult.No);
            }
        }

        private static void miYes_Click(object sender, EventArgs e)
        {
            self.Visible = false;
            mainForm.Menu = menuStorage;
            if (lastCaller != null)
            {
                lastCaller.Visible = true;
                lastCaller = null;
            }
            if (self.messageBoxClosed != null)
            {
                self.OnMessageBoxClosed(DialogResult.Yes);
            }

        }

        private static void miOk_Click(object sender, EventArgs e)
        {
            self.Visible = false;
            mainForm.Menu = menuStorage;
            if (lastCaller != null)
            {
                lastCaller.Visible = true;
                lastCaller = null;
            }
            if (self.messageBoxClosed != null)
            {
                self.OnMessageBoxClosed(DialogResult.OK);
            }
        }

        public static void Show(object sender, string text, int mbType)
        {
            // Saved before any menu swap, so the close handlers can restore it.
            menuStorage = mainForm.Menu;
            if (sender != mainForm)
            {
                // Any sender other than the main form must be a Control, or this cast throws.
                lastCaller = (Control)sender;
                lastCaller.Visible = false;
            }
            else
                lastCaller = null;
            // An mbType outside MessageTypes matches no case. The form then keeps its own menu and
            // the labels keep their previous text, yet the panel is still shown.
            switch (mbType){
                case MessageTypes.Info:
                    mainForm.Menu = mbMenuOk;
                    self.lMessageType.Text = MultiLang.LangItem("information");
                    self.lMessageText.Text = text;
                    self.pbIndication.Image = self.InfoIcon;
                    break;
                case MessageTypes.Warning:
                    mainForm.Menu = mbMenuOk;
                    self.lMessageType.Text = MultiLang.LangItem("warning");
                    self.lMessageText.Text = text;
                    self.pbIndication.Image = self.warningIcon;
                    break;
                case MessageTypes.Error:
                    mainForm.Menu = mbMenuOk;
                    self.lMessageType.Text = MultiLang.LangItem("error");
                    self.lMessageText.Text = text;
                    self.pbIndication.Image = self.ErrorIcon;
                    break;
                case MessageTypes.Question:
                    mainForm.Menu = mbMenuYesNo;
                    self.lMessageType.Text = MultiLang.LangItem("question");
                    self.lMessageText.Text = text;
                    self.pbIndication.Image = self.QuestionIcon;
                    break;
            }
            self.Visible = true;
            // Runs on every Show, so the layout follows the parent's current size.
            self.ForceResize();
        }
       /// <summary>
       /// Backing delegate for the event; the click handlers test it for null before raising.
       /// </summary>
       private MessageBoxClosedHandler messageBoxClosed = null;
      /// <summary>
      /// The custom accessors lock the instance while combining delegates. Subscriptions last
      /// across messages, so every subscriber hears every close.
      /// </summary>
      public event MessageBoxClosedHandler MessageBoxClosed
      {
         add
         {
            lock (this)
            {
               this.messageBoxClosed += value;
            }
         }
         remove
         {
            lock (this)
            {
               this.messageBoxClosed -= value;
            }
         }
      }
      /// <summary>
      /// Callers check messageBoxClosed for null first; raising with no subscribers would throw here.
      /// </summary>
      protected virtual void OnMessageBoxClosed(DialogResult dr)
      {
         MessageBoxClosedArgs pArgs = new MessageBoxClosedArgs();
         pArgs.dialogResult = dr;
         this.messageBoxClosed(this, pArgs);
      }

   }
}
