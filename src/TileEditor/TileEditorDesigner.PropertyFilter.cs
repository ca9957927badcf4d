/*
 * Removes six inherited appearance properties from those the designer shows for the tile editor.
 */
using System.Collections;
using System.Windows.Forms.Design;

namespace Teltavik.TileEditor {
    /// <summary>
    /// Designer that hides properties the tile editor does not support.
    /// </summary>
    public partial class TileEditorDesigner : ScrollableControlDesigner {
        protected override void PreFilterProperties(IDictionary properties) {
            // The base fills the dictionary first, so removing entries afterward keeps them out.
            base.PreFilterProperties(properties);
            properties.Remove("BackgroundImage");
            properties.Remove("BackgroundImageLayout");
            properties.Remove("BorderStyle");
            properties.Remove("Font");
            properties.Remove("ForeColor");
            properties.Remove("RightToLeft");
        }
    }
}
