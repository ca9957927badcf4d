/*
 * Designer for the tile editor that reports no selection rules, so the designer offers no grab
 * handles to move or resize it.
 */
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;

namespace Teltavik.TileEditor
{
    public partial class TileEditorDesigner : ScrollableControlDesigner
    {
        public override SelectionRules SelectionRules
        {
            get
            {
                return SelectionRules.None;
            }
        }
    }
}
