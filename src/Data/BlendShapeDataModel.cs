/*
 * Serializable shapes for expression settings: BlendShapeSettings holds one BlendShapeValues per
 * motion, and BlendShapeValues holds the four preset weights. BlendShapeData builds its undo
 * snapshots with the copy constructor.
 */
using System;

namespace SELLEREN.VrmCC.Data
{
    /// <summary>
    /// Field names must match the motion names exactly, since they are also the dictionary keys in
    /// BlendShapeData.
    /// </summary>
    [Serializable]
    public class BlendShapeSettings
    {
        /// <summary>
        /// With no initializers, each field stays null on plain construction.
        /// </summary>
        public BlendShapeValues down;
        public BlendShapeValues up;
        public BlendShapeValues left;
        public BlendShapeValues right;
        public BlendShapeValues fieldDamage;
        public BlendShapeValues advance;
        public BlendShapeValues wait;
        public BlendShapeValues chant;
        public BlendShapeValues defence;
        public BlendShapeValues damage;
        public BlendShapeValues avoid;
        public BlendShapeValues trust;
        public BlendShapeValues swing;
        public BlendShapeValues projectile;
        public BlendShapeValues skill;
        public BlendShapeValues magic;
        public BlendShapeValues item;
        public BlendShapeValues escape;
        public BlendShapeValues win;
        public BlendShapeValues lose;
        public BlendShapeValues state;
        public BlendShapeValues sleep;
        public BlendShapeValues dead;
        public BlendShapeValues face;
        public BlendShapeValues picture;
    }

    /// <summary>
    /// Weights of the four VRM expression presets, each 0 to 1.
    /// </summary>
    [Serializable]
    public class BlendShapeValues
    {
        public float joy;
        public float angry;
        public float sorrow;
        public float fun;

        /// <summary>
        /// BlendShapeData.Awake uses this, so every weight starts at 0, a neutral face.
        /// </summary>
        public BlendShapeValues()
        {
        }

        /// <summary>
        /// Copies all four weights into a new object, so a snapshot shares nothing with Settings,
        /// and later SetBlendShape calls leave it unchanged.
        /// </summary>
        public BlendShapeValues(BlendShapeValues other)
        {
            joy = other.joy;
            angry = other.angry;
            sorrow = other.sorrow;
            fun = other.fun;
        }
    }
}
