/*
 * The outline effect the game's texts carry; the outline colour (effectColor) is what the screens
 * set.
 */
using UnityEngine.UI;

namespace JALRERA.UI.uGUI
{
    public class uGUIRichOutline : Outline
    {
    }
}
