namespace SELLEREN.VrmCC.Data
{
    /// <summary>
    /// Motion names. Each value is also the field name in FrameSettings, SpringBoneSettings,
    /// BlendShapeSettings and CameraSettings, and the key of their Settings dictionaries.
    /// </summary>
    public static class Animations
    {
        public const string Down        = "down";
        public const string Up          = "up";
        public const string Left        = "left";
        public const string Right       = "right";
        public const string FieldDamage = "fieldDamage";
        public const string Advance     = "advance";
        public const string Wait        = "wait";
        public const string Chant       = "chant";
        public const string Defence     = "defence";
        public const string Damage      = "damage";
        public const string Avoid       = "avoid";
        public const string Trust       = "trust";
        public const string Swing       = "swing";
        public const string Projectile  = "projectile";
        public const string Skill       = "skill";
        public const string Magic       = "magic";
        public const string Item        = "item";
        public const string Escape      = "escape";
        public const string Win         = "win";
        public const string Lose        = "lose";
        public const string State       = "state";
        public const string Sleep       = "sleep";
        public const string Dead        = "dead";
        public const string Face        = "face";
        public const string Picture     = "picture";

        /// <summary>
        /// Every motion, in this order: the four walk directions first (down, up, left, right, so
        /// a walk direction can index it), then field damage, the side-view motions, face and
        /// picture.
        /// </summary>
        public static readonly string[] Motions =
        {
            Down, Up, Left, Right,
            FieldDamage,
            Advance, Wait, Chant, Defence, Damage, Avoid, Trust, Swing, Projectile,
            Skill, Magic, Item, Escape, Win, Lose, State, Sleep, Dead,
            Face, Picture
        };
    }
}
