// Stand-in for Unity's KeyCode and SystemLanguage enums, with Unity's numeric values.
namespace UnityEngine
{
    public enum KeyCode
    {
        Space = 32,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
    }

    public enum SystemLanguage
    {
        English = 10,
        Japanese = 22,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
    }
}
