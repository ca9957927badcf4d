/*
 * Tile pairs a grid location with an array of per-layer values. The constructors keep the given
 * array itself rather than a copy, and the indexer reads and writes entries of that array.
 */
using System;

namespace Teltavik.TileEditor
{

	[Serializable]
	public struct Tile
	{

		private TilePoint mLocation;

		private int[] mValue;

		public Tile(TilePoint tp, params int[] value)
		{
			mLocation = tp;
			mValue = value;
		}

		public Tile(int x, int y, int z, params int[] value)
		{
			mLocation = new TilePoint(x, y, z);
			mValue = value;
		}

		public TilePoint Location {
			get { return mLocation; }
			set { mLocation = value; }
		}

		/// <summary>
		/// Tile is a struct but the array is a reference, so a write through this indexer is also
		/// seen by every copy of the same Tile.
		/// </summary>
		public int this[int z] {
			get { return mValue[z]; }
			set { mValue[z] = value; }
		}

		public int[] Values {
			get { return mValue; }
			set { mValue = value; }
		}

		public override string ToString()
		{
			return string.Format("{0} Value = {1}", mLocation.ToString(), mValue.ToString());
		}
	}

}
