/*
 * TileBlock holds a set of tiles copied from the editor's selection and pastes them back, shifted
 * so the block's top-left corner lands on the first selected tile. Tiles that would fall outside
 * the editor's pasting area are dropped. Blocks move between copy and paste through the clipboard
 * under the custom "TileFormat" format.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Teltavik.TileEditor
{

	[Serializable]
	public class TileBlock : List<Tile>
	{

		/// <summary>
		/// This field is left out of serialization, so a block read back from the clipboard has no
		/// editor. That is why PasteTiles copies its tiles into a block that already has one.
		/// </summary>
		[NonSerialized]
		private TileEditor mEditor;

		public TileBlock(TileEditor parent)
		{
			mEditor = parent;
		}

		public void CopyFromGrid()
		{
			this.Clear();
			foreach (TilePoint tp in mEditor.SelectedTiles) {
				Add(new Tile(tp, mEditor.GetTileLayers(tp)));
			}
		}

		public void CopyToGrid()
		{
			// A negative X means there is no usable start point, and then nothing is pasted.
			TilePoint startPoint = mEditor.FirstSelectedTile;
			if (startPoint.X >= 0) {
				// The minimum X and Y start at the map size and are then lowered to the block's
				// top-left corner. For example, tiles at (5,3) and (6,3) with the first selected
				// tile at (10,10) land at (10,10) and (11,10).
				TilePoint minPointsFound = new TilePoint(mEditor.MapWidth, mEditor.MapHeight, 0);
				foreach (Tile t in this) {
					if (t.Location.X < minPointsFound.X)
						minPointsFound.X = t.Location.X;
					if (t.Location.Y < minPointsFound.Y)
						minPointsFound.Y = t.Location.Y;
				}
				Rectangle area = mEditor.PastingSelectionArea;
				foreach (Tile tile in this) {
					Point newpoint = new Point(startPoint.X + tile.Location.X - minPointsFound.X,
																		startPoint.Y + tile.Location.Y - minPointsFound.Y);

					if (area.Contains(newpoint)) {
						mEditor.SetTileLayers((TilePoint)newpoint, tile.Values);
					}
				}
			}
		}

		public Rectangle PastingGridArea {
			get {
				TilePoint startPoint = mEditor.FirstSelectedTile;
				if (startPoint.X >= 0) {
					TilePoint minPointsFound = new TilePoint(mEditor.MapWidth, mEditor.MapHeight, 0);
					TilePoint maxPointsFound = new TilePoint(0, 0, 0);
					foreach (Tile t in this) {
						if (t.Location.X < minPointsFound.X)
							minPointsFound.X = t.Location.X;
						if (t.Location.Y < minPointsFound.Y)
							minPointsFound.Y = t.Location.Y;
						if (t.Location.X > maxPointsFound.X)
							maxPointsFound.X = t.Location.X;
						if (t.Location.Y > maxPointsFound.Y)
							maxPointsFound.Y = t.Location.Y;
					}
					// The width is the span of X values plus one, so tiles at X 5 through 7 give a
					// width of 3.
					return new Rectangle(startPoint.X, startPoint.Y,
				(maxPointsFound.X - minPointsFound.X) + 1, (maxPointsFound.Y - minPointsFound.Y) + 1);
				} else {
					// This rectangle means there is no selection to paste into.
					return new Rectangle(-1, -1, -1, -1);
				}
			}
		}

		public void CopyTiles()
		{
			CopyTiles(this);
		}

		public void PasteTiles()
		{
			PasteTiles(this);
		}

		public static void CopyTiles(TileBlock block)
		{
			Clipboard.SetData("TileFormat", block);
		}

		public static void PasteTiles(TileBlock block)
		{
			if (Clipboard.ContainsData("TileFormat")) {
				TileBlock pasted = (TileBlock)Clipboard.GetData("TileFormat");
				// Without the identity check, pasting a block into itself would first Clear the
				// source and then add nothing back.
				if (block != null && pasted != null && !ReferenceEquals(pasted, block)) {
					block.Clear();
					block.AddRange(pasted);
				}
			}
		}


	}

}
