/*
 * Undo and redo history for single-layer tile values. AddChange pushes a group of earlier values
 * and empties the redo stack, since a new change makes the redo history invalid. Undo pops a
 * group, records the editor's current values at the same locations as a redo group, and then
 * applies the old values. Redo works the same way in reverse. The snapshot must be taken before
 * Apply; otherwise it would capture the values that were just restored.
 */
using System;
using System.Collections.Generic;
namespace Teltavik.TileEditor
{

	public class UndoStack
	{

		private TileEditor mEditor;

		private Stack<UndoGroup> mUndoStack = new Stack<UndoGroup>();

		private Stack<RedoGroup> mRedoStack = new Stack<RedoGroup>();

		public UndoStack(TileEditor parent)
		{
			mEditor = parent;
		}

		public void AddChange(UndoGroup item)
		{
			mUndoStack.Push(item);
			ClearRedoStack();
		}

		public UndoGroup Undo()
		{
			if (mUndoStack.Count > 0) {
				UndoGroup undoitem = mUndoStack.Pop();
				RedoGroup redoitem = CreateRedo(undoitem);
				mRedoStack.Push(redoitem);
				undoitem.Apply(mEditor);
				return undoitem;
			} else
				return null;
		}

		public RedoGroup Redo()
		{
			if (mRedoStack.Count > 0) {
				RedoGroup redoitem = mRedoStack.Pop();
				UndoGroup undoitem = CreateUndo(redoitem);
				mUndoStack.Push(undoitem);
				redoitem.Apply(mEditor);
				return redoitem;
			} else
				return null;
		}


		/// <summary>
		/// Reads the value at each location now, before the redo is applied, so undoing the redo
		/// brings these values back.
		/// </summary>
		private UndoGroup CreateUndo(RedoGroup redoitem)
		{
			UndoGroup undogroup = new UndoGroup();
			foreach (UndoTile tile in redoitem) {
				undogroup.Add(new UndoTile(tile.Location, mEditor[tile.Location]));
			}
			return undogroup;
		}

		private RedoGroup CreateRedo(UndoGroup undoitem)
		{
			RedoGroup redogroup = new RedoGroup();
			foreach (UndoTile tile in undoitem) {
				redogroup.Add(new UndoTile(tile.Location, mEditor[tile.Location]));
			}
			return redogroup;
		}

		public void ClearUndoStack()
		{
			mUndoStack.Clear();
		}

		public void ClearRedoStack()
		{
			mRedoStack.Clear();
		}

		public void ClearAll()
		{
			ClearUndoStack();
			ClearRedoStack();
		}
		public bool CanUndo {
			get {
				if (mUndoStack.Count > 0) {
					return true;
				} else {
					return false;
				}
			}
		}

		public bool CanRedo {
			get {
				if (mRedoStack.Count > 0) {
					return true;
				} else {
					return false;
				}
			}
		}

		public int UndoCount {
			get { return mUndoStack.Count; }
		}

		public int RedoCount {
			get { return mRedoStack.Count; }
		}

		public override string ToString()
		{
			return string.Format("Undos = {0} Redos = {1}", mUndoStack.Count, mRedoStack.Count);
		}

	}

	public class UndoGroup : List<UndoTile>
	{

		/// <summary>
		/// The tiles are written in list order, so if a location appears twice the later entry
		/// wins. LocationExists lets callers avoid adding the same location twice.
		/// </summary>
		public void Apply(TileEditor editor)
		{
			foreach (UndoTile tile in this) {
				editor.SetTile(tile.Location, tile.Value);
			}
		}

		public bool LocationExists(UndoTile tile)
		{
			return LocationExists(tile.Location);
		}

		public bool LocationExists(TilePoint tp)
		{
			foreach (UndoTile tile in this) {
				if (tile.Location == tp)
					return true;
			}
			return false;
		}

	}

	/// <summary>
	/// Has no members of its own; it differs from UndoGroup only in type.
	/// </summary>
	public class RedoGroup : UndoGroup
	{
	}

	/// <summary>
	/// Each entry stores one value at a location that includes its layer Z, unlike Tile, which
	/// stores every layer.
	/// </summary>
	public struct UndoTile
	{

		private TilePoint mLocation;

		private int mValue;

		public UndoTile(TilePoint tp, int value)
		{
			mLocation = tp;
			mValue = value;
		}

		public UndoTile(int x, int y, int z, int value)
		{
			mLocation = new TilePoint(x, y, z);
			mValue = value;
		}

		public TilePoint Location {
			get { return mLocation; }
			set { mLocation = value; }
		}

		public int Value {
			get { return mValue; }
			set { mValue = value; }
		}

		public override string ToString()
		{
			return string.Format("{0} Value = {1}", mLocation.ToString(), mValue);
		}

	}




}
