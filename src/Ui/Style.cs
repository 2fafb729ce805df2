namespace SELLEREN.VrmCC.Ui
{
    /// <summary>
    /// Shared look values of the UI: label alpha for enabled and disabled controls.
    /// </summary>
    public static class Style
    {
        public const float TextEnableAlpha = 1.0f;
        public const float TextDisableAlpha = 0.5f;
    }
}
