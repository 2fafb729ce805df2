using System;
using UnityEngine;

namespace SELLEREN.VrmCC.Data
{
    /// <summary>
    /// Field names must match the motion names exactly, since they are also the dictionary keys in
    /// CameraData.
    /// </summary>
    [Serializable]
    public class CameraSettings
    {
        public CameraSetting down;
        public CameraSetting up;
        public CameraSetting left;
        public CameraSetting right;
        public CameraSetting fieldDamage;
        public CameraSetting advance;
        public CameraSetting wait;
        public CameraSetting chant;
        public CameraSetting defence;
        public CameraSetting damage;
        public CameraSetting avoid;
        public CameraSetting trust;
        public CameraSetting swing;
        public CameraSetting projectile;
        public CameraSetting skill;
        public CameraSetting magic;
        public CameraSetting item;
        public CameraSetting escape;
        public CameraSetting win;
        public CameraSetting lose;
        public CameraSetting state;
        public CameraSetting sleep;
        public CameraSetting dead;
        public CameraSetting face;
        public CameraSetting picture;
    }

    /// <summary>
    /// World pose of one motion's render camera. autoFit is set once the camera has been fitted to
    /// the model; modified marks a pose the user changed.
    /// </summary>
    [Serializable]
    public class CameraSetting
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public bool autoFit;
        public bool modified;

        public CameraSetting()
        {
        }

        /// <summary>
        /// Copy constructor used by the undo snapshots. Vector3 and Quaternion are structs, so the
        /// copy shares no state.
        /// </summary>
        public CameraSetting(CameraSetting other)
        {
            position = other.position;
            rotation = other.rotation;
            autoFit = other.autoFit;
            modified = other.modified;
        }
    }
}
