/*
 * Draws a vertically scrolling list of fixed-height rows under an optional header, with an
 * optional scroll column on the right made of up and down arrow images and a draggable runner. The
 * control draws no item content itself: DrawList renders into the off-screen bmpList, raises
 * OnDrawListItem for each visible row, then OnDrawHeader and OnDrawEmptySpace, and copies the
 * bitmap to the screen. The scroll position is held as StartItem, the first visible row, plus
 * StartItemOffset, the pixels of that row hidden above the list area. The mouse, key and timer
 * handlers change these fields and CurrentItem and then call DrawList. Init must run before
 * anything is painted, and ForceResize sizes the control to its Parent, so the control needs a
 * parent first.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using System.Windows.Forms;
using System.Reflection;

namespace ZalviMex
{
    /// <summary>
    /// garnoTo List element ala vertical ListView
    /// </summary>
    public class TeldaFen : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Replaced in Init by the side of the square arrow image, so the column matches the arrow
        /// bitmaps.
        /// </summary>
        private int scrollBarWidth = 25;
        /// <summary>
        /// bmpList is the back buffer, sized to paintArea and recreated only when that size
        /// changes; bmpFreeSpace holds the drawing for the area below the last row.
        /// </summary>
        private Bitmap bmpList, bmpFreeSpace;

        /// <summary>
        /// eh is the row height in pixels, count the number of rows and headerHeight the pixels
        /// reserved at the top; rows are placed below the header.
        /// </summary>
        private int count, eh, headerHeight;
        private ArrayList items;

        /// <summary>
        /// Set on a press only when the list is taller than the area below the header; OnMouseMove
        /// does nothing without it and OnMouseUp clears it.
        /// </summary>
        bool mouseDown = false;
        /// <summary>
        /// Shared by the handlers to note that the list must be redrawn before they return.
        /// </summary>
        bool redraw = false;

        /// <summary>
        /// Client rectangle at the origin, refreshed by ForceResize; a zero width or height means
        /// the control has not been laid out yet.
        /// </summary>
        private Rectangle paintArea;
        /// <summary>
        /// CurrentItem is the selected row or -1 for none; EndItem is the last row drawn by the
        /// latest DrawList.
        /// </summary>
        int CurrentItem, EndItem;
        /// <summary>
        /// FullHeight is eh * count, the height of the whole list in pixels.
        /// </summary>
        int StartItem, FullHeight, EndItemOffset;
        int StartItemOffset;
        /// <summary>
        /// Set by Init; OnPaint returns at once until then.
        /// </summary>
        bool ready;

        Rectangle srcRect, destRect;
        /// <summary>
        /// Treats Aquamarine as transparent when bitmaps are drawn through it.
        /// </summary>
        ImageAttributes ia;
        SolidBrush bg;

        Font workFont = new Font("", 10, FontStyle.Regular);
        SolidBrush workBrush = new SolidBrush(Color.Black);
        Pen workPen = new Pen(Color.Black);

        /// <summary>
        /// Re-entry guard for DrawList; OnMouseMove and DrawNow return early while it is set.
        /// </summary>
        bool drawing = false;

        bool scrollBar;
        /// <summary>
        /// mouseDownY follows the pointer during a drag, while mouseInitialDownY keeps the press
        /// position for the tap test in OnMouseUp.
        /// </summary>
        int mouseDownY, mouseDownX;
        int mouseInitialDownY, mouseInitialDownX;
        int initialOffset, listStartY;

        /// <summary>
        /// While checkDoubleClick is true a second press on the selected row counts as a double
        /// tap; the timer closes that window after 500 ms.
        /// </summary>
        Timer dblClickTimer;
        bool checkDoubleClick;

        /// <summary>
        /// The arrow bitmaps are strips of square frames: frame 0 at X 0 is the normal look and
        /// frame 1 at X equal to the height is the pressed look.
        /// </summary>
        Bitmap arrowUp;
        private Rectangle arrowUpSrc = new Rectangle();
        private Rectangle arrowUpDst = new Rectangle();
        bool arrowUpPressed = false;

        Bitmap arrowDown;
        private Rectangle arrowDownSrc = new Rectangle();
        private Rectangle arrowDownDst = new Rectangle();
        bool arrowDownPressed = false;

        /// <summary>
        /// The runner is the scroll thumb and is drawn whole.
        /// </summary>
        Bitmap runner;
        private Rectangle runnerSrc = new Rectangle();
        private Rectangle runnerDst = new Rectangle();

        /// <summary>
        /// Track length for the runner's top: the area height minus the header, both arrows and the
        /// runner itself.
        /// </summary>
        int workHeight;
        /// <summary>
        /// CurrentItem at the start of a press or key; comparing against it later decides whether
        /// OnSoftSelectItem is raised.
        /// </summary>
        int OldSelected;

        #region Public EventHandlers
        public event DrawListItemHandler OnDrawListItem;
        public delegate void DrawListItemHandler(object sender, DrawListItem e);

        public event DrawEmptySpaceHandler OnDrawEmptySpace;
        public delegate void DrawEmptySpaceHandler(object sender, DrawEmptySpace e);

        public event DrawHeaderHandler OnDrawHeader;
        public delegate void DrawHeaderHandler(object sender, DrawHeader e);

        public event ItemSelectedHandler OnSelectItem;
        public delegate void ItemSelectedHandler(object sender, ItemSelectedArgs e);

        public event HeaderMouseDownHandler OnHeaderMouseDown;
        public delegate void HeaderMouseDownHandler(object sender, HeaderMouseDownArgs e);
        public event HeaderMouseMoveHandler OnHeaderMouseMove;
        public delegate void HeaderMouseMoveHandler(object sender, HeaderMouseMoveArgs e);
        public event HeaderMouseUpHandler OnHeaderMouseUp;
        public delegate void HeaderMouseUpHandler(object sender, HeaderMouseUpArgs e);

        public event SoftItemSelectedHandler OnSoftSelectItem;
        public delegate void SoftItemSelectedHandler(object sender, ItemSelectedArgs e);

        public event ShiftHandler OnShift;
        public delegate void ShiftHandler(object sender, ShiftArgs e);
        #endregion

        public TeldaFen()
        {
            // -1 marks "not set"; ForceResize turns a StartItem of -1 into 0.
            EndItem = StartItem = CurrentItem = -1;
            paintArea = new Rectangle();
            paintArea.X = 0;
            paintArea.Y = 0;
            paintArea.Width = 0;
            paintArea.Height = 0;
            ready = false;

            srcRect = new Rectangle();
            destRect = new Rectangle();
            ia = new ImageAttributes();
            // Pixels of exactly Aquamarine become transparent in every DrawImage call that passes
            // ia.
            ia.SetColorKey(Color.Aquamarine, Color.Aquamarine);

            dblClickTimer = new Timer();
            dblClickTimer.Interval = 500;
            dblClickTimer.Tick += new EventHandler(dblClickTimer_Tick);
            checkDoubleClick = false;

            Assembly current;

            current = Assembly.GetExecutingAssembly();

            // Screens wider than 320 pixels get the big images; the images also decide the scroll
            // column width and runner size.
            if (Screen.PrimaryScreen.Bounds.Width > 320)
            {
                System.IO.Stream s = current.GetManifestResourceStream(
                    "ZalviMex.images.arrow_up_big.png");
                arrowUp = new Bitmap(s);
                s.Close();

                s = current.GetManifestResourceStream(
                    "ZalviMex.images.arrow_down_big.png");
                arrowDown = new Bitmap(s);
                s.Close();

                s = current.GetManifestResourceStream(
                    "ZalviMex.images.runner_big.png");
                runner = new Bitmap(s);
                s.Close();
            }
            else
            {
                System.IO.Stream s = current.GetManifestResourceStream(
                    "ZalviMex.images.arrow_up_small.png");
                    arrowUp = new Bitmap(s);
                s.Close();

                s = current.GetManifestResourceStream(
                    "ZalviMex.images.arrow_down_small.png");
                arrowDown = new Bitmap(s);
                s.Close();

                s = current.GetManifestResourceStream(
                    "ZalviMex.images.runner_small.png");
                runner = new Bitmap(s);
                s.Close();
            }

            // The arrow rectangles are squares with the bitmap height as side, so each picks one
            // frame out of the strip.
            arrowUpSrc.Width = arrowUpDst.Width = arrowUpSrc.Height = arrowUpDst.Height = arrowUp.Height;
            arrowDownSrc.Width = arrowDownDst.Width = arrowDownSrc.Height = arrowDownDst.Height = arrowDown.Height;
            runnerSrc.Width = runnerDst.Width = runner.Width;
            runnerSrc.Height = runnerDst.Height = runner.Height;

            // This interval is replaced by 500 when an arrow is pressed and by 50 while repeating.
            UpDownTimer.Interval = 300;
            UpDownTimer.Tick += new EventHandler(UpDownTimer_Tick);
        }

        /// <summary>
        /// Scrolls to the top without touching the selection.
        /// </summary>
        private void SetToStart()
        {
            StartItemOffset = 0;
            StartItem = 0;
        }

        /// <summary>
        /// Set list to it's start if it is first time 
        /// </summary>
        public void Set2Start()
        {
            SetToStart();
            // SmartPhone starts with the first item selected, while other platforms start with no
            // selection.
            if (AlbeDex.Platform == AlbeDex.Platforms.SmartPhone)
                CurrentItem = 0;
            else
                CurrentItem = -1;
            ForceResize();
        }

        /// <summary>
        /// Initialize list
        /// </summary>
        public void Init(int elementHeight, int quantity, int header,
            Color bgColor, bool scrbar, bool setFirst)
        {
            scrollBar = scrbar;
            // Taken from the arrow rectangle set in the constructor, whose width equals the arrow
            // image height.
            scrollBarWidth = arrowUpDst.Width;
            eh = elementHeight;
            count = quantity;
            headerHeight = header;
            FullHeight = eh * count;

            items = new ArrayList(count);
            bg = new SolidBrush(bgColor);
            ready = true;

            StartItem = 0;
            StartItemOffset = 0;
            if (setFirst)
                CurrentItem = 0;
            else
                CurrentItem = -1;
            ForceResize();
        }

        /// <summary>
        /// Erasing is skipped because DrawList covers the whole client area with bmpList, which
        /// avoids a flash of background.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // do nothing
        }

        /// <summary>
        /// Does nothing until Init has run, then renders through DrawList onto the paint Graphics.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!ready)
                return;

            Graphics g = e.Graphics;

            DrawList(ref g);
        }

        /// <summary>
        /// Fills the parent's client area, resets paintArea, recomputes workHeight and redraws when
        /// visible. Example: height 320, header 20, arrows 25 each and runner 30 give workHeight
        /// 220.
        /// </summary>
        public void ForceResize()
        {
            this.Location = new System.Drawing.Point(0, 0);
            this.ClientSize = new System.Drawing.Size
                (this.Parent.ClientSize.Width, this.Parent.ClientSize.Height);

            paintArea.X = 0;
            paintArea.Y = 0;
            paintArea.Width = this.ClientSize.Width;
            paintArea.Height = this.ClientSize.Height;

            // Still -1 from the constructor when Init has not run yet.
            if (StartItem == -1)
            {
                StartItem = 0;
            }

            workHeight = paintArea.Height - headerHeight - arrowDown.Height -
                arrowUp.Height - runnerSrc.Height;
            
            if (this.Visible)
            {
                Graphics g = this.CreateGraphics();
                DrawList(ref g);
                g.Dispose();
            }

        }

        public int getCurrentItem()
        {
            return CurrentItem;
        }

        /// <summary>
        /// Indexes outside 0 to count - 1 are ignored; no redraw happens here, so callers draw with
        /// DrawNow.
        /// </summary>
        public void setCurrentItem(int item)
        {
            if (!(item < 0 || item >= count))
            {
                CurrentItem = item;
            }
        }

        /// <summary>
        /// Ends the double-tap window opened by OnMouseDown.
        /// </summary>
        void dblClickTimer_Tick(object sender, EventArgs e)
        {
            dblClickTimer.Enabled = false;
            checkDoubleClick = false;
        }

        /// <summary>
        /// True when the scroll position in pixels is past the largest allowed, FullHeight minus
        /// the area below the header, and the list is taller than that area; callers then use
        /// SetToEnd. Example: FullHeight 600, height 320, header 20 give a maximum of 300, so
        /// StartItem 11 with offset 0 (330) returns true.
        /// </summary>
        bool listTooHigh()
        {
            if (StartItem * eh + StartItemOffset > FullHeight - paintArea.Height + headerHeight)
            {
                // list is higher than screen 
                if (count * eh < paintArea.Height - headerHeight)
                    return false;
                else
                    return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Record whether the current press began in the scroll column or the header, so moves and
        /// the release go to the same handling; OnMouseUp clears both.
        /// </summary>
        bool ScrollBarActive = false;
        bool HeaderActive = false;

        /// <summary>
        /// Auto-repeat for a held arrow: each tick turns the timer off, moves one row and turns it
        /// on again at 50 ms unless an end was reached; OnMouseUp stops it.
        /// </summary>
        Timer UpDownTimer = new Timer();
        private void UpDownTimer_Tick(object sender, EventArgs e)
        {
            bool atEnd = false;
            UpDownTimer.Enabled = false;

            // for version with listviews in two nested panels it's needed to
            // const redrawing list
            redraw = false;

            if (arrowUpPressed)
            {
                // Moves one row up and keeps StartItemOffset; below 0 it snaps to the top and
                // counts as the end.
                StartItem--;
                if (StartItem < 0)
                {
                    SetToStart();
                    atEnd = true;
                }
                redraw = true;
            }
            else if (arrowDownPressed)
            {
                // Moves one row down; passing the end snaps to SetToEnd and stops the repeat.
                StartItem++;
                if (listTooHigh())
                {
                    SetToEnd();
                    atEnd = true;
                }
                redraw = true;
            }

            if (redraw)
            {
                Graphics g = this.CreateGraphics();
                DrawList(ref g);
                g.Dispose();

                // At either end the timer stays off, so holding the arrow no longer repeats.
                if (!atEnd)
                {
                    UpDownTimer.Interval = 50;
                    UpDownTimer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Runner drag state; CurrentPositionInitial is the scroll position in pixels at the press,
        /// and drags are measured from it and runnerInitialY.
        /// </summary>
        bool runnerActive = false;
        int runnerInitialY = 0;
        int StartItemOffsetInitial = 0;
        int StartItemInitial = 0;
        int CurrentPositionInitial = 0;
        
        /// <summary>
        /// Routes a press to the scroll column, a row or the header, records the press point, and
        /// arms drag scrolling only when the list is taller than the area.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            int num, i;
            redraw = false;
            // Saved so OnMouseUp can tell whether the press and drag changed the selection.
            OldSelected = CurrentItem;

            if (paintArea.Height == 0 || paintArea.Width == 0)
                return;

            // Where the scroll bar is drawn, presses in its column below the header are handled as
            // arrow, runner or page clicks. A page click moves by the number of whole rows that fit.
            if (scrollBar && paintArea.Height < FullHeight && e.Y > headerHeight && e.X > paintArea.Width - scrollBarWidth)
            {
                ScrollBarActive = true;

                if (arrowUpDst.Contains(e.X, e.Y))
                {
                    arrowUpPressed = true;
                    StartItem--;
                    if (StartItem < 0)
                    {
                        SetToStart();
                    }
                    redraw = true;

                    // The first repeat waits 500 ms; later repeats in UpDownTimer_Tick come every
                    // 50 ms.
                    UpDownTimer.Interval = 500;
                    UpDownTimer.Enabled = true;
                }
                else if (arrowDownDst.Contains(e.X, e.Y))
                {
                    arrowDownPressed = true;
                    StartItem++;
                    if (listTooHigh())
                    {
                        SetToEnd();
                    }
                    redraw = true;

                    UpDownTimer.Interval = 500;
                    UpDownTimer.Enabled = true;
                }
                else if (runnerDst.Contains(e.X, e.Y))
                {
                    // Only records the start; the runner moves in OnMouseMove.
                    runnerActive = true;
                    runnerInitialY = e.Y;
                    StartItemOffsetInitial = StartItemOffset;
                    StartItemInitial = StartItem;
                    CurrentPositionInitial = StartItem * eh + StartItemOffset;
                }
                else if (e.Y > headerHeight + arrowUpDst.Height && e.Y < runnerDst.Y)
                {
                    // Example: height 320, header 20 and eh 30 give 10 rows per page.
                    i = (paintArea.Height-headerHeight)/eh;
                    StartItem -= i;
                    if (StartItem < 0)
                    {
                        SetToStart();
                    }
                    redraw = true;
                }
                else if (e.Y > runnerDst.Y+runnerDst.Height && e.Y < paintArea.Height - arrowDownDst.Height)
                {
                    i = (paintArea.Height-headerHeight)/eh;
                    StartItem += i;
                    if (listTooHigh())
                    {
                        SetToEnd();
                    }
                    redraw = true;
                }
            }
            else
            {
                // calculate clicked string
                if (e.Y > headerHeight)
                {
                    // Row under the pointer. Example: StartItem 5, offset 12, e.Y 80, header 20,
                    // eh 30: (80 + 12 - 20) / 30 = 2, so row 7.
                    num = StartItem + (e.Y + StartItemOffset - headerHeight) / eh;
                    if (num >= count)		// pointer exceeds area
                        return;

                    // A first press on the selected row opens the double-tap window; a second one
                    // inside it closes the window and raises OnSelectItem.
                    if (num == CurrentItem)
                    {
                        if (!checkDoubleClick)
                        {
                            checkDoubleClick = true;
                            dblClickTimer.Enabled = true;
                        }
                        else if (checkDoubleClick)
                        {
                            checkDoubleClick = false;
                            dblClickTimer.Enabled = false;
                            OnSelectItemInternal(CurrentItem);
                        }
                    }
                    else if (num != CurrentItem)
                    {
                        // A press on another row selects it and opens the window, so a quick
                        // second press on that row also raises OnSelectItem.
                        CurrentItem = num;
                        redraw = true;
                        if (!checkDoubleClick)
                        {
                            checkDoubleClick = true;
                            dblClickTimer.Enabled = true;
                        }
                    }
                }
                else
                {
                    // Header presses are passed on, and later moves and the release go to the
                    // header events.
                    HeaderActive = true;
                    OnHeaderMouseDownInternal(new Point(e.X, e.Y));
                    redraw = true; 
                }
            }

            mouseDownX = mouseInitialDownX = e.X;
            mouseDownY = mouseInitialDownY = e.Y;

            // When all rows fit, mouseDown stays false, so OnMouseMove will not scroll.
            if (count * eh <= paintArea.Height-headerHeight)
            {
                // not use mouse scroll
                if (redraw)
                {
                    Graphics g = this.CreateGraphics();
                    DrawList(ref g);
                    g.Dispose();
                }
            }
            else
            {
                initialOffset = StartItemOffset;
                mouseDown = true;
                if (redraw)
                {
                    Graphics g = this.CreateGraphics();
                    DrawList(ref g);
                    g.Dispose();
                }
            }
        }

        /// <summary>
        /// Keeps a move from being handled while a previous one is still running; OnMouseUp also
        /// clears it.
        /// </summary>
        bool MoveProcessing = false;
        // currentY - top position of header string for now
        int CurrentYposition = 0;
        /// <summary>
        /// Handles a drag only while mouseDown is set: a runner drag maps track pixels to list
        /// pixels, a header drag goes to OnHeaderMouseMove, and a list drag moves the content with
        /// the pointer.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (MoveProcessing || drawing)
            {
                return;
            }

            if (eh <= 0 || !mouseDown)
                return;

            if (paintArea.Height == 0 || paintArea.Width == 0)
                return;

            if (count * eh <= paintArea.Height - headerHeight)
                return;

            MoveProcessing = true;

            int dy, pos;
            redraw = false;

            if (ScrollBarActive)
            {
                // Any drag in the scroll column clears the selection.
                CurrentItem = -1;

                if (runnerActive)
                {
                    // The runner moves only while its last drawn position lies inside the track
                    // between the arrows.
                    if (!(runnerDst.Y < headerHeight + arrowUp.Height ||
                        runnerDst.Y + runner.Height > paintArea.Height - arrowDown.Height))
                    {

                        dy = e.Y - runnerInitialY;

                        if (workHeight == 0)
                        {
                            workHeight = paintArea.Height - headerHeight - arrowDown.Height -
                                arrowUp.Height - runnerSrc.Height;
                        }

                        // Scales runner pixels to list pixels. Example: maximum scroll 300 and
                        // workHeight 220, so dragging 44 pixels scrolls 300 * 44 / 220 = 60
                        // pixels.
                        dy = (int)Math.Round((double)
                            (FullHeight - paintArea.Height + headerHeight) * dy / workHeight);

                        // Measured from the press, not the last move, so the runner follows the
                        // pointer without building up rounding errors.
                        pos = CurrentPositionInitial + dy;
                        if (pos < 0)
                        {
                            SetToStart();
                        }
                        else if (pos > FullHeight - paintArea.Height + headerHeight)
                        {
                            SetToEnd();
                        }
                        else
                        {
                            // Splits pixels into row and offset. Example: pos 95 and eh 30 give
                            // StartItem 3 and offset 5.
                            StartItem = pos / eh;
                            StartItemOffset = pos - StartItem * eh;
                        }
                    }

                    redraw = true;
                }
            }
            else if (HeaderActive)
            {
                OnHeaderMouseMoveInternal(new Point(e.X, e.Y));
            }
            else
            {
                // A list drag clears the selection; OnMouseUp selects again only when the release
                // counts as a tap.
                CurrentItem = -1;

                // The finger moved down, so the content follows it and the earlier items come into
                // view. Each row boundary crossed moves to the previous item and adds eh to the
                // offset.
                if (e.Y > mouseDownY)       // - scroll up
                {
                    dy = e.Y - mouseDownY;
                    StartItemOffset -= dy;

                    if (StartItemOffset < 0)
                    {
                        // Whole rows to step back, rounded up. Example: offset -40 and eh 30 give
                        // rows = (29 + 40) / 30 = 2, so StartItem drops by 2 and the offset
                        // becomes 20.
                        int rows = (eh - 1 - StartItemOffset) / eh;
                        StartItem -= rows;
                        StartItemOffset += eh * rows;

                        // Scrolling above the first row stops at the top.
                        if (StartItem < 0)
                        {
                            StartItem = 0;
                            StartItemOffset = 0;
                        }
                    }


                    redraw = true;
                }

                // The pointer moved up, so later items come into view.
                if (e.Y < mouseDownY)        // scroll down
                {
                    dy = mouseDownY - e.Y;
                    StartItemOffset += dy;

                    if (StartItemOffset > eh)
                    {
                        // Carries whole rows out of the offset. Example: offset 75 and eh 30 add 2
                        // to StartItem and leave 15.
                        StartItem += StartItemOffset / eh;
                        StartItemOffset -= eh * (StartItemOffset / eh);

                        if (StartItemOffset < 0) 
                        {
                            StartItemOffset = 0;
                        }
                    }

                    // When the rows from StartItem would end above the bottom, the list snaps so
                    // the last row ends at the bottom. Example: area 310, eh 30, count 20,
                    // StartItem 10, offset 25: EndItem 20 becomes 19, StartItem 9, offset |310 -
                    // 330| = 20.
                    EndItem = StartItem + (paintArea.Height - headerHeight) / eh;
                    if (EndItem >= count - 1 && (EndItem - StartItem + 1) * eh - StartItemOffset < paintArea.Height - headerHeight)
                    {
                        if (EndItem > count - 1)
                            EndItem = count - 1;
                        StartItem = EndItem - (paintArea.Height - headerHeight) / eh;
                        StartItemOffset = Math.Abs((paintArea.Height - headerHeight) - eh * (EndItem - StartItem + 1));
                    }

                    redraw = true;
                }

                // Each move applies only the distance since the previous event.
                mouseDownY = e.Y;
            }

            if (redraw)
            {
                Graphics g = this.CreateGraphics();
                DrawList(ref g);
                g.Dispose();
            }

            MoveProcessing = false;
        }

        /// <summary>
        /// Scrolls so the bottom of the last row meets the bottom of the area. Example: area 310
        /// below the header, eh 30, count 20: 10 whole rows fit with 10 pixels left, so StartItem 9
        /// and offset 11 * 30 - 310 = 20. With an area of 300 it gives StartItem 10 and offset 0.
        /// </summary>
        private void SetToEnd()
        {
            EndItem = count - 1;

            int fullCount = (paintArea.Height - headerHeight) / eh;
            if (fullCount * eh < paintArea.Height - headerHeight)
            {
                StartItem = EndItem - fullCount;
                fullCount++;        // count and additional item if end

                StartItemOffset = fullCount * eh - (paintArea.Height - headerHeight);
            }
            else
            {
                StartItem = EndItem - fullCount + 1;
                StartItemOffset = 0;
            }
        }

        /// <summary>
        /// Ends any press: stops the arrow repeat and drag, routes the release, raises
        /// OnSoftSelectItem when the selection differs from the press, and redraws.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            UpDownTimer.Enabled = false;
            MoveProcessing = false;
            mouseDown = false;
            redraw = false;

            if (ScrollBarActive)
            {
                // Releasing in the scroll column redraws so the arrows show their normal frame
                // again.
                arrowUpPressed = false;
                arrowDownPressed = false;
                runnerActive = false;
                redraw = true;
            }
            else if (HeaderActive)
            {
                OnHeaderMouseUpInternal(new Point(e.X, e.Y));
            }
            else
            {
                // A release within 8 pixels of the press over a row counts as a tap and selects the
                // item under the pointer. Larger moves count as a drag and leave the selection as
                // the drag cleared it.
                int num = StartItem + (e.Y + StartItemOffset - headerHeight) / eh;
                // Counted from the start of the press, not from the last move, so a slow drag
                // still counts as a drag.
                if (Math.Abs(mouseInitialDownY - e.Y) < 8 && num < count)
                {
                    CurrentItem = num;
                    redraw = true;
                }
            }

            // Raised at most once per press; after a drag that cleared the selection the number is
            // -1.
            if (CurrentItem != OldSelected)
            {
                OldSelected = CurrentItem;
                OnSoftSelectItemInternal(CurrentItem);
            }

            ScrollBarActive = false;
            HeaderActive = false;

            if (redraw)
            {
                Graphics g = this.CreateGraphics();
                DrawList(ref g);
                g.Dispose();

                redraw = false;
            }
        }

        /// <summary>
        /// For attaching to another control's KeyDown event; marks the key handled there.
        /// </summary>
        public void OnKeyDownExt(object sender, KeyEventArgs e)
        {
            OnKeyDownMy(e);
            e.Handled = true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            OnKeyDownMy(e);
        }

        /// <summary>
        /// Moves the selection with Down/S and Up/W, selects with Return/Space and raises OnShift
        /// for Left/A and Right/D. Returns whether the list was redrawn, and does nothing while
        /// hidden.
        /// </summary>
        private bool OnKeyDownMy(KeyEventArgs e)
        {
            bool drawNeeds;

            if (!this.Visible)
                return false;

            OldSelected = CurrentItem;
            drawNeeds = false;
            switch (e.KeyCode)
            {
                case Keys.Down:
            case Keys.S:
                // With no selection, the first key selects the first fully shown row: StartItem,
                // or the next one when StartItem is partly hidden; a result past the end wraps to
                // row 0.
                if (CurrentItem == -1)
                {
                    if (StartItemOffset == 0)
                        CurrentItem = StartItem;
                    else
                        CurrentItem = StartItem + 1;
                    if (CurrentItem >= count)
                        CurrentItem = 0;

                    drawNeeds = true;
                }
                else if (CurrentItem < count - 1)
                {
                    CurrentItem++;
                    drawNeeds = true;
                }

                // Keeps the selection in view when the list is taller than the area: the last row
                // scrolls to the end, and a selection just before EndItem from the last draw
                // scrolls one row down.
                if (FullHeight > paintArea.Height - headerHeight)
                {
                    if (CurrentItem == count - 1)
                    {
                        SetToEnd();
                    }
                    else if (CurrentItem + 1 == EndItem)
                    {
                        StartItem++;
                    }
                }
                break;
                case Keys.Up:
            case Keys.W:
                if (CurrentItem == -1)
                {
                    if (StartItemOffset == 0)
                        CurrentItem = StartItem;
                    else
                        CurrentItem = StartItem + 1;
                    if (CurrentItem >= count)
                        CurrentItem = 0;

                    drawNeeds = true;
                }
                else if (CurrentItem - 1 >= 0)
                {
                    CurrentItem--;
                    drawNeeds = true;

                    // When the row above the new selection is above StartItem, the list scrolls so
                    // that row is first, never below 0.
                    if (CurrentItem - 1 < StartItem)
                    {
                        if (StartItemOffset == 0 && CurrentItem == 0)
                        {
                            StartItem = CurrentItem - 1;
                            if (StartItem < 0)
                                StartItem = 0;
                        }
                        else
                        {
                            StartItem = CurrentItem - 1;
                            if (StartItem < 0)
                            {
                                StartItem = 0;
                            }
                        }
                    }
                }
                break;
                case Keys.Return:
            case Keys.Space:
                // Without a selection Return and Space do nothing.
                if (CurrentItem != -1)
                {
                    drawNeeds = true;
                    OnSelectItemInternal(CurrentItem);
                }
                break;
                case Keys.Left:
            case Keys.A:
                // Only raises OnShift; the list itself does not move, but it is redrawn.
                OnShiftInternal(true /*left*/, false /*right*/);
                drawNeeds = true;
                break;
                case Keys.Right:
            case Keys.D:
                OnShiftInternal(false, true);
                drawNeeds = true;
                break;
            }

            // Any selection change from the keys is reported as a soft select and forces a redraw.
            if (CurrentItem != OldSelected)
            {
                drawNeeds = true;
                OldSelected = CurrentItem;
                OnSoftSelectItemInternal(CurrentItem);
            }

            if (drawNeeds)
            {
                Graphics g = this.CreateGraphics();
                DrawList(ref g);
                g.Dispose();
            }

            return drawNeeds;
        }

        /// <summary>
        /// Public redraw; a call made during a redraw is dropped rather than queued.
        /// </summary>
        public void DrawNow()
        {
            if (drawing)
                return;

            Graphics g = this.CreateGraphics();
            DrawList(ref g);
            g.Dispose();
        }

        /// <summary>
        /// Renders into bmpList and copies it to g. Before drawing it fixes the scroll position:
        /// past the end snaps to SetToEnd, and a selection on row 0 or StartItem clears the offset
        /// while no drag is running. Rows go first, then the header over them, then the scroll
        /// column, then the empty space.
        /// </summary>
        private void DrawList(ref Graphics g)
        {
            int yPos;
            bool selected;
            Graphics offGraphics;

            // Blocks re-entry; every exit path clears drawing again.
            if (!drawing)
                drawing = true;
            else
                return;

            if (!this.Visible)
                drawing = false;
            else
            {

                if (paintArea.Height == 0 || paintArea.Width == 0)
                {
                    // ForceResize calls DrawList, which returns at once here because drawing is
                    // already set.
                    ForceResize();
                    if (paintArea.Height == 0 || paintArea.Width == 0)
                    {
                        drawing = false;
                        return;
                    }
                }

                if (listTooHigh())
                {
                    SetToEnd();
                }

                // Outside a drag, a selected first row is shown whole.
                if (CurrentItem == 0 && !mouseDown)
                    StartItemOffset = 0;
                if (CurrentItem == StartItem && !mouseDown)
                {
                    StartItemOffset = 0;
                }

                // One row more than fits, for the partly shown row at the bottom, limited to count
                // - 1. Example: area 300, eh 30, StartItem 5 gives EndItem 16.
                EndItem = StartItem + (paintArea.Height - headerHeight) / eh + 1;
                if (count <= EndItem)
                    EndItem = count - 1;

                // CurrentYposition becomes the scroll position in pixels, and the first row starts
                // StartItemOffset pixels above the list area.
                CurrentYposition = StartItem * eh;
                listStartY = 0 - StartItemOffset;
                yPos = listStartY;
                CurrentYposition += StartItemOffset;

                // Scroll bar
                runnerDst.X = paintArea.Width - scrollBarWidth;
                if (workHeight == 0)
                {
                    workHeight = paintArea.Height - headerHeight - arrowDown.Height -
                        arrowUp.Height - runnerSrc.Height;
                }
                // The runner's top is the arrow bottom plus the scrolled pixels scaled into
                // workHeight. Example: header 20, arrow 25, FullHeight 1000, paintArea.Height 320,
                // so 700 scrollable pixels; at CurrentYposition 350 and workHeight 250 the runner
                // sits at 20 + 25 + 125 = 170.
                runnerDst.Y = headerHeight + arrowUpDst.Height + CurrentYposition * workHeight /
                    Math.Max(1, FullHeight - paintArea.Height + headerHeight);
                runnerSrc.Y = runnerSrc.X = 0;

                // A runner placed above the track resets the list to the top and places the runner
                // again.
                if (scrollBar && paintArea.Height < FullHeight && runnerDst.Y < headerHeight + arrowUp.Height)
                {
                    StartItem = 0;
                    StartItemOffset = 0;

                    EndItem = StartItem + (paintArea.Height - headerHeight) / eh + 1;
                    if (count <= EndItem)
                        EndItem = count - 1;

                    CurrentYposition = StartItem * eh;
                    listStartY = 0 - StartItemOffset;
                    yPos = listStartY;
                    CurrentYposition += StartItemOffset;

                    // Scroll bar
                    runnerDst.X = paintArea.Width - scrollBarWidth;
                    runnerDst.Y = headerHeight + arrowUpDst.Height + CurrentYposition * workHeight /
                        (FullHeight - paintArea.Height + headerHeight);
                    runnerSrc.Y = runnerSrc.X = 0;
                }

                // Rows are narrower when the scroll column is shown, so they do not draw under it.
                if (scrollBar && paintArea.Height < FullHeight)
                    srcRect.Width = paintArea.Width - scrollBarWidth;
                else
                    srcRect.Width = paintArea.Width;

                // The buffer is reused while its size matches the area.
                if (!(bmpList != null && bmpList.Height == paintArea.Height && bmpList.Width == paintArea.Width))
                {
                    if (bmpList != null)
                        bmpList.Dispose();
                    bmpList = new Bitmap(paintArea.Width, paintArea.Height);
                }

                offGraphics = Graphics.FromImage(bmpList);
                offGraphics.FillRectangle(bg, paintArea);

                srcRect.X = 0;
                srcRect.Y = 0;
                srcRect.Height = eh;

                destRect.X = 0;
                destRect.Y = 0;

                destRect.Width = srcRect.Width;
                destRect.Height = eh;

                // Draw list
                for (int i = StartItem; i <= EndItem; i++)
                {
                    if (CurrentItem == i)
                        selected = true;
                    else
                        selected = false;

                    destRect.Y = yPos + headerHeight;
                    OnDrawListItemInternal(ref offGraphics, i, srcRect.Width, eh, selected, destRect);

                    yPos += eh;
                }
                
                // The header is drawn after the rows, so it covers any row scrolled up into it.
                if (headerHeight > 0)
                {
                    OnDrawHeaderInternal(ref offGraphics, paintArea.Width, headerHeight);
                    
                    destRect.X = 0;
                    destRect.Y = 0;
                    destRect.Width = paintArea.Width;
                    destRect.Height = headerHeight;
                }

                // Draw Scroll bar
                if (scrollBar && paintArea.Height < FullHeight)
                {
                    offGraphics.FillRectangle(bg,
                    paintArea.Width - scrollBarWidth, headerHeight,
                    scrollBarWidth - 1, paintArea.Height - headerHeight - 1);

                    offGraphics.DrawRectangle(workPen,
                        paintArea.Width - scrollBarWidth, headerHeight,
                        scrollBarWidth - 1, paintArea.Height - headerHeight - 1);

                    arrowUpDst.X = paintArea.Width - scrollBarWidth;
                    arrowUpDst.Y = headerHeight;
                    arrowUpSrc.Y = 0;
                    // A held arrow shows frame 1 of its strip.
                    if (arrowUpPressed)
                        arrowUpSrc.X = arrowUpSrc.Height;
                    else
                        arrowUpSrc.X = 0;
                    offGraphics.DrawImage(arrowUp, arrowUpDst, arrowUpSrc,
                        System.Drawing.GraphicsUnit.Pixel);

                    arrowDownDst.X = paintArea.Width - scrollBarWidth;
                    arrowDownDst.Y = paintArea.Height - arrowDownDst.Height;
                    arrowDownSrc.Y = 0;
                    if (arrowDownPressed)
                        arrowDownSrc.X = arrowDownSrc.Height;
                    else
                        arrowDownSrc.X = 0;
                    offGraphics.DrawImage(arrowDown, arrowDownDst, arrowDownSrc,
                        System.Drawing.GraphicsUnit.Pixel);

                    offGraphics.DrawImage(runner, runnerDst, runnerSrc, 
                        System.Drawing.GraphicsUnit.Pixel);
                }

                // Draw FreeSpace
                if (FullHeight < paintArea.Height && OnDrawEmptySpace != null)
                {
                    if (!(bmpFreeSpace != null && bmpFreeSpace.Height == paintArea.Height-FullHeight &&
                        bmpFreeSpace.Width == paintArea.Width))
                    {
                        if (bmpFreeSpace != null)
                            bmpFreeSpace.Dispose();
                        bmpFreeSpace = new Bitmap(paintArea.Width, paintArea.Height - FullHeight);
                    }

                    Graphics bmpDraw = Graphics.FromImage(bmpFreeSpace);
                    OnDrawEmptySpaceInternal(ref bmpDraw, bmpFreeSpace.Width, bmpFreeSpace.Height);
                    bmpDraw.Dispose();
                  
                    destRect.X = 0;
                    destRect.Y = FullHeight + headerHeight;
                    destRect.Width = bmpFreeSpace.Width;
                    destRect.Height = bmpFreeSpace.Height;
                    offGraphics.DrawImage(bmpFreeSpace, destRect,
                        0, 0, bmpFreeSpace.Width, bmpFreeSpace.Height,
                        System.Drawing.GraphicsUnit.Pixel, ia);

                }
                offGraphics.Dispose();

                srcRect.X = srcRect.Y = destRect.X = destRect.Y = 0;
                srcRect.Width = destRect.Width = paintArea.Width;
                srcRect.Height = destRect.Height = paintArea.Height;

                // Copies the whole buffer through the color key, so Aquamarine in it stays
                // transparent on screen.
                g.DrawImage(bmpList, destRect,
                    srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height,
                    System.Drawing.GraphicsUnit.Pixel, ia);

                drawing = false;
            }
        }

        #region Event Triggers
        /// <summary>
        /// Each trigger returns when nothing subscribes and is virtual so a subclass can replace
        /// it. The item handler gets the off-screen Graphics, the row index, its size, whether it
        /// is selected and the rectangle to draw in.
        /// </summary>
        protected virtual void OnDrawListItemInternal(ref Graphics g, int num, int width, int height, bool selected,
            Rectangle destRect)
        {
            if (OnDrawListItem == null)
                return;

            DrawListItem eArgs = new DrawListItem();
            eArgs.g = g;
            eArgs.ItemNum = num;
            eArgs.size = new Size(width, height);
            eArgs.selected = selected;
            eArgs.dstRect = destRect;
            OnDrawListItem(this, eArgs);
        }

        /// <summary>
        /// Raises OnDrawEmptySpace for the area below the last item.
        /// </summary>
        protected virtual void OnDrawEmptySpaceInternal(ref Graphics g, int width, int height)
        {
            if (OnDrawEmptySpace == null)
                return;

            DrawEmptySpace eArgs = new DrawEmptySpace();
            eArgs.g = g;
            eArgs.size = new Size(width, height);
            OnDrawEmptySpace(this, eArgs);
        }

        protected virtual void OnDrawHeaderInternal(ref Graphics g, int width, int height)
        {
            if (OnDrawHeader == null)
                return;

            DrawHeader eArgs = new DrawHeader();
            eArgs.g = g;
            eArgs.size = new Size(width, height);
            OnDrawHeader(this, eArgs);
        }

        /// <summary>
        /// Raised on a double tap of the selected row and on Return or Space.
        /// </summary>
        protected virtual void OnSelectItemInternal(int num)
        {
            if (OnSelectItem == null)
                return;

            ItemSelectedArgs eArgs = new ItemSelectedArgs();
            eArgs.ItemNum = num;
            OnSelectItem(this, eArgs);
        }

        protected virtual void OnHeaderMouseDownInternal(Point p)
        {
            if (OnHeaderMouseDown == null)
                return;

            HeaderMouseDownArgs eArgs = new HeaderMouseDownArgs();
            eArgs.point = p;
            OnHeaderMouseDown(this, eArgs);
        }

        protected virtual void OnHeaderMouseMoveInternal(Point p)
        {
            if (OnHeaderMouseMove == null)
                return;

            HeaderMouseMoveArgs eArgs = new HeaderMouseMoveArgs();
            eArgs.point = p;
            OnHeaderMouseMove(this, eArgs);
        }

        protected virtual void OnHeaderMouseUpInternal(Point p)
        {
            if (OnHeaderMouseUp == null)
                return;

            HeaderMouseUpArgs eArgs = new HeaderMouseUpArgs();
            eArgs.point = p;
            OnHeaderMouseUp(this, eArgs);
        }

        /// <summary>
        /// Raised when the selection changes after a release or key; the number can be -1 when the
        /// selection was cleared.
        /// </summary>
        protected virtual void OnSoftSelectItemInternal(int num)
        {
            if (OnSoftSelectItem == null)
                return;

            ItemSelectedArgs eArgs = new ItemSelectedArgs();
            eArgs.ItemNum = num;
            OnSoftSelectItem(this, eArgs);
        }

        /// <summary>
        /// Exactly one of l and r is true for the keys that call this.
        /// </summary>
        protected virtual void OnShiftInternal(bool l, bool r)
        {
            if (OnShift == null)
                return;

            ShiftArgs eArgs = new ShiftArgs();
            eArgs.left = l;
            eArgs.right = r;
            OnShift(this, eArgs);
        }
        #endregion
    }
}
