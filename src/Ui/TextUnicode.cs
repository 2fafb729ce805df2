using System.Globalization;
using UnityEngine.UI;

namespace SELLEREN.VrmCC.Ui
{
    /// <summary>
    /// Text that shows one glyph of an icon font, given as its character.
    /// </summary>
    public class TextUnicode : Text
    {
        /// <summary>
        /// Callers pass the icon's character itself ("\uE88E"); a code point written in hex
        /// ("E88E") is turned into that character too.
        /// </summary>
        public void ChangeIcon(string code)
        {
            if (code != null && code.Length >= 4 &&
                int.TryParse(code, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var point) &&
                point <= 0x10FFFF && (point < 0xD800 || point > 0xDFFF))
            {
                text = char.ConvertFromUtf32(point);
            }
            else
            {
                text = code;
            }
        }
    }
}
