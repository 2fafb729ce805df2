/*
 * Defines the shapes JsonUtility fills from the spring bone settings file. SpringBoneSettings has
 * one field per motion name, and each field is a SpringSetting. A SpringSetting holds a current
 * and a default stable time and availability flag.
 */
using System;

namespace SELLEREN.VrmCC.Data
{
    [Serializable]
    public class SpringBoneSettings
    {
        /// <summary>
        /// Field names must match the keys in the JSON file for JsonUtility to fill them.
        /// </summary>
        public SpringSetting down;
        public SpringSetting up;
        public SpringSetting left;
        public SpringSetting right;
        public SpringSetting fieldDamage;
        public SpringSetting advance;
        public SpringSetting wait;
        public SpringSetting chant;
        public SpringSetting defence;
        public SpringSetting damage;
        public SpringSetting avoid;
        public SpringSetting trust;
        public SpringSetting swing;
        public SpringSetting projectile;
        public SpringSetting skill;
        public SpringSetting magic;
        public SpringSetting item;
        public SpringSetting escape;
        public SpringSetting win;
        public SpringSetting lose;
        public SpringSetting state;
        public SpringSetting sleep;
        public SpringSetting dead;
        public SpringSetting face;
        public SpringSetting picture;
    }

    [Serializable]
    public class SpringSetting
    {
        /// <summary>
        /// stableTime and available are the editable values; the default fields are what
        /// ResetSpringBoneData copies back.
        /// </summary>
        public float stableTime;
        public bool available;
        public float defaultStableTime;
        public bool defaultAvailable;

        /// <summary>
        /// Copies all four fields into a separate object, so undo snapshots never share entries
        /// with the live settings.
        /// </summary>
        public SpringSetting(SpringSetting other)
        {
            stableTime = other.stableTime;
            available = other.available;
            defaultStableTime = other.defaultStableTime;
            defaultAvailable = other.defaultAvailable;
        }
    }
}
