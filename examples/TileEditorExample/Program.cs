/*
 * Hosts a tile editor in a form and paints its map from tile values, with layer 0 as a full square
 * and layer 1 as a smaller inset square under the selection and highlight outlines. Each change
 * from a right click or a shortcut follows the same order: record the tiles about to change into
 * the editor's undo group, change them, then apply and clear the group so the change becomes one
 * undo step.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Teltavik.TileEditor;

namespace TileEditorExample
{
    // A host for the TileEditor: right click raises a tile (Shift: its upper layer), a left drag
    // selects, Ctrl+C copies, Ctrl+V pastes, Delete clears, Ctrl+Z undoes, Ctrl+Y redoes, Ctrl+S saves map.png.
    public class ExampleForm : Form
    {
        /// <summary>
        /// A tile's value picks its colour modulo the array length, so 7 paints SteelBlue; right
        /// clicks cycle values 0 to 4.
        /// </summary>
        private static readonly Color[] Colours = { Color.Wheat, Color.ForestGreen, Color.SteelBlue, Color.SandyBrown, Color.DimGray };

        private TileEditor mEditor = new TileEditor();

        public ExampleForm()
        {
            Text = "Teltavik TileEditor example";
            ClientSize = new Size(480, 360);
            // Lets the form's OnKeyDown see the shortcuts before the editor does, even while the
            // editor has focus.
            KeyPreview = true;

            mEditor.Dock = DockStyle.Fill;
            mEditor.AllowSelect = true;
            mEditor.HighlightTileUnderMouse = true;
            mEditor.PaintTile += Editor_PaintTile;
            mEditor.MouseDown += Editor_MouseDown;
            Controls.Add(mEditor);

            Shown += delegate
            {
                mEditor.MapLayers = 2;
                mEditor.MapSize = new Size(20, 15);
            };
        }

        private void Editor_PaintTile(object sender, TileEventArgs e)
        {
            Graphics g = e.PaintArgs.Graphics;
            Rectangle rect = e.PaintArgs.ClipRectangle;
            int value = mEditor[e.Location];
            Brush brush = new SolidBrush(Colours[value % Colours.Length]);

            // Layer 1 paints only non-zero values, 8 pixels in from each side, so 0 leaves the
            // layer 0 colour showing.
            if (e.Location.Z == 0) g.FillRectangle(brush, rect);
            else if (value != 0) g.FillRectangle(brush, Rectangle.Inflate(rect, -8, -8));

            // Outlines are drawn only on the layer 1 pass, so they need at least two layers; width
            // and height lose 1 to keep the pen inside the tile.
            if (e.Location.Z == 1 && e.Selected) g.DrawRectangle(Pens.Red, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
            if (e.Location.Z == 1 && e.Highlighted) g.DrawRectangle(Pens.Yellow, rect.X + 2, rect.Y + 2, rect.Width - 5, rect.Height - 5);
        }

        private void Editor_MouseDown(object sender, MouseTileEventArgs e)
        {
            if (e.MouseArgs.Button != MouseButtons.Right) return;

            // Only Shift on its own picks layer 1; Shift with Ctrl or Alt gives layer 0.
            TilePoint tp = new TilePoint((Point)e.Location, ModifierKeys == Keys.Shift ? 1 : 0);
            // The old value is recorded before the change, so value 4 becomes 0 and Ctrl+Z brings
            // back 4.
            mEditor.AddTileToUndoGroup(new UndoTile(tp, mEditor[tp]));
            mEditor[tp] = (mEditor[tp] + 1) % Colours.Length;
            mEditor.ApplyAndClearUndoGroup();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.Control && e.KeyCode == Keys.C) mEditor.CopySelectedTiles();
            if (e.Control && e.KeyCode == Keys.V)
            {
                // Recording the whole paste area first lets one undo restore every tile the paste
                // covered.
                mEditor.AddTilesToUndoGroup(mEditor.PastingSelectionArea);
                mEditor.PasteSelectedTiles();
                mEditor.ApplyAndClearUndoGroup();
            }
            if (e.KeyCode == Keys.Delete)
            {
                mEditor.AddSelectionToUndoGroup();
                // A new array holds one zero per layer, which clears every layer of each selected
                // tile.
                mEditor.SetSelectedTiles(new int[mEditor.MapLayers]);
                mEditor.ApplyAndClearUndoGroup();
            }
            if (e.Control && e.KeyCode == Keys.Z) mEditor.Undo();
            if (e.Control && e.KeyCode == Keys.Y) mEditor.Redo();
            if (e.Control && e.KeyCode == Keys.S) mEditor.SaveMemoryImage("map.png");
        }

        [STAThread]
        public static void Main()
        {
            Application.Run(new ExampleForm());
        }
    }
}
