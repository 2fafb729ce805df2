/*
 * Groups every section of a saved project into one serializable object, with each section
 * instantiated in the constructor so none starts out null. ProjectMeta records the product name,
 * app version and DataManager.DataVersion when it is created, so saved data carries the values of
 * the build that made it.
 */
using System;
using UnityEngine;

namespace SELLEREN.VrmCC.Data
{
    [Serializable]
    public class ProjectSettings
    {
        public ProjectMeta     projectMeta;
        public FrameSettings   frameSettings;
        public OutlineSettings outlineSettings;
        public RenderingSetting renderingSetting;
        public BlendShapeSettings blendShapeSettings;
        public CameraSettings cameraSettings;
        public SpringBoneSettings springBoneSettings;

        public ProjectSettings()
        {
            projectMeta = new ProjectMeta();
            // A new FrameSettings leaves every motion field null until assigned or deserialized.
            frameSettings = new FrameSettings();
            outlineSettings = new OutlineSettings();
            renderingSetting = new RenderingSetting();
            blendShapeSettings = new BlendShapeSettings();
            cameraSettings = new CameraSettings();
            springBoneSettings = new SpringBoneSettings();
        }
    }

    [Serializable]
    public class ProjectMeta
    {
        public string productName    = Application.productName;
        public string productVersion = Application.version;
        public string dataVersion    = DataManager.DataVersion;
    }

    [Serializable]
    public class OutlineSetting
    {
        public bool enabled;
        /// <summary>
        /// Applies only once an OutlineSetting instance exists; a plain new OutlineSettings, as
        /// made in the ProjectSettings constructor, leaves its five fields null.
        /// </summary>
        public float width = 0.5f;
    }

    [Serializable]
    public class OutlineSettings
    {
        public OutlineSetting walk;
        public OutlineSetting fieldDamage;
        public OutlineSetting sideView;
        public OutlineSetting face;
        public OutlineSetting picture;
    }

    [Serializable]
    public class RenderingSetting
    {
        public bool walk;
        public bool fieldDamage;
        public bool sideView;
        public bool face;
        public bool picture;
    }
}
