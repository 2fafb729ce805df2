using UnityEngine.UI;

namespace SELLEREN.VrmCC.Ui
{
    /// <summary>
    /// Text that shows one glyph of an icon font, given as its character.
    /// </summary>
    public class TextUnicode : Text
    {
        /// <summary>
        /// Callers pass the icon's character itself ("\uE88E").
        /// </summary>
        public void ChangeIcon(string code)
        {
            text = code;
        }
    }
}
