/*
 * A mutable value for a tile's column, row and layer, equal only when all three match; casting to
 * Point drops Z and casting from Point sets Z to 0.
 */
using System;
using System.Drawing;

namespace Teltavik.TileEditor
{

	[Serializable]
	public struct TilePoint
	{

		private int mX;

		private int mY;

		private int mZ;

		public TilePoint(int x, int y, int z)
		{
			mX = x;
			mY = y;
			mZ = z;
		}

		public TilePoint(Point pt, int z)
		{
			mX = pt.X;
			mY = pt.Y;
			mZ = z;
		}

		public int X {
			get { return mX; }
			set { mX = value; }
		}

		public int Y {
			get { return mY; }
			set { mY = value; }
		}

		public int Z {
			get { return mZ; }
			set { mZ = value; }
		}

		public static bool operator ==(TilePoint a, TilePoint b)
		{
			return a.mX == b.mX && a.mY == b.mY && a.mZ == b.mZ;
		}

		public static bool operator !=(TilePoint a, TilePoint b)
		{
			return !(a == b);
		}

		public static explicit operator Point(TilePoint tp)
		{
			return new Point(tp.mX, tp.mY);
		}

		public static explicit operator TilePoint(Point pt)
		{
			return new TilePoint(pt, 0);
		}

		public override bool Equals(object obj)
		{
			return obj is TilePoint && this == (TilePoint)obj;
		}

		public override int GetHashCode()
		{
			// Y is shifted by 10 and Z by 20, so values of 1024 or more overlap other fields; ==
			// still decides equality.
			return mX ^ (mY << 10) ^ (mZ << 20);
		}

		public override string ToString()
		{
			return string.Format("X = {0} Y = {1} Z = {2}", mX, mY, mZ);
		}
	}

}
