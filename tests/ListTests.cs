/*
 * Drives one TeldaFen list through keys and pointer events, recording the rows the host is asked
 * to draw, soft-select or choose, and the header events. xUnit builds a new instance for each
 * test, so each test gets its own form and list. Key and Mouse clear the drawn record first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZalviMex;

public class ListTests : IDisposable
{
	Form form = Host.Start();
	TeldaFen list = new TeldaFen();
	List<int> drawn = new List<int>();
	List<int> soft = new List<int>();
	List<int> chosen = new List<int>();
	List<string> header = new List<string>();

	public ListTests()
	{
		form.Controls.Add(list);
		list.OnDrawListItem += (s, e) => drawn.Add(e.ItemNum);
		list.OnSoftSelectItem += (s, e) => soft.Add(e.ItemNum);
		list.OnSelectItem += (s, e) => chosen.Add(e.ItemNum);
		list.OnHeaderMouseDown += (s, e) => header.Add("down " + e.point.X);
		list.OnHeaderMouseMove += (s, e) => header.Add("move " + e.point.X);
		list.OnHeaderMouseUp += (s, e) => header.Add("up " + e.point.X);
		// 30 rows of 20 pixels under a 16 pixel header, in a 240x320 form: 15 rows show.
		list.Init(20, 30, 16, Color.White, true, false);
	}

	public void Dispose()
	{
		form.Dispose();
	}

	void Key(Keys key)
	{
		drawn.Clear();
		list.OnKeyDownExt(list, new KeyEventArgs(key));
	}

	void Mouse(string what, int x, int y)
	{
		drawn.Clear();
		Host.Call(list, "OnMouse" + what, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
	}

	[Fact]
	public void KeysMoveTheSelectionChooseAndShift()
	{
		ShiftArgs shift = null;
		list.OnShift += (s, e) => shift = e;
		Key(Keys.Down);
		Key(Keys.S);
		Key(Keys.Up);
		// The first Down selects row 0 from none, S steps down like Down, and Up goes back to 0. A
		// shifts left and Right shifts right, one side per event.
		Assert.Equal(new[] { 0, 1, 0 }, soft);
		Key(Keys.Return);
		Assert.Equal(new[] { 0 }, chosen);
		Key(Keys.A);
		Assert.True(shift.left && !shift.right);
		Key(Keys.Right);
		Assert.True(shift.right && !shift.left);
	}

	[Fact]
	public void SelectionStaysInViewAndOutOfRangeIndexesAreIgnored()
	{
		// From no selection, 30 Downs reach row 29, scrolling until row 0 is no longer drawn. Then
		// 29 W presses return to row 0, drawn at the top.
		for (int i = 0; i < 30; i++)
			Key(Keys.Down);
		Assert.Equal(29, list.getCurrentItem());
		Assert.Contains(29, drawn);
		Assert.DoesNotContain(0, drawn);
		for (int i = 0; i < 29; i++)
			Key(Keys.W);
		Assert.Equal(0, drawn[0]);

		list.setCurrentItem(5);
		// 30 equals the row count and -1 is below range, so both leave row 5 selected.
		list.setCurrentItem(30);
		list.setCurrentItem(-1);
		Assert.Equal(5, list.getCurrentItem());
	}

	[Fact]
	public void TapSelectsSecondTapChoosesAndHeaderTapsGoToTheHost()
	{
		// y 81 less the 16 pixel header is 65, and 65 / 20 gives row 3. A second tap on the
		// selected row chooses it. Taps at y 8 fall in the header and pass their x through.
		Mouse("Down", 50, 81);
		Mouse("Up", 50, 81);
		Assert.Equal(new[] { 3 }, soft);
		Mouse("Down", 50, 81);
		Mouse("Up", 50, 81);
		Assert.Equal(new[] { 3 }, chosen);

		Mouse("Down", 50, 8);
		Mouse("Move", 60, 8);
		Mouse("Up", 70, 8);
		Assert.Equal(new[] { "down 50", "move 60", "up 70" }, header);
	}

	[Fact]
	public void DragScrollsTheListAndClearsTheSelection()
	{
		Key(Keys.Down);
		// Dragging up 100 pixels moves 100 / 20 = 5 rows, so row 5 is drawn first. Releasing after
		// a drag selects nothing and reports -1.
		Mouse("Down", 50, 200);
		Mouse("Move", 50, 100);
		Assert.Equal(5, drawn[0]);
		Mouse("Up", 50, 100);
		Assert.Equal(new[] { 0, -1 }, soft);
	}

	[Fact]
	public void ScrollBarRunnerDragsAndHeldArrowRepeats()
	{
		// x 235 lies on the scroll bar, and dragging the runner 50 pixels brings row 3 to the top.
		// A press at y 315 steps one row down, and each timer tick steps again while it is held. A
		// press at y 20, just under the header, steps one row up.
		Mouse("Down", 235, 55);
		Mouse("Move", 235, 105);
		Mouse("Up", 235, 105);
		Assert.Equal(3, drawn[0]);

		Mouse("Down", 235, 315);
		Assert.Equal(4, drawn[0]);
		drawn.Clear();
		Host.Call(list, "UpDownTimer_Tick", list, EventArgs.Empty);
		Assert.Equal(5, drawn[0]);
		Mouse("Up", 235, 315);
		Mouse("Down", 235, 20);
		Assert.Equal(4, drawn[0]);
	}

	[Fact]
	public void ShortListDrawsRowsHeaderAndEmptySpaceThroughTheHostAndRowsTakeTapsWhereNoBarIsDrawn()
	{
		Size headerSize = Size.Empty, emptySize = Size.Empty;
		list.OnDrawHeader += (s, e) => headerSize = e.size;
		list.OnDrawEmptySpace += (s, e) => emptySize = e.size;
		drawn.Clear();
		// With 3 rows the header is 240 by 16 and the empty space is 240 by 260, that is, 320 less
		// three 20 pixel rows. With no bar drawn, x 235 hits row (30 - 16) / 20 = 0.
		list.Init(20, 3, 16, Color.White, true, false);
		Assert.Equal(new[] { 0, 1, 2 }, drawn);
		Assert.Equal(new Size(240, 16), headerSize);
		Assert.Equal(new Size(240, 260), emptySize);

		Mouse("Down", 235, 30);
		Mouse("Up", 235, 30);
		Assert.Equal(new[] { 0 }, soft);
	}

	[Fact]
	public void ListExactlyFillingTheAreaDrawsEveryRowAndTheEndShowsTheLastRowInFull()
	{
		drawn.Clear();
		// 19 rows of 16 pixels fill the 304 pixels below the 16 pixel header.
		list.Init(16, 19, 16, Color.White, true, false);
		Assert.Equal(Enumerable.Range(0, 19), drawn);

		// At the end the view shows rows 11 to 29: 19 rows of 16 pixels exactly fill the 304
		// pixels, so the last row is shown whole.
		list.Init(16, 30, 16, Color.White, true, false);
		for (int i = 0; i < 30; i++)
			Key(Keys.Down);
		Assert.Equal(11, drawn[0]);
	}

	[Fact]
	public void SmartPhoneStartsWithTheFirstRowSelected()
	{
		list.setCurrentItem(5);
		list.Set2Start();
		// Set2Start clears the selection elsewhere but selects row 0 on SmartPhone. The cached
		// platform is reset afterwards.
		Assert.Equal(-1, list.getCurrentItem());
		Host.SetPlatform(AlbeDex.Platforms.SmartPhone);
		try {
			list.Set2Start();
			Assert.Equal(0, list.getCurrentItem());
		} finally {
			Host.SetPlatform(-1);
		}
	}
}
