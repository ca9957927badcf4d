/*
 * Shows an editable grid of integer tile ids, sized width × height × layers, as a scrollable
 * WinForms control. Tiles are drawn into an off-screen bitmap that covers the whole map. Each cell
 * is drawn by raising PaintTile once per layer, so the host supplies the actual drawing. OnPaint
 * copies the visible part of that bitmap, shifted by the scroll offsets mLeft and mTop. Mouse and
 * keyboard handlers keep a per-cell selection grid, including drag rectangles and Control-click
 * toggles, and tile values are gathered into an UndoGroup before being pushed onto an UndoStack.
 * Every size-related setter ends in ResizeMap, which reallocates the arrays, rebuilds the bitmap,
 * lays out the scroll bars and raises MapSizeChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Design;

namespace Teltavik.TileEditor
{
    /// <summary>
    /// PaintTile is the default event because the control draws no tile images itself; the host
    /// draws each layer of a cell in that handler.
    /// </summary>
    [DefaultEvent("PaintTile")]
    [ToolboxBitmap(typeof(TileEditor))]
    [ToolboxItem(true)]
    [Designer(typeof(TileEditorDesigner))]
    public class TileEditor : UserControl
    {
        #region Member Variables

        /// <summary>
        /// Pixel thickness of both scroll bars and of the corner panel where they meet;
        /// FixScrollBars also adds it when deciding whether the map fits.
        /// </summary>
        public const int BAR_SIZE = 18;
        /// <summary>
        /// Tile values recorded before an edit; each location is stored once, and ApplyUndoGroup
        /// pushes the group onto mUndoStack.
        /// </summary>
        private UndoGroup mUndoGroup = new UndoGroup();
        private UndoStack mUndoStack;

        private Panel Corner;
        private HScrollBar HScroll;
        public VScrollBar VScroll;

        /// <summary>
        /// Selection flags indexed [x, y] and shared by all layers; ClearMap and ResizeMap size it
        /// to the map.
        /// </summary>
        private bool[,] mSelectedTiles;
        /// <summary>
        /// Copy of the selection taken at mouse down and after a resize, so a shrinking drag
        /// rectangle only clears tiles that were not selected before the drag.
        /// </summary>
        private bool[,] mSaveSelectedTiles;
        private bool mAllowSelect;
        /// <summary>
        /// Follows the Control key; when true a click toggles one tile instead of replacing the
        /// selection.
        /// </summary>
        private bool mAddSelection;
        /// <summary>
        /// Tile where the current drag started; one corner of the drag rectangle.
        /// </summary>
        private TilePoint mStartSelection;
        /// <summary>
        /// Tile under the mouse at the previous move; SelectRectangle uses it as the far corner of
        /// the previous rectangle.
        /// </summary>
        private TilePoint mLastMousePos;
        private TileBlock mClipboard;

        private bool mShowHScroll = true;
        private bool mShowVScroll = true;
        private int mTileWidth = 32;
        private int mTileHeight = 32;
        private int mTileSpacing = 1;
        private int mMapWidth = 10;
        private int mMapHeight = 10;
        private int mMapLayers = 1;

        /// <summary>
        /// Tile drawn highlighted on the last move, so it can be redrawn plain when the mouse moves
        /// on or leaves.
        /// </summary>
        private TilePoint mLastTileHover;
        private bool mRepaintHighlight;

        /// <summary>
        /// Off-screen image of the whole map at FullMapWidth × FullMapHeight; RepaintTile draws
        /// into it through memG.
        /// </summary>
        private Bitmap memImage;
        private Graphics memG;
        /// <summary>
        /// Control size at the end of the last FixScrollBars, used to pull the scroll offset back
        /// when the control grows.
        /// </summary>
        private Size mOldSize;
        /// <summary>
        /// Horizontal scroll offset in image pixels, subtracted when mapping image cells to the
        /// screen.
        /// </summary>
        private int mLeft;
        private int mTop;
        /// <summary>
        /// Dimensions mTiles was allocated with; ResizeMap reallocates and copies only when the
        /// requested size differs from these.
        /// </summary>
        private TilePoint mOldMapSize;
        /// <summary>
        /// Tile ids indexed [x, y, z]; a cleared map holds zero everywhere.
        /// </summary>
        private int[, ,] mTiles;

        #endregion

        public TileEditor()
            : this(10, 10, 1)
        {
        }

        /// <summary>
        /// SetupControls must run first, because ClearMap calls ResizeMap, which sets properties on
        /// HScroll and VScroll.
        /// </summary>
        public TileEditor(int width, int height, int layers)
        {
            SetupControls();

            mUndoStack = new UndoStack(this);
            mClipboard = new TileBlock(this);

            mMapWidth = width;
            mMapHeight = height;
            mMapLayers = layers;

            // ClearMap sets mOldMapSize to the new size, so its ResizeMap call skips copying; the
            // following ResizeMap repeats only the redraw and layout steps.
            ClearMap();
            ResizeMap();
        }

        private void SetupControls()
        {
            Corner = new Panel();
            // Placed from the size at construction; FixScrollBars moves it whenever both bars
            // show.
            Corner.Location = new Point(this.Width - BAR_SIZE, this.Height - BAR_SIZE);
            Corner.Size = new Size(BAR_SIZE, BAR_SIZE);

            HScroll = new HScrollBar();
            VScroll = new VScrollBar();

            HScroll.Scroll += new ScrollEventHandler(HScroll_Change);
            VScroll.Scroll += new ScrollEventHandler(VScroll_Change);

            // Initial page size; ResizeMap later sets it to the tile size plus spacing.
            HScroll.LargeChange = TileWidth;
            VScroll.LargeChange = TileHeight;

            this.Controls.Add(Corner);
            this.Controls.Add(HScroll);
            this.Controls.Add(VScroll);
        }

        /// <summary>
        /// Reads throw for coordinates outside the map. Writes store the value, then redraw that
        /// cell with all its layers in the off-screen image and invalidate it.
        /// </summary>
        public int this[TilePoint tp]
        {
            get
            {
                return mTiles[tp.X, tp.Y, tp.Z];
            }
            set
            {
                mTiles[tp.X, tp.Y, tp.Z] = value;

                RepaintTile(tp);
                Invalidate(GetTileRect(tp));
            }
        }

        /// <summary>
        /// The setter goes through the TilePoint indexer so that writes also repaint.
        /// </summary>
        public int this[int x, int y, int z]
        {
            get
            {
                return mTiles[x, y, z];
            }
            set
            {
                this[new TilePoint(x, y, z)] = value;
            }
        }

        #region Map Stuff

        /// <summary>
        /// Replaces all tiles with zeros and clears the selection at the current size. Setting
        /// mOldMapSize before ResizeMap makes it skip the copy and only rebuild the image, scroll
        /// bars and event.
        /// </summary>
        public void ClearMap()
        {
            mTiles = new int[mMapWidth, mMapHeight, mMapLayers];
            mSelectedTiles = new bool[mMapWidth, mMapHeight];
            mOldMapSize = new TilePoint(mMapWidth, mMapHeight, mMapLayers);
            ResizeMap();
        }

        /// <summary>
        /// Starts a new empty group; the previous group object is left as it is.
        /// </summary>
        public void ClearUndoGroup()
        {
            mUndoGroup = new UndoGroup();
        }

        /// <summary>
        /// Skips tiles for which LocationExists reports the location already recorded, so the first
        /// value stored for a cell during an edit is the one kept.
        /// </summary>
        public void AddTileToUndoGroup(UndoTile tile)
        {
            if (!mUndoGroup.LocationExists(tile))
            {
                mUndoGroup.Add(tile);
            }
        }

        /// <summary>
        /// Area is in tile coordinates with exclusive Right and Bottom, and every layer is
        /// recorded; Rectangle(2, 3, 2, 1) records cells (2,3) and (3,3) on all layers.
        /// </summary>
        public void AddTilesToUndoGroup(Rectangle area)
        {
            for (int y = area.Top; y < area.Bottom; y++)
            {
                for (int x = area.Left; x < area.Right; x++)
                {
                    for (int z = 0; z < mMapLayers; z++)
                    {
                        TilePoint pt = new TilePoint(x, y, z);

                        this.AddTileToUndoGroup(new UndoTile(pt, this[pt]));
                    }
                }
            }
        }

        /// <summary>
        /// Records every layer of every selected cell. SelectedTiles returns points with Z 0, so Z
        /// is set for each layer before the value is read.
        /// </summary>
        public void AddSelectionToUndoGroup()
        {
            List<TilePoint> tiles = SelectedTiles;

            for (int i = 0; i < tiles.Count; i++)
            {
                for (int z = 0; z < mMapLayers; z++)
                {
                    TilePoint pt = tiles[i];
                    pt.Z = z;

                    this.AddTileToUndoGroup(new UndoTile(pt, this[pt]));
                }
            }
        }

        public void ApplyUndoGroup()
        {
            // An empty group is not pushed, so an edit that recorded nothing adds no undo step.
            if (mUndoGroup.Count > 0)
            {
                AddUndoChange(mUndoGroup);
            }
        }

        /// <summary>
        /// Pushes the current group and starts a fresh one, so the next edit records into a
        /// separate group.
        /// </summary>
        public void ApplyAndClearUndoGroup()
        {
            ApplyUndoGroup();
            ClearUndoGroup();
        }

        public void AddUndoChange(UndoGroup item)
        {
            mUndoStack.AddChange(item);
        }

        public UndoGroup Undo()
        {
            return mUndoStack.Undo();
        }

        public RedoGroup Redo()
        {
            return mUndoStack.Redo();
        }
        #endregion

        #region Selecting
        public event EventHandler<EventArgs> MapSizeChanged;

        private void SaveSelectedTiles()
        {
            // Clone copies the flag values, so later selection changes don't alter the snapshot.
            mSaveSelectedTiles = (bool[,])mSelectedTiles.Clone();
        }

        /// <summary>
        /// Only tiles whose flag actually changes are repainted, which spares a redraw of unchanged
        /// cells.
        /// </summary>
        public void SelectAll()
        {
            for (int y = 0; y < mMapHeight; y++)
            {
                for (int x = 0; x < mMapWidth; x++)
                {
                    if (!mSelectedTiles[x, y])
                    {
                        mSelectedTiles[x, y] = true;
                        RepaintTile(new TilePoint(x, y, 0));
                    }
                }
            }
        }

        public void UnselectAll()
        {
            for (int y = 0; y < mMapHeight; y++)
            {
                for (int x = 0; x < mMapWidth; x++)
                {
                    if (mSelectedTiles[x, y])
                    {
                        mSelectedTiles[x, y] = false;
                        RepaintTile(new TilePoint(x, y, 0));
                    }
                }
            }
        }

        public void SelectTile(int x, int y)
        {
            SelectTile(new TilePoint(x, y, 0));
        }

        /// <summary>
        /// Uses only X and Y of tp, because selection is per cell and not per layer.
        /// </summary>
        public void SelectTile(TilePoint tp)
        {
            if (!mSelectedTiles[tp.X, tp.Y])
            {
                mSelectedTiles[tp.X, tp.Y] = true;
                RepaintTile(tp);
            }
        }

        public void ToggleSelectTile(int x, int y)
        {
            ToggleSelectTile(new TilePoint(x, y, 0));
        }

        /// <summary>
        /// Flips the flag and always repaints the tile.
        /// </summary>
        public void ToggleSelectTile(TilePoint tp)
        {
            mSelectedTiles[tp.X, tp.Y] = !mSelectedTiles[tp.X, tp.Y];
            RepaintTile(tp);
        }

        public void UnselectTile(int x, int y)
        {
            UnselectTile(new TilePoint(x, y, 0));
        }

        public void UnselectTile(TilePoint tp)
        {
            if (mSelectedTiles[tp.X, tp.Y])
            {
                mSelectedTiles[tp.X, tp.Y] = false;
                RepaintTile(tp);
            }
        }

        /// <summary>
        /// Makes the selection match the rectangle from start to now while keeping tiles that were
        /// selected before the drag. The loops cover the new rectangle extended to the corner last,
        /// so cells of a previous, larger rectangle get cleared too. Example: start (1,1), last
        /// (4,4), now (2,2): x and y run 1..4; cells within 1..2 are selected, and a cell such as
        /// (3,3) is cleared unless mSaveSelectedTiles marks it.
        /// </summary>
        public void SelectRectangle(TilePoint start, TilePoint last, TilePoint now)
        {
            int left = Math.Min(start.X, now.X);
            int top = Math.Min(start.Y, now.Y);
            int right = Math.Max(start.X, now.X);
            int bottom = Math.Max(start.Y, now.Y);

            for (int y = Math.Min(top, last.Y); y <= Math.Max(bottom, last.Y); y++)
            {
                for (int x = Math.Min(left, last.X); x <= Math.Max(right, last.X); x++)
                {
                    if (x >= left && x <= right && y >= top && y <= bottom)
                    {
                        if (!this.IsTileSelected(x, y)) this.SelectTile(x, y);
                    }
                    else
                    {
                        // Outside the rectangle only tiles missing from the pre-drag snapshot are
                        // cleared, so a Control drag keeps the earlier selection.
                        if (this.IsTileSelected(x, y) && !mSaveSelectedTiles[x, y]) this.UnselectTile(x, y);
                    }
                }
            }
        }

        public bool IsTileSelected(int x, int y)
        {
            return mSelectedTiles[x, y];
        }

        public bool IsTileSelected(TilePoint tp)
        {
            return mSelectedTiles[tp.X, tp.Y];
        }
        #endregion

        #region Clipboard
        public void CopySelectedTiles()
        {
            mClipboard.CopyFromGrid();
            mClipboard.CopyTiles();
        }

        public void PasteSelectedTiles()
        {
            mClipboard.PasteTiles();
            mClipboard.CopyToGrid();
        }
        #endregion

        #region Rendering
        /// <summary>
        /// Every size-related setter calls this. When width, height or layers differ from
        /// mOldMapSize, new arrays are made and only the overlap is copied; new cells start as zero
        /// and unselected, and cells past the new size are dropped. For example, going from 10×10×1
        /// to 5×12×2 keeps x 0..4, y 0..9 of layer 0. The steps after that always run, so tile size
        /// and spacing changes also rebuild the image, scroll bars and event.
        /// </summary>
        private void ResizeMap()
        {
            if (new TilePoint(mMapWidth, mMapHeight, mMapLayers) != mOldMapSize)
            {
                int width = Math.Min(mOldMapSize.X, mMapWidth);
                int height = Math.Min(mOldMapSize.Y, mMapHeight);
                int layers = Math.Min(mOldMapSize.Z, mMapLayers);

                int[, ,] newTiles = new int[mMapWidth, mMapHeight, mMapLayers];
                bool[,] newSelect = new bool[mMapWidth, mMapHeight];

                for (int z = 0; z < layers; z++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            newTiles[x, y, z] = mTiles[x, y, z];

                            // Guards the copy for the case where no selection array has been
                            // allocated yet.
                            if (mSelectedTiles != null) newSelect[x, y] = mSelectedTiles[x, y];
                        }
                    }
                }

                mTiles = newTiles;
                mSelectedTiles = newSelect;

                mOldMapSize = new TilePoint(mMapWidth, mMapHeight, mMapLayers);
            }

            // The snapshot is retaken because the selection array may just have been replaced.
            SaveSelectedTiles();
            // The image is recreated at the new full size before any tile is repainted into it.
            CreateMemoryImage();
            RepaintAllTiles();

            this.Invalidate();

            // A page of scrolling moves by one tile plus its spacing.
            HScroll.LargeChange = TileWidth + TileSpacing;
            VScroll.LargeChange = TileHeight + TileSpacing;

            FixScrollBars();

            OnMapSizeChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Shows each bar only when its direction is enabled in ScrollBars and the map, plus the
        /// other bar's thickness, doesn't fit; hiding a bar resets its offset to zero. The
        /// horizontal test uses VScroll's visibility from before this call, while the vertical test
        /// uses the HScroll result just computed. It also lays out both bars and the corner panel
        /// and records the size for the next call.
        /// </summary>
        private void FixScrollBars()
        {
            int BarSize;
            if (VScroll.Visible) BarSize = BAR_SIZE;
            else BarSize = 0;

            // Example: ten 32-pixel tiles with spacing 1 give FullMapWidth 331; with the vertical
            // bar showing, a width of 350 exceeds 331 + 18, so the horizontal bar hides.
            if ((this.Width > (FullMapWidth + BarSize)) || !mShowHScroll)
            {
                mLeft = 0;
                HScroll.Value = 0;
                HScroll.Visible = false;
            }
            else
            {
                HScroll.Visible = true;
            }

            if (HScroll.Visible) BarSize = BAR_SIZE;
            else BarSize = 0;

            if ((this.Height > (FullMapHeight + BarSize)) || !mShowVScroll)
            {
                mTop = 0;
                VScroll.Value = 0;
                VScroll.Visible = false;
            }
            else
            {
                VScroll.Visible = true;
            }

            if (mShowHScroll)
            {
                if (mLeft > 0)
                {
                    // When the control grows while scrolled, the offset is reduced by the growth
                    // so more of the map's left side comes into view.
                    if (mOldSize.Width < this.Size.Width)
                    {
                        mLeft -= this.Size.Width - mOldSize.Width;

                        this.Invalidate();
                    }
                }

                if (HScroll.Visible)
                {
                    if (VScroll.Visible) HScroll.Width = this.Width - BAR_SIZE;
                    else HScroll.Width = this.Width;

                    HScroll.Height = BAR_SIZE;
                    HScroll.Top = this.Height - HScroll.Height;
                    HScroll.Left = 0;

                    if (VScroll.Visible) BarSize = BAR_SIZE;
                    else BarSize = -1;

                    // A scroll bar only reaches Maximum - LargeChange + 1, so one LargeChange
                    // (tile width plus spacing) is added to the overflow; BarSize adds room for
                    // the vertical bar, or takes one pixel off when it is hidden. Example: full
                    // width 331, control 300, vertical bar shown: 31 + 32 + 18 + 1 = 82, reachable
                    // up to 82 - 33 + 1 = 50.
                    HScroll.Maximum = (FullMapWidth - this.Width) + TileWidth + BarSize + TileSpacing;

                    if (HScroll.Minimum < 0) BarSize = 4;
                }
            }

            if (mShowVScroll)
            {
                if (mTop > 0)
                {
                    if (mOldSize.Height < this.Size.Height)
                    {
                        mTop -= this.Size.Height - mOldSize.Height;

                        this.Invalidate();
                    }
                }

                if (VScroll.Visible)
                {
                    if (HScroll.Visible) VScroll.Height = this.Height - BAR_SIZE;
                    else VScroll.Height = this.Height;

                    VScroll.Left = this.Width - VScroll.Width;
                    VScroll.Top = 0;

                    if (HScroll.Visible) BarSize = BAR_SIZE;
                    else BarSize = -1;

                    // Same sizing as HScroll.Maximum, using heights and the horizontal bar.
                    VScroll.Maximum = (FullMapHeight - this.Height) + TileHeight + BarSize + TileSpacing;
                }
            }

            // The corner panel fills the square between the two bars when both show.
            if (HScroll.Visible && VScroll.Visible)
            {
                Corner.Visible = true;
                Corner.Location = new Point(this.Width - BAR_SIZE, this.Height - BAR_SIZE);
            }
            else
            {
                Corner.Visible = false;
            }

            mOldSize = this.Size;
        }

        /// <summary>
        /// Adds the scroll offset and divides by the tile pitch (size plus spacing). A column or
        /// row past the map's end comes back as -1. Example: tile 32, spacing 1, mLeft 50, x 20
        /// gives (50 + 20) / 33 = 2.
        /// </summary>
        public TilePoint GetTileFromXY(int x, int y)
        {
            TilePoint tile = new TilePoint();

            tile.X = (mLeft + x) / (mTileWidth + mTileSpacing);
            tile.Y = (mTop + y) / (mTileHeight + mTileSpacing);

            if (tile.X >= mMapWidth)
            {
                tile.X = -1;
            }

            if (tile.Y >= MapHeight)
            {
                tile.Y = -1;
            }

            return tile;
        }

        /// <summary>
        /// Reads every layer at tp's X and Y, ignoring tp.Z; the array length equals MapLayers.
        /// </summary>
        public int[] GetTileLayers(TilePoint tp)
        {
            int[] layers = new int[mMapLayers];

            for (int z = 0; z < mMapLayers; z++)
            {
                layers[z] = this[new TilePoint((Point)tp, z)];
            }

            return layers;
        }

        /// <summary>
        /// Writes straight to mTiles, so the cell is repainted once after all layers are set.
        /// Entries beyond MapLayers are ignored, and a shorter array leaves the upper layers
        /// unchanged.
        /// </summary>
        public void SetTileLayers(TilePoint tp, int[] layers)
        {
            for (int z = 0; z < Math.Min(layers.Length, mMapLayers); z++)
            {
                mTiles[tp.X, tp.Y, z] = layers[z];
            }

            RepaintTile(tp);
            Invalidate(GetTileRect(tp));
        }

        /// <summary>
        /// Applies the same layer values to each selected cell, with the same length rules as
        /// SetTileLayers.
        /// </summary>
        public void SetSelectedTiles(int[] layers)
        {
            int count = Math.Min(layers.Length, mMapLayers);

            List<TilePoint> tiles = SelectedTiles;

            for (int i = 0; i < tiles.Count; i++)
            {
                int x = tiles[i].X;
                int y = tiles[i].Y;

                for (int z = 0; z < count; z++)
                {
                    mTiles[x, y, z] = layers[z];
                }

                RepaintTile(tiles[i]);
                Invalidate(GetTileRect(tiles[i]));
            }
        }
        #endregion

        #region Scrolling
        public event EventHandler<ScrollEventArgs> MapScroll;

        /// <summary>
        /// Takes the new value as the horizontal pixel offset and redraws the whole control, since
        /// every visible tile shifts.
        /// </summary>
        private void HScroll_Change(object Sender, ScrollEventArgs e)
        {
            mLeft = e.NewValue;

            this.Invalidate();

            OnMapScroll(e);
        }

        private void VScroll_Change(object Sender, ScrollEventArgs e)
        {
            mTop = e.NewValue;

            this.Invalidate();

            OnMapScroll(e);
        }
        #endregion

        #region Tile Stuff
        public void SetTile(int x, int y, int z, int value)
        {
            SetTile(new TilePoint(x, y, z), value);
        }

        public void SetTile(TilePoint tp, int value)
        {
            this[tp] = value;
        }

        /// <summary>
        /// Position in image pixels is the tile index times the pitch; tile 2 with width 32 and
        /// spacing 1 gives x 66.
        /// </summary>
        private Rectangle GetTileRect(TilePoint tile)
        {
            int x = tile.X * TileWidth + TileSpacing * tile.X;
            int y = tile.Y * TileHeight + TileSpacing * tile.Y;
            return new Rectangle(x, y, TileWidth, TileHeight);
        }
        #endregion

        #region Events
        public event EventHandler<MouseTileEventArgs> MouseDown;
        public event EventHandler<MouseTileEventArgs> MouseMove;
        public event EventHandler<MouseTileEventArgs> MouseUp;
        public event EventHandler<TileEventArgs> PaintTile;

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);

            Corner.BackColor = this.BackColor;
        }

        /// <summary>
        /// Bars are laid out again first, because FixScrollBars may change mLeft or mTop before the
        /// redraw.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            FixScrollBars();

            this.Invalidate();
        }

        protected void OnMapSizeChanged(EventArgs e)
        {
            // Copying the delegate to a local first keeps the null check and the call on the same
            // handler list.
            EventHandler<EventArgs> temp = MapSizeChanged;
            if (temp != null)
                temp(this, e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            // Redraws the last hovered tile without highlight so no highlight stays behind after
            // the mouse leaves.
            if (mRepaintHighlight) RepaintTile(mLastTileHover, false);
        }

        /// <summary>
        /// With selection enabled, a left click starts a new selection at the tile, or toggles it
        /// when Control is held, and snapshots the result for the drag. MouseDown is raised
        /// afterwards, so handlers see the updated selection. Clicks past the map's last row or
        /// column raise nothing.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (IsPointOnMap(e.Location))
            {
                EventHandler<MouseTileEventArgs> handler = MouseDown;

                TilePoint first = GetTileFromXY(e.X, e.Y);
                if (first.X < 0 || first.Y < 0) return;

                if (mAllowSelect && e.Button == MouseButtons.Left)
                {
                    mStartSelection = first;

                    if (!mAddSelection)
                    {
                        UnselectAll();
                        SelectTile(first);
                    }
                    else
                    {
                        ToggleSelectTile(first);
                    }

                    SaveSelectedTiles();
                }

                if (handler != null)
                {
                    handler(this, new MouseTileEventArgs(e, first, mAllowSelect));
                }
            }
        }

        /// <summary>
        /// The previous hover tile is redrawn plain first and the new one highlighted last, after
        /// handlers run. The selection is updated only when the tile under the mouse changes.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (IsPointOnMap(e.Location))
            {
                if (mRepaintHighlight) RepaintTile(mLastTileHover, false);

                TilePoint now = GetTileFromXY(e.X, e.Y);
                if (now.X < 0 || now.Y < 0) return;

                if (mLastMousePos != now)
                {
                    if (mAllowSelect && e.Button == MouseButtons.Left)
                    {
                        SelectRectangle(mStartSelection, mLastMousePos, now);
                    }

                    mLastMousePos = now;
                }

                EventHandler<MouseTileEventArgs> handler = MouseMove;
                if (handler != null)
                {
                    handler(this, new MouseTileEventArgs(e, now, mAllowSelect));
                }

                if (mRepaintHighlight) RepaintTile(now, true);
                mLastTileHover = now;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (IsPointOnMap(e.Location))
            {
                EventHandler<MouseTileEventArgs> handler = MouseUp;

                if (handler != null)
                {
                    handler(this, new MouseTileEventArgs(e, GetTileFromXY(e.X, e.Y)));
                }
            }
        }

        /// <summary>
        /// Moves by the wheel delta in pixels, so one notch of 120 scrolls 120 pixels up or down.
        /// The value is clamped to the bar's range and passed to the same handler the bar uses,
        /// which updates mTop and raises MapScroll.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            if (VScroll.Visible)
            {
                int newValue = VScroll.Value - e.Delta;

                if (newValue < VScroll.Minimum) newValue = VScroll.Minimum;
                if (newValue > VScroll.Maximum) newValue = VScroll.Maximum;

                VScroll.Value = newValue;

                VScroll_Change(this, new ScrollEventArgs(ScrollEventType.SmallDecrement, newValue));
            }
        }

        /// <summary>
        /// Key down and key up both take the current Control state, so the flag follows whether
        /// Control is held.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            mAddSelection = e.Control;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            mAddSelection = e.Control;
        }

        protected void OnPaintTile(TileEventArgs e)
        {
            EventHandler<TileEventArgs> temp = PaintTile;
            if (temp != null)
                temp(this, e);
        }

        protected void OnMapScroll(ScrollEventArgs e)
        {
            EventHandler<ScrollEventArgs> temp = MapScroll;
            if (temp != null)
                temp(this, e);
        }

        /// <summary>
        /// Left empty so the background is not erased before OnPaint; PaintNonMap and
        /// PaintShowingMap cover the area themselves, which avoids flicker.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Nothing is drawn until ResizeMap has created the off-screen image.
            if (memImage == null) return;

            PaintNonMap(e.Graphics);

            PaintShowingMap(e);
        }
        #endregion

        #region Real Paint Methods
        /// <summary>
        /// Filling with BackColor makes the spacing gaps, which no tile covers, show the
        /// background.
        /// </summary>
        private void CreateMemoryImage()
        {
            memImage = new Bitmap(FullMapWidth, FullMapHeight);
            memG = Graphics.FromImage(memImage);
            memG.FillRectangle(new SolidBrush(this.BackColor), new Rectangle(0, 0, memImage.Width, memImage.Height));
        }

        private void RepaintTile(TilePoint tile)
        {
            RepaintTile(tile, false);
        }

        /// <summary>
        /// Clears the cell in the image to BackColor, then raises PaintTile for each layer from z 0
        /// upward, so higher layers draw over lower ones; the PaintEventArgs passed wraps memG, so
        /// handlers draw into the image. The cell begins one spacing in from the edge: tile 2,
        /// width 32, spacing 1 gives x = 64 + 3 = 67. The rectangle is then shifted by the scroll
        /// offset and invalidated in client coordinates.
        /// </summary>
        private void RepaintTile(TilePoint tile, bool highlighted)
        {
            if (memG == null) return;

            int x = tile.X;
            int y = tile.Y;

            Rectangle rect = new Rectangle(x * TileWidth + (x + 1) * TileSpacing, y * TileHeight + (y + 1) * TileSpacing, TileWidth, TileHeight);
            memG.FillRectangle(new SolidBrush(this.BackColor), rect);

            if (PaintTile != null)
            {
                for (int z = 0; z < mMapLayers; z++)
                {
                    OnPaintTile(new TileEventArgs(new PaintEventArgs(memG, rect), new TilePoint(x, y, z), highlighted, mSelectedTiles[x, y]));
                }
            }

            rect.X -= mLeft;
            rect.Y -= mTop;
            this.Invalidate(rect);
        }

        /// <summary>
        /// Redraws every cell with all its layers; Z 0 is passed because RepaintTile loops over the
        /// layers itself.
        /// </summary>
        private void RepaintAllTiles()
        {
            for (int y = 0; y < MapHeight; y++)
            {
                for (int x = 0; x < MapWidth; x++)
                {
                    RepaintTile(new TilePoint(x, y, 0));
                }
            }
        }
        #endregion

        /// <summary>
        /// Writes the off-screen image of the whole map, gaps included, to the named file.
        /// </summary>
        public void SaveMemoryImage(string filename)
        {
            memImage.Save(filename);
        }

        #region Paint Helper Methods
        /// <summary>
        /// Fills the client area to the right of and below the map's on-screen end with BackColor,
        /// since OnPaintBackground paints nothing; right and bottom are capped at the control size.
        /// </summary>
        private void PaintNonMap(Graphics g)
        {
            int right = FullMapWidth - mLeft;
            int bottom = FullMapHeight - mTop;

            if (right > this.Width) right = this.Width;
            if (bottom > this.Height) bottom = this.Height;

            g.FillRectangle(new SolidBrush(this.BackColor), right, 0, this.Width - right, this.Height);
            g.FillRectangle(new SolidBrush(this.BackColor), 0, bottom, this.Width, this.Height - bottom);
        }

        /// <summary>
        /// Copies the invalidated region from the image, shifted by the scroll offset; a clip of
        /// (0, 0, 100, 50) with mLeft 40 takes source (40, 0, 100, 50).
        /// </summary>
        private void PaintShowingMap(PaintEventArgs e)
        {
            Rectangle rect = e.ClipRectangle;
            Rectangle take = new Rectangle(rect.Left + mLeft, rect.Top + mTop, rect.Width, rect.Height);
            e.Graphics.DrawImage(memImage, rect, take, GraphicsUnit.Pixel);
            e.Graphics.ResetClip();
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Tests only the control's client bounds, with the edges included; GetTileFromXY handles
        /// points past the map by returning -1.
        /// </summary>
        public bool IsPointOnMap(Point pt)
        {
            if ((pt.X > this.Width || pt.X < 0) || (pt.Y > this.Height || pt.Y < 0))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public override string ToString()
        {
            return string.Format("MapWidth = {0} MapHeight = {1} MapLayers = {2}", MapWidth, MapHeight, MapLayers);
        }

        /// <summary>
        /// Returns a new 32-bit ARGB copy in which the colour matrix maps each colour channel to 1
        /// minus its value and keeps alpha. Both the original and the new bitmap stay with the
        /// caller.
        /// </summary>
        public static Bitmap InvertBitmap(Bitmap oldimg)
        {
            ImageAttributes attr = new ImageAttributes();
            float[][] ptsArray ={	new float[] {-1, 0, 0, 0, 0},
								new float[] {0, -1, 0, 0, 0},
								new float[] {0,  0, -1, 0, 0},
								new float[] {0,  0,  0, 1, 0},
								new float[] {1 ,1 ,1, 0, 1}};

            ColorMatrix clrMatrix = new ColorMatrix(ptsArray);
            attr.SetColorMatrix(clrMatrix);

            Bitmap temp = new Bitmap(oldimg.Width, oldimg.Height, PixelFormat.Format32bppArgb);
            // Keeps the source DPI so the copy draws at the same physical size; skipped when no
            // resolution is reported.
            if (oldimg.HorizontalResolution > 0) temp.SetResolution(oldimg.HorizontalResolution, oldimg.VerticalResolution);

            Graphics g = Graphics.FromImage(temp);

            g.DrawImage(oldimg, new Rectangle(0, 0, temp.Width, temp.Height), 0, 0, oldimg.Width, oldimg.Height, GraphicsUnit.Pixel, attr);

            g.Dispose();
            attr.Dispose();

            return temp;
        }
        #endregion

        #region Properties

        #region Appearance
        /// <summary>
        /// Only permits each bar; FixScrollBars still hides a bar whose direction fits on screen.
        /// </summary>
        [Browsable(true),
        Category("Appearance"),
        Description("Indicates which scroll bars will be shown for this control.")]
        public ScrollBars ScrollBars
        {
            get
            {
                ScrollBars sb = ScrollBars.None;

                if (mShowHScroll)
                {
                    sb = sb | ScrollBars.Horizontal;
                }

                if (mShowVScroll)
                {
                    sb = sb | ScrollBars.Vertical;
                }

                return sb;
            }

            set
            {
                // The masked enum is nonzero, and so converts to true, when that flag is set.
                mShowHScroll = Convert.ToBoolean(value & ScrollBars.Horizontal);
                mShowVScroll = Convert.ToBoolean(value & ScrollBars.Vertical);

                FixScrollBars();
            }
        }
        #endregion

        #region Grid

        #region Map Information
        [Browsable(false)]
        public int MapWidth
        {
            get
            {
                return mMapWidth;
            }

            // Values below 1 throw; otherwise the map is resized, keeping the overlapping tiles.
            set
            {
                if (value <= 0) throw new Exception("Map Width must be greater than 0");

                mMapWidth = value;

                ResizeMap();
            }
        }

        [Browsable(false)]
        public int MapHeight
        {
            get
            {
                return mMapHeight;
            }

            set
            {
                if (value <= 0) throw new Exception("Map Height must be greater than 0");

                mMapHeight = value;

                ResizeMap();
            }
        }

        /// <summary>
        /// Map size in tiles. The setter assigns both dimensions before a single ResizeMap.
        /// </summary>
        [Browsable(true),
        Category("Grid"),
        Description("The size of the Maps in pixels.")]
        public Size MapSize
        {
            get
            {
                return new Size(MapWidth, MapHeight);
            }
            set
            {
                if (value.Width <= 0 || value.Height <= 0) throw new Exception("Width and Height must be greater than 0");

                mMapWidth = value.Width;
                mMapHeight = value.Height;

                ResizeMap();
            }
        }

        [Browsable(true),
        Category("Grid"),
        Description("How many layers of tiles are on top of each other.")]
        public int MapLayers
        {
            get
            {
                return mMapLayers;
            }

            set
            {
                if (value <= 0) throw new Exception("Map Layers must be greater than 0");

                mMapLayers = value;

                ResizeMap();
            }
        }
        #endregion

        #region Tile Information
        /// <summary>
        /// Zero is allowed; the gap also lies before the first tile and after the last.
        /// </summary>
        [Browsable(true),
        Category("Grid"),
        Description("The spacing between all the tiles, in pixels.")]
        public int TileSpacing
        {
            get
            {
                return mTileSpacing;
            }

            set
            {
                if (value < 0) throw new Exception("Tile Spacing must be greater or equal to 0");

                mTileSpacing = value;

                ResizeMap();
            }
        }

        [Browsable(false)]
        public int TileWidth
        {
            get
            {
                return mTileWidth;
            }

            set
            {
                if (value <= 0) throw new Exception("Tile Width must be greater than 0");

                mTileWidth = value;

                ResizeMap();
            }
        }

        [Browsable(false)]
        public int TileHeight
        {
            get
            {
                return mTileHeight;
            }

            set
            {
                if (value <= 0) throw new Exception("Tile Height must be greater than 0");

                mTileHeight = value;

                ResizeMap();
            }
        }

        [Browsable(true),
        Category("Grid"),
        Description("The size of the tiles in pixels.")]
        public Size TileSize
        {
            get
            {
                return new Size(TileWidth, TileHeight);
            }
            // Sets both dimensions before a single ResizeMap, which rebuilds the image at the new
            // pixel size.
            set
            {
                if (value.Width <= 0 || value.Height <= 0) throw new Exception("Width and Height must be greater than 0");

                mTileWidth = value.Width;
                mTileHeight = value.Height;

                ResizeMap();
            }
        }
        #endregion

        #region Information Properties
        /// <summary>
        /// Every tile plus a gap on each side, so ten 32-pixel tiles with spacing 1 make 320 + 11 =
        /// 331 pixels.
        /// </summary>
        [Browsable(false)]
        public int FullMapWidth
        {
            get
            {
                return (TileWidth * MapWidth) + (TileSpacing * (MapWidth + 1));
            }
        }

        [Browsable(false)]
        public int FullMapHeight
        {
            get
            {
                return (TileHeight * MapHeight) + (TileSpacing * (MapHeight + 1));
            }
        }

        [Browsable(false)]
        public Size FullMapSize
        {
            get
            {
                return new Size(FullMapWidth, FullMapHeight);
            }
        }

        [Browsable(false)]
        public Point ViewingPoint
        {
            get
            {
                return new Point(mLeft, mTop);
            }

            // Each offset is capped at the matching bar's Maximum and written to the bar, then the
            // layout is refreshed and the whole control redrawn.
            set
            {
                mLeft = Math.Min(value.X, HScroll.Maximum);
                mTop = Math.Min(value.Y, VScroll.Maximum);

                HScroll.Value = mLeft;
                VScroll.Value = mTop;

                FixScrollBars();
                this.Invalidate();
            }
        }

        /// <summary>
        /// When set, each mouse move redraws two cells, the old hover tile and the new one.
        /// </summary>
        [Browsable(true),
        Category("Behavior"),
        Description("Whether to repaint the tile under the mouse so it is highlighted. This can take up CPU when moving the mouse.")]
        public bool HighlightTileUnderMouse
        {
            get
            {
                return mRepaintHighlight;
            }

            set
            {
                mRepaintHighlight = value;
            }
        }
        #endregion

        #endregion

        #region Selection

        [Browsable(false)]
        public bool AllowSelect
        {
            get
            {
                return mAllowSelect;
            }

            set
            {
                mAllowSelect = value;
            }
        }

        /// <summary>
        /// Builds a new list on every read by scanning the whole map row by row, with Z set to 0,
        /// so a loop should read it once.
        /// </summary>
        [Browsable(false)]
        public List<TilePoint> SelectedTiles
        {
            get
            {
                List<TilePoint> tiles = new List<TilePoint>();

                for (int y = 0; y < mMapHeight; y++)
                {
                    for (int x = 0; x < mMapWidth; x++)
                    {
                        if (mSelectedTiles[x, y])
                        {
                            tiles.Add(new TilePoint(x, y, 0));
                        }
                    }
                }

                return tiles;
            }
        }

        /// <summary>
        /// First selected cell in row order, top row first and left to right, or (-1, -1, -1) when
        /// nothing is selected.
        /// </summary>
        [Browsable(false)]
        public TilePoint FirstSelectedTile
        {
            get
            {
                for (int y = 0; y < mMapHeight; y++)
                {
                    for (int x = 0; x < mMapWidth; x++)
                    {
                        if (mSelectedTiles[x, y])
                        {
                            return new TilePoint(x, y, 0);
                        }
                    }
                }

                return new TilePoint(-1, -1, -1);
            }
        }

        /// <summary>
        /// Trims the clipboard's paste area so it ends at the map's last column and row; X 8 with
        /// width 4 on a 10-wide map becomes width 2. Returns (-1, -1, -1, -1) when its X or Y is at
        /// or past the control's Width or Height.
        /// </summary>
        public Rectangle PastingSelectionArea
        {
            get
            {
                Rectangle rect = mClipboard.PastingGridArea;

                if (rect.X >= this.Width || rect.Y >= this.Height)
                {
                    return new Rectangle(-1, -1, -1, -1);
                }

                if (rect.Right >= mMapWidth) rect.Width = mMapWidth - rect.X;
                if (rect.Bottom >= mMapHeight) rect.Height = mMapHeight - rect.Y;

                return rect;
            }
        }
        #endregion

        #region Undo
        /// <summary>
        /// Counts are read from mUndoStack.
        /// </summary>
        public int UndoCount
        {
            get
            {
                return mUndoStack.UndoCount;
            }
        }

        public int RedoCount
        {
            get
            {
                return mUndoStack.RedoCount;
            }
        }
        #endregion

        #endregion
    }
}
