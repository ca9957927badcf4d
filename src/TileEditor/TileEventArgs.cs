/*
 * Carries what a tile-painting or tile-mouse handler needs: the underlying Windows Forms paint or
 * mouse arguments, the tile's location, and state flags. Every value is set only through a
 * constructor and exposed through read-only properties, so an instance cannot change after it is
 * built. Shorter constructors chain to fuller ones, leaving the location at its default and the
 * flags false.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace Teltavik.TileEditor {
    /// <summary>
    /// Event data for painting a single tile.
    /// </summary>
    public class TileEventArgs : EventArgs {
        private bool mHighlighted;
        private bool mSelected;
        private PaintEventArgs mPaintArgs;
        private TilePoint mLocation = default(TilePoint);

        /// <summary>
        /// Leaves PaintArgs null, so a handler that draws through PaintArgs needs an instance built
        /// from a PaintEventArgs.
        /// </summary>
        public TileEventArgs() {
        }

        public TileEventArgs(PaintEventArgs pea)
            : this(pea, default(TilePoint), false, false) {
        }

        public TileEventArgs(PaintEventArgs pea, TilePoint location, bool highlighted, bool selected) {
            mHighlighted = highlighted;
            mSelected = selected;
            mPaintArgs = pea;
            mLocation = location;
        }

        public PaintEventArgs PaintArgs {
            get { return mPaintArgs; }
        }

        public TilePoint Location {
            get { return mLocation; }
        }

        public bool Highlighted {
            get { return mHighlighted; }
        }

        public bool Selected {
            get { return mSelected; }
        }
    }

    /// <summary>
    /// Event data for a mouse action over a tile.
    /// </summary>
    public class MouseTileEventArgs : EventArgs {
        private bool mSelecting;
        private MouseEventArgs mMouseArgs;
        private TilePoint mLocation = default(TilePoint);

        /// <summary>
        /// Leaves MouseArgs null and the location at its default.
        /// </summary>
        public MouseTileEventArgs() {
        }

        public MouseTileEventArgs(MouseEventArgs mea)
            : this(mea, default(TilePoint)) {
        }

        /// <summary>
        /// Selecting stays false here; only the three-argument constructor sets it.
        /// </summary>
        public MouseTileEventArgs(MouseEventArgs mea, TilePoint location) {
            mMouseArgs = mea;
            mLocation = location;
        }

        public MouseTileEventArgs(MouseEventArgs mea, TilePoint location, bool selecting) {
            mMouseArgs = mea;
            mLocation = location;
            mSelecting = selecting;
        }

        public MouseEventArgs MouseArgs {
            get { return mMouseArgs; }
        }

        public TilePoint Location {
            get { return mLocation; }
        }

        public bool Selecting {
            get { return mSelecting; }
        }
    }
}
