/*
 * Declares handler signatures for events that carry mouse-tile or tile arguments.
 */
namespace Teltavik.TileEditor
{
	public delegate void MouseTileEventHandler(object sender, MouseTileEventArgs e);
	public delegate void TileEventHandler(object sender, TileEventArgs e);

}
