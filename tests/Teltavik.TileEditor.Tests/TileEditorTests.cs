/*
 * Tests the tile editor through a subclass that fixes its tiles at 10 pixels, paints each tile a
 * shade of red for its value and logs every paint call, then drives it with synthetic mouse, wheel
 * and key events. Each test builds a fresh editor, changes tiles, selection, size, scrolling or
 * undo state, and checks the values, pixels or events that follow. Pixel positions rest on an
 * 11-pixel step per tile, with a 1-pixel gap before the first tile. Tests run one at a time
 * because the copy test uses the system clipboard, which every process shares.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Teltavik.TileEditor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Teltavik.TileEditor.Tests
{
    // A host's editor: tiles 10x10 pixels, 1 apart, painted in a colour for their value,
    // with the protected mouse and key calls open to the tests.
    public class HostEditor : TileEditor
    {
        /// <summary>
        /// Every PaintTile call lands here, including those from the constructor's ClearMap, so
        /// tests clear it before the step they check.
        /// </summary>
        public List<TileEventArgs> Painted = new List<TileEventArgs>();

        public HostEditor(int width, int height, int layers)
            : base(width, height, layers)
        {
            Size = new Size(150, 150);
            TileSize = new Size(10, 10);
            PaintTile += delegate(object sender, TileEventArgs e)
            {
                Painted.Add(e);
                if (this[e.Location] != 0)
                {
                    // Value v paints red v * 20 mod 256, so 4 gives 80 and 5 gives 100; value 0
                    // paints nothing and leaves the back colour.
                    e.PaintArgs.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(this[e.Location] * 20 % 256, 0, 0)), e.PaintArgs.ClipRectangle);
                }
            };
            ClearMap();
        }

        public static Point Centre(int x, int y)
        {
            // Tile x starts at 11x + 1 and spans 10 pixels, so 11x + 6 falls inside it; Centre(1,
            // 2) is (17, 28).
            return new Point(x * 11 + 6, y * 11 + 6);
        }

        public void Mouse(string what, Point at, MouseButtons button)
        {
            MouseEventArgs e = new MouseEventArgs(button, 1, at.X, at.Y, 0);
            if (what == "down") OnMouseDown(e);
            if (what == "move") OnMouseMove(e);
            if (what == "up") OnMouseUp(e);
        }

        public void Wheel(int delta)
        {
            // The scroll test expects a delta of -120 to move the view down by 120 pixels.
            OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 10, 10, delta));
        }

        public void Control(bool down)
        {
            // With true the key carries the Control modifier flag; with false the same key goes
            // without it, which the selection tests use to end Ctrl clicking.
            OnKeyDown(new KeyEventArgs(down ? Keys.ControlKey | Keys.Control : Keys.ControlKey));
        }
    }

    public class TileEditorTests
    {
        private static TilePoint P(int x, int y, int z)
        {
            return new TilePoint(x, y, z);
        }

        // Job 1
        [Fact]
        public void PaintsEachTileOfEachLayerIntoTheMapAndOnScreen()
        {
            HostEditor editor = new HostEditor(3, 2, 2);
            editor.BackColor = Color.Blue;
            editor.Painted.Clear();
            editor.ClearMap();

            // 3 x 2 tiles times 2 layers gives 12 paint calls, one per tile per layer.
            Assert.Equal(12, editor.Painted.Count);
            Assert.Contains(editor.Painted, e => e.Location == P(2, 1, 1) && !e.Selected && !e.Highlighted);
            // Tile (2, 1) starts at x = 2 * 11 + 1 = 23 and y = 1 * 11 + 1 = 12.
            Assert.Equal(new Rectangle(23, 12, 10, 10), editor.Painted.Find(e => e.Location == P(2, 1, 0)).PaintArgs.ClipRectangle);

            editor.Painted.Clear();
            editor.SelectTile(1, 0);
            editor.SetTile(1, 0, 0, 5);
            // Selecting and setting one tile repaints only that tile's layers.
            Assert.True(editor.Painted.TrueForAll(e => (Point)e.Location == new Point(1, 0)));
            Assert.Contains(editor.Painted, e => e.Location == P(1, 0, 1) && e.Selected);

            Bitmap screen = new Bitmap(150, 150);
            editor.DrawToBitmap(screen, new Rectangle(0, 0, 150, 150));
            // Tile (1, 0) covers x 12 to 21 and y 1 to 10, and its value 5 paints red 100.
            Assert.Equal(Color.FromArgb(100, 0, 0).ToArgb(), screen.GetPixel(16, 5).ToArgb());
            // x = 11 is the gap between tiles 0 and 1, and (100, 100) lies past the 34 x 23 pixel
            // map, so both show the back colour.
            Assert.Equal(Color.Blue.ToArgb(), screen.GetPixel(11, 5).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), screen.GetPixel(100, 100).ToArgb());
        }

        // Job 2
        [Fact]
        public void ReadsAndWritesTilesAndTheirLayers()
        {
            HostEditor editor = new HostEditor(4, 4, 3);
            editor[P(0, 1, 2)] = 4;
            editor[2, 3, 1] = 5;
            editor.SetTile(P(3, 3, 0), 6);
            Assert.Equal(new int[] { 4, 5, 6 }, new int[] { editor[0, 1, 2], editor[P(2, 3, 1)], editor[3, 3, 0] });

            editor.SetTileLayers(P(1, 1, 0), new int[] { 7, 8, 9 });
            Assert.Equal(new int[] { 7, 8, 9 }, editor.GetTileLayers(P(1, 1, 0)));

            editor.SelectTile(0, 0);
            editor.SelectTile(3, 2);
            editor.SetSelectedTiles(new int[] { 1, 2 });
            // A two-value array sets layers 0 and 1 of each selected tile, and the third layer
            // reads 0.
            Assert.Equal(new int[] { 1, 2, 0 }, editor.GetTileLayers(P(0, 0, 0)));
            Assert.Equal(new int[] { 1, 2, 0 }, editor.GetTileLayers(P(3, 2, 0)));
            Assert.Equal(new int[] { 0, 0, 0 }, editor.GetTileLayers(P(1, 0, 0)));
        }

        // Job 3
        [Fact]
        public void SizesTheMapAndItsTiles()
        {
            HostEditor editor = new HostEditor(4, 3, 1);
            int raised = 0;
            editor.MapSizeChanged += delegate { raised++; };

            editor.MapSize = new Size(6, 5);
            editor.MapLayers = 2;
            editor.TileSpacing = 2;
            editor.TileSize = new Size(8, 4);
            // MapSize, MapLayers, TileSpacing and TileSize each raise MapSizeChanged once.
            Assert.Equal(4, raised);
            // The full size counts n tiles and n + 1 gaps: 6 * 8 + 7 * 2 = 62 wide and 5 * 4 + 6 *
            // 2 = 32 high.
            Assert.Equal(new Size(6 * 8 + 7 * 2, 5 * 4 + 6 * 2), editor.FullMapSize);

            editor.MapWidth = 3;
            editor.MapHeight = 2;
            editor.TileWidth = 5;
            editor.TileHeight = 6;
            Assert.Equal(new Size(3, 2), editor.MapSize);
            // Spacing is still 2, so the map is 3 * 5 + 4 * 2 = 23 wide and 2 * 6 + 3 * 2 = 18
            // high.
            Assert.Equal(3 * 5 + 4 * 2, editor.FullMapWidth);
            Assert.Equal(2 * 6 + 3 * 2, editor.FullMapHeight);

            editor.SetTile(1, 1, 1, 9);
            editor.ClearMap();
            Assert.Equal(0, editor[1, 1, 1]);
        }

        [Fact]
        public void ResizeKeepsTheTilesThatStillFitAndRefusesSizesOfZeroOrLess()
        {
            HostEditor editor = new HostEditor(4, 4, 2);
            editor.SetTile(1, 2, 1, 5);
            editor.SetTile(3, 3, 0, 6);
            editor.SelectTile(1, 2);

            // Shrinking to 2 x 3 keeps (1, 2), with its value and selection, because x < 2 and y <
            // 3; it drops (3, 3), which reads 0 after growing back.
            editor.MapSize = new Size(2, 3);
            editor.MapSize = new Size(4, 4);
            Assert.Equal(5, editor[1, 2, 1]);
            Assert.True(editor.IsTileSelected(1, 2));
            Assert.Equal(0, editor[3, 3, 0]);

            editor.MapLayers = 1;
            editor.MapLayers = 2;
            // Dropping to one layer discards layer 1, so it comes back empty.
            Assert.Equal(0, editor[1, 2, 1]);

            // Map sizes, layer counts and tile sizes of zero or less throw, and so does negative
            // spacing.
            Assert.Throws<Exception>(() => editor.MapWidth = 0);
            Assert.Throws<Exception>(() => editor.MapHeight = -1);
            Assert.Throws<Exception>(() => editor.MapLayers = 0);
            Assert.Throws<Exception>(() => editor.MapSize = new Size(3, 0));
            Assert.Throws<Exception>(() => editor.TileWidth = 0);
            Assert.Throws<Exception>(() => editor.TileHeight = 0);
            Assert.Throws<Exception>(() => editor.TileSize = new Size(0, 3));
            Assert.Throws<Exception>(() => editor.TileSpacing = -1);
            // A refused set leaves the old size whole, even when only one of the two dimensions
            // was bad.
            Assert.Equal(new Size(4, 4), editor.MapSize);
            Assert.Equal(new Size(10, 10), editor.TileSize);
        }

        // Job 4
        [Fact]
        public void ScrollsAMapLargerThanTheControl()
        {
            HostEditor editor = new HostEditor(30, 30, 1);
            editor.SetTile(0, 11, 0, 5);
            List<ScrollEventArgs> scrolls = new List<ScrollEventArgs>();
            editor.MapScroll += (sender, e) => scrolls.Add(e);
            // The 30-tile map is 331 pixels high, against a 150-pixel control.
            Assert.True(editor.VScroll.Visible);

            editor.Wheel(-120);
            // One wheel notch down scrolls 120 pixels and reports the new value through MapScroll.
            Assert.Equal(new Point(0, 120), editor.ViewingPoint);
            Assert.Equal(120, scrolls[0].NewValue);
            Bitmap screen = new Bitmap(150, 150);
            editor.DrawToBitmap(screen, new Rectangle(0, 0, 150, 150));
            // Tile (0, 11) starts at y = 122, so with the view at 120 it shows from screen y 2,
            // and (5, 5) falls inside it.
            Assert.Equal(Color.FromArgb(100, 0, 0).ToArgb(), screen.GetPixel(5, 5).ToArgb());

            editor.ViewingPoint = new Point(33, 44);
            Assert.Equal(new Point(33, 44), editor.ViewingPoint);

            editor.ScrollBars = ScrollBars.Horizontal;
            Assert.False(editor.VScroll.Visible);
            // Hiding the vertical bar also resets the vertical view offset to 0.
            Assert.Equal(new Point(33, 0), editor.ViewingPoint);

            editor.ScrollBars = ScrollBars.Both;
            Assert.True(editor.VScroll.Visible);
            editor.MapSize = new Size(5, 5);
            // A 5 x 5 map is 56 pixels and fits, so the vertical bar hides.
            Assert.False(editor.VScroll.Visible);
        }

        // Job 5
        [Fact]
        public void FollowsTheMouseOverTiles()
        {
            HostEditor editor = new HostEditor(5, 5, 1);
            editor.HighlightTileUnderMouse = true;
            List<string> seen = new List<string>();
            editor.MouseDown += (sender, e) => seen.Add("down " + e.Location);
            editor.MouseMove += (sender, e) => seen.Add("move " + e.Location);
            editor.MouseUp += (sender, e) => seen.Add("up " + e.Location);

            editor.Mouse("down", HostEditor.Centre(1, 2), MouseButtons.Right);
            editor.Painted.Clear();
            editor.Mouse("move", HostEditor.Centre(3, 4), MouseButtons.None);
            editor.Mouse("up", HostEditor.Centre(3, 4), MouseButtons.Right);

            Assert.Equal(new string[] { "down " + P(1, 2, 0), "move " + P(3, 4, 0), "up " + P(3, 4, 0) }, seen);
            Assert.Contains(editor.Painted, e => e.Location == P(3, 4, 0) && e.Highlighted);
        }

        [Fact]
        public void FindsTheTileUnderThePointerWithSpacingAndAScrolledViewAndOffTheMap()
        {
            HostEditor editor = new HostEditor(30, 30, 1);
            editor.TileSpacing = 3;
            // With spacing 3 the step is 13, and the expected tiles match dividing by it: 12 / 13
            // = 0, 13 / 13 = 1, 26 / 13 = 2, so a point in a gap counts toward the next tile.
            Assert.Equal(P(0, 0, 0), editor.GetTileFromXY(12, 12));
            Assert.Equal(P(1, 2, 0), editor.GetTileFromXY(13, 26));

            editor.ViewingPoint = new Point(130, 26);
            // The view offset is added first: (130 / 13, 26 / 13) = (10, 2).
            Assert.Equal(P(10, 2, 0), editor.GetTileFromXY(0, 0));

            editor.MapSize = new Size(3, 3);
            // On a 3-wide map 39 / 13 = 3 is off the edge, and only that coordinate comes back as
            // -1.
            Assert.Equal(P(-1, 0, 0), editor.GetTileFromXY(39, 0));
            Assert.Equal(P(0, -1, 0), editor.GetTileFromXY(0, 39));
        }

        // Job 6
        [Fact]
        public void SelectsTilesWithTheMouseAndItsCalls()
        {
            HostEditor editor = new HostEditor(6, 6, 1);
            editor.AllowSelect = true;
            bool selecting = false;
            editor.MouseDown += (sender, e) => selecting = e.Selecting;

            editor.Mouse("down", HostEditor.Centre(1, 1), MouseButtons.Left);
            Assert.True(selecting);
            // With AllowSelect, a left press selects the tile under it and reports Selecting in
            // MouseDown.
            Assert.Equal(new TilePoint[] { P(1, 1, 0) }, editor.SelectedTiles);
            editor.Mouse("move", HostEditor.Centre(3, 2), MouseButtons.Left);
            editor.Mouse("up", HostEditor.Centre(3, 2), MouseButtons.Left);
            // Dragging from (1, 1) to (3, 2) selects the 3 x 2 rectangle between them.
            Assert.Equal(6, editor.SelectedTiles.Count);
            Assert.True(editor.IsTileSelected(P(3, 2, 0)));

            editor.Control(true);
            editor.Mouse("down", HostEditor.Centre(2, 2), MouseButtons.Left);
            editor.Mouse("down", HostEditor.Centre(5, 5), MouseButtons.Left);
            editor.Control(false);
            // With Ctrl held a click toggles: (2, 2) leaves the selection, (5, 5) joins it, and
            // the count stays 6.
            Assert.False(editor.IsTileSelected(2, 2));
            Assert.True(editor.IsTileSelected(5, 5));
            Assert.Equal(6, editor.SelectedTiles.Count);

            editor.Mouse("down", HostEditor.Centre(4, 0), MouseButtons.Left);
            // A plain click replaces the whole selection.
            Assert.Equal(new TilePoint[] { P(4, 0, 0) }, editor.SelectedTiles);

            editor.SelectAll();
            editor.UnselectTile(0, 0);
            editor.ToggleSelectTile(1, 0);
            // 36 tiles, minus (0, 0) unselected and (1, 0) toggled off, leaves 34.
            Assert.Equal(34, editor.SelectedTiles.Count);
            // The first selected tile is taken in row order, so (2, 0) comes before (0, 1).
            Assert.Equal(P(2, 0, 0), editor.FirstSelectedTile);
            editor.UnselectAll();
            editor.ToggleSelectTile(P(3, 3, 0));
            editor.SelectTile(P(4, 4, 0));
            editor.UnselectTile(P(3, 3, 0));
            Assert.Equal(new TilePoint[] { P(4, 4, 0) }, editor.SelectedTiles);
        }

        [Fact]
        public void ADragThatShrinksBackUnselectsWhatItLeftAndKeepsWhatWasSelectedBefore()
        {
            HostEditor editor = new HostEditor(6, 6, 1);
            editor.AllowSelect = true;
            editor.SelectTile(5, 5);

            editor.Control(true);
            editor.Mouse("down", HostEditor.Centre(1, 1), MouseButtons.Left);
            editor.Mouse("move", HostEditor.Centre(3, 3), MouseButtons.Left);
            // The 3 x 3 rectangle from (1, 1) to (3, 3), plus (5, 5) from before, gives 10.
            Assert.Equal(10, editor.SelectedTiles.Count);
            editor.Mouse("move", HostEditor.Centre(2, 1), MouseButtons.Left);

            // Pulling back to (2, 1) unselects the tiles the rectangle left but keeps (5, 5),
            // selected before the drag; tiles come in row order.
            Assert.Equal(new TilePoint[] { P(1, 1, 0), P(2, 1, 0), P(5, 5, 0) }, editor.SelectedTiles);
        }

        [Fact]
        public void AClickOffTheMapSelectsNothingAndThrowsNothing()
        {
            HostEditor editor = new HostEditor(8, 6, 1);
            editor.AllowSelect = true;
            int downs = 0;
            editor.MouseDown += delegate { downs++; };
            editor.SelectTile(2, 2);

            // The map is 89 x 67 pixels, so both presses land off it.
            editor.Mouse("down", new Point(120, 30), MouseButtons.Left);
            editor.Mouse("down", new Point(30, 120), MouseButtons.Left);

            // A press off the map raises no MouseDown and leaves the selection as it was.
            Assert.Equal(0, downs);
            Assert.Equal(new TilePoint[] { P(2, 2, 0) }, editor.SelectedTiles);

            // No assertion follows: a drag that starts off the map and moves onto it must simply
            // not throw.
            editor.Mouse("move", HostEditor.Centre(2, 2), MouseButtons.None);
            editor.Mouse("down", new Point(120, 30), MouseButtons.Left);
            editor.Mouse("move", HostEditor.Centre(1, 1), MouseButtons.Left);
        }

        // Job 7
        [Fact]
        public void CopiesAndPastesTilesThroughTheClipboard()
        {
            HostEditor editor = new HostEditor(6, 6, 2);
            editor.SetTileLayers(P(1, 1, 0), new int[] { 1, 2 });
            editor.SetTileLayers(P(2, 1, 0), new int[] { 3, 4 });
            editor.SetTileLayers(P(1, 2, 0), new int[] { 5, 6 });
            editor.SetTileLayers(P(2, 2, 0), new int[] { 7, 8 });
            editor.SelectTile(1, 1);
            editor.SelectTile(2, 1);
            editor.SelectTile(1, 2);
            editor.SelectTile(2, 2);
            editor.CopySelectedTiles();
            // Copying puts the tiles on the system clipboard under the format name TileFormat.
            Assert.True(Clipboard.ContainsData("TileFormat"));

            editor.UnselectAll();
            editor.SelectTile(3, 4);
            // The paste area is the copied block's 2 x 2 size, placed at the first selected tile.
            Assert.Equal(new Rectangle(3, 4, 2, 2), editor.PastingSelectionArea);
            // Each copied tile lands at the same offset from (3, 4) as it had from (1, 1).
            editor.PasteSelectedTiles();
            Assert.Equal(new int[] { 1, 2 }, editor.GetTileLayers(P(3, 4, 0)));
            Assert.Equal(new int[] { 3, 4 }, editor.GetTileLayers(P(4, 4, 0)));
            Assert.Equal(new int[] { 5, 6 }, editor.GetTileLayers(P(3, 5, 0)));
            Assert.Equal(new int[] { 7, 8 }, editor.GetTileLayers(P(4, 5, 0)));

            HostEditor other = new HostEditor(3, 3, 2);
            other.SelectTile(0, 0);
            other.PasteSelectedTiles();
            // A second editor reads the same clipboard, so (2, 2) of the copy lands at (1, 1).
            Assert.Equal(new int[] { 7, 8 }, other.GetTileLayers(P(1, 1, 0)));
        }

        [Fact]
        public void APasteIsCutAtTheMapsEdge()
        {
            HostEditor editor = new HostEditor(4, 4, 1);
            editor.SetTile(0, 0, 0, 1);
            editor.SetTile(1, 1, 0, 4);
            editor.SelectAll();
            editor.UnselectTile(2, 0);
            editor.CopySelectedTiles();

            editor.UnselectAll();
            editor.SelectTile(3, 3);
            // The copied block spans 4 x 4, but from (3, 3) only one tile fits, so the area is cut
            // to 1 x 1.
            Assert.Equal(new Rectangle(3, 3, 1, 1), editor.PastingSelectionArea);
            editor.PasteSelectedTiles();

            Assert.Equal(1, editor[3, 3, 0]);
            // (1, 1)'s value 4 would land at (4, 4), off the map, and (2, 2) still reads 0.
            Assert.Equal(0, editor[2, 2, 0]);
        }

        // Job 8
        [Fact]
        public void UndoesAndRedoesRecordedChanges()
        {
            HostEditor editor = new HostEditor(4, 4, 2);
            // A tile's old value is recorded before it is set, and applying the group pushes it as
            // one undo step.
            editor.AddTileToUndoGroup(new UndoTile(P(1, 1, 0), editor[1, 1, 0]));
            editor.SetTile(1, 1, 0, 5);
            editor.AddTileToUndoGroup(new UndoTile(P(1, 1, 0), editor[1, 1, 0]));
            editor.ApplyAndClearUndoGroup();

            editor.SelectTile(2, 2);
            editor.SelectTile(3, 3);
            editor.AddSelectionToUndoGroup();
            editor.SetSelectedTiles(new int[] { 6, 7 });
            // Applying and then clearing in two calls does the same as ApplyAndClearUndoGroup.
            editor.ApplyUndoGroup();
            editor.ClearUndoGroup();

            // A rectangle records every layer of every tile it covers, here (0, 0) and (1, 0).
            editor.AddTilesToUndoGroup(new Rectangle(0, 0, 2, 1));
            editor.SetTile(0, 0, 1, 8);
            editor.SetTile(1, 0, 0, 9);
            editor.ApplyAndClearUndoGroup();
            editor.ApplyAndClearUndoGroup();
            // The second apply had an empty group and adds no step, leaving three.
            Assert.Equal(3, editor.UndoCount);

            editor.Undo();
            Assert.Equal(new int[] { 0, 0 }, new int[] { editor[0, 0, 1], editor[1, 0, 0] });
            editor.Undo();
            Assert.Equal(new int[] { 0, 0 }, editor.GetTileLayers(P(3, 3, 0)));
            // Two undos move two steps onto the redo stack.
            Assert.Equal(new int[] { 1, 2 }, new int[] { editor.UndoCount, editor.RedoCount });

            editor.Redo();
            Assert.Equal(new int[] { 6, 7 }, editor.GetTileLayers(P(2, 2, 0)));
            editor.Undo();
            editor.Undo();
            Assert.Equal(0, editor[1, 1, 0]);
            editor.Redo();
            // Redoing the first step brings back 5, the value set after the tile was recorded.
            Assert.Equal(5, editor[1, 1, 0]);
        }

        [Fact]
        public void ANewChangeEmptiesTheRedoStack()
        {
            HostEditor editor = new HostEditor(4, 4, 1);
            editor.AddTileToUndoGroup(new UndoTile(P(1, 1, 0), 0));
            editor.SetTile(1, 1, 0, 5);
            editor.ApplyAndClearUndoGroup();
            editor.Undo();
            Assert.Equal(1, editor.RedoCount);

            UndoGroup change = new UndoGroup();
            change.Add(new UndoTile(P(2, 2, 0), 0));
            editor.AddUndoChange(change);

            // A change added by hand clears the redo stack, as any new change does.
            Assert.Equal(0, editor.RedoCount);
            // With nothing to redo, Redo returns null and changes no tile.
            Assert.Null(editor.Redo());
            Assert.Equal(0, editor[1, 1, 0]);
        }

        // Job 9
        [Fact]
        public void SavesTheDrawnMapToAFile()
        {
            HostEditor editor = new HostEditor(3, 2, 1);
            editor.SetTile(2, 1, 0, 4);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");

            editor.SaveMemoryImage(file);

            using (Bitmap saved = new Bitmap(file))
            {
                // The saved image has the full map size, 3 * 11 + 1 by 2 * 11 + 1 = 34 x 23
                // pixels, not the control's size.
                Assert.Equal(editor.FullMapSize, saved.Size);
                // Tile (2, 1) covers x 23 to 32 and y 12 to 21, and its value 4 paints red 80.
                Assert.Equal(Color.FromArgb(80, 0, 0).ToArgb(), saved.GetPixel(27, 16).ToArgb());
            }
            File.Delete(file);
        }

        // Job 10
        [Fact]
        public void InvertsTheColoursOfABitmapFromAFileOrMadeInMemory()
        {
            Bitmap made = new Bitmap(3, 1);
            made.SetPixel(0, 0, Color.FromArgb(200, 10, 0));
            made.SetPixel(1, 0, Color.White);
            made.SetPixel(2, 0, Color.FromArgb(0, 0, 0, 0));
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            made.Save(file, System.Drawing.Imaging.ImageFormat.Png);

            // The same checks run on the bitmap made in memory and on one loaded from the saved
            // PNG, and each is disposed after its checks.
            foreach (Bitmap source in new Bitmap[] { made, new Bitmap(file) })
            {
                Bitmap inverted = TileEditor.InvertBitmap(source);
                Color red = inverted.GetPixel(0, 0);
                // Each colour channel becomes 255 minus itself while alpha is kept, so (200, 10,
                // 0) gives (55, 245, 255).
                Assert.Equal(new int[] { 255, 55, 245, 255 }, new int[] { red.A, red.R, red.G, red.B });
                Assert.Equal(Color.Black.ToArgb(), inverted.GetPixel(1, 0).ToArgb());
                // A fully transparent pixel keeps alpha 0.
                Assert.Equal(0, inverted.GetPixel(2, 0).A);
                source.Dispose();
            }
            File.Delete(file);
        }

        // Job 11
        [Fact]
        public void GetsItsDesignerInAFormsDesignerHost()
        {
            DesignSurface surface = new DesignSurface(typeof(Form));
            IDesignerHost host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
            TileEditor editor = (TileEditor)host.CreateComponent(typeof(TileEditor));

            TileEditorDesigner designer = Assert.IsType<TileEditorDesigner>(host.GetDesigner(editor));
            // The designer offers no move or resize handles.
            Assert.Equal(SelectionRules.None, designer.SelectionRules);

            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(editor);
            foreach (string hidden in new string[] { "BackgroundImage", "BackgroundImageLayout", "BorderStyle", "Font", "ForeColor", "RightToLeft" })
            {
                // The six properties removed by PreFilterProperties are absent from the
                // component's descriptors.
                Assert.Null(properties[hidden]);
            }
            Assert.Equal("Grid", properties["MapSize"].Category);
            Assert.Equal("Appearance", properties["ScrollBars"].Category);
            Assert.Equal("Behavior", properties["HighlightTileUnderMouse"].Category);
            // Setting Visible through the designer's property leaves the control itself visible.
            properties["Visible"].SetValue(editor, false);
            Assert.True(editor.Visible);
            // A toolbox bitmap is found for the control type.
            Assert.NotNull(new ToolboxBitmapAttribute(typeof(TileEditor)).GetImage(typeof(TileEditor)));
            surface.Dispose();
        }
    }
}
