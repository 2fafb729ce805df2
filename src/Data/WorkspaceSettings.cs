namespace SELLEREN.VrmCC.Data
{
    /// <summary>
    /// The three arrays are parallel and must stay in the same order as Type. NumSettings must
    /// equal their length, since it is used as the dictionary capacity.
    /// </summary>
    public struct WorkspaceSettings
    {
        public static int NumSettings = 5;
        public static string[] Types = { "Walk", "FieldDamage", "SideView", "Face", "Picture"};
        /// <summary>
        /// Each entry is a SpringBoneData key, used as the default motion for the matching type.
        /// </summary>
        public static string[] DefaultMotionName = { "down", "fieldDamage", "advance", "face", "picture" };
        public enum Type
        {
            Walk,
            FieldDamage,
            SideView,
            Other,
            Picture
        }
    }
}
