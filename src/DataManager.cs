/*
 * Serves as the single component through which the editor reads and writes project state. Model,
 * frame, blend shape, camera, spring bone, outline and rendering-wait calls are forwarded to seven
 * serialized stores, and VRM list database calls go to listData. The class keeps only three things
 * itself: a motion-to-layer table, the project path and a modified flag. MakeProjectSettings and
 * ResetProjectSettings copy every per-motion and per-workspace setting between those stores and a
 * ProjectSettings object. The undo methods drive the frame, blend shape, camera and spring bone
 * stores in lockstep, and Awake must run before LayerIndex because the layer table is built there.
 */
using System.Collections.Generic;
using SELLEREN.VrmCC.Data;
using SELLEREN.VrmCC.Data.DataModel;
using UnityEngine;

namespace SELLEREN.VrmCC
{
    public class DataManager : MonoBehaviour
    {
        /// <summary>
        /// ValidateProjectSettings compares this by exact string equality, so a settings object
        /// carrying any other version string is rejected, even one that differs by a single
        /// character. Because the field is a writable static, changing it affects every instance.
        /// </summary>
        public static string DataVersion = "1.0.0";

        public static int UndoLimit = 10;
        /// <summary>
        /// The value is written as float division so it evaluates to about 0.0333; the integer
        /// expression 1/30 would truncate to 0.
        /// </summary>
        public static float FrameTime = 1f/30f;

        /// <summary>
        /// These references are assigned in the Unity inspector and nothing here checks them for
        /// null, so a missing one surfaces as a NullReferenceException on the first call forwarded
        /// to it.
        /// </summary>
        [SerializeField] private ModelData modelData;
        [SerializeField] private FrameData frameData;
        [SerializeField] private ShadingData shadingData;
        [SerializeField] private RenderingData renderingData;
        [SerializeField] private BlendShapeData blendShapeData;
        [SerializeField] private CameraData cameraData;
        [SerializeField] private SpringBoneData springBoneData;
        [SerializeField] private ListData listData;

        /// <summary>
        /// Maps a motion name to a Unity layer index and stays null until Awake runs. Many motions
        /// share the SideView layer, so the values are not unique.
        /// </summary>
        private Dictionary<string, int> _renderLayers;

        /// <summary>
        /// An empty string means no file is associated yet. UpdateProjectModel resets it to empty,
        /// while ProjectSaved and ProjectOpened set it.
        /// </summary>
        private string _projectPath = "";
        /// <summary>
        /// PushUndo, Undo and Redo set this flag. Saving, opening, ClearModified and
        /// UpdateProjectModel clear it.
        /// </summary>
        private bool _isModified;

        public string ProjectPath => _projectPath;
        public bool IsModified => _isModified;

        public bool IsDatabaseReady => listData.IsDatabaseReady;
        public void ClearVrmList()
        {
            modelData.ClearVrmList();
        }

        /// <summary>
        /// Only a null hash counts as "no model"; any non-null string makes these properties true.
        /// </summary>
        public bool IsSelectedModel => modelData.SelectedModelHash != null;
        public bool IsSetModel => modelData.ProjectModelHash != null;
        /// <summary>
        /// This changes only the selection. The project model changes when UpdateProjectModel
        /// promotes the selection.
        /// </summary>
        public void ModelSelect(string hash)
        {
            modelData.SelectedModelHash = hash;
        }
        public string ProjectModelHash()
        {
            return modelData.ProjectModelHash;
        }
        /// <summary>
        /// Sets the project hash directly, without the settings reset and path clearing that
        /// UpdateProjectModel performs.
        /// </summary>
        public void SetProjectModelHash(string hash)
        {
            modelData.ProjectModelHash = hash;
        }
        public string SelectedModelHash() { return modelData.SelectedModelHash; }
        /// <summary>
        /// Looks up the item whose hash equals the current project hash. What happens for a null or
        /// unknown hash is decided by modelData.ItemAt.
        /// </summary>
        public VrmItem ProjectModel()
        {
            return modelData.ItemAt(modelData.ProjectModelHash);
        }

        public void AddItem(VrmItem item)
        {
            modelData.AddItem(item);
        }
        public int NumItem => modelData.NumItem;
        public VrmItem ItemAt(int index) { return modelData.ItemAt(index); }
        public VrmItem ItemAt(string hash)
        {
            return modelData.ItemAt(hash);
        }
        /// <summary>
        /// Promotes the selected model to the project model, then wipes the per-motion settings.
        /// The result is a project with no path and no pending modifications, tied to the new
        /// model.
        /// </summary>
        public void UpdateProjectModel()
        {
            modelData.SelectedToProject();
            Clear();
            _projectPath = "";
            _isModified = false;
        }

        /// <summary>
        /// Resets the frame presets once, then resets and reapplies the frame defaults for each
        /// name in Animations.Motions. Outline, blend shape, camera and spring bone data are then
        /// reset as whole stores. Rendering waits and the model list are not touched here.
        /// </summary>
        private void Clear()
        {
            frameData.ResetPreset();
            // Unlike SetDefaultFrameSetting, this loop does not call SetDefaultNeutral.
            foreach (var name in Animations.Motions)
            {
                frameData.ResetFrameSetting(name);
                frameData.SetDefaultFrameSetting(name);
            }

            shadingData.ResetOutlineSettings();
            blendShapeData.ResetBlendShapeData();
            cameraData.ResetCameraData();
            springBoneData.ResetSpringBoneData();
        }

        public int NumAnimationClip (string key) { return frameData.NumFrame(key); }
        /// <summary>
        /// Runs three steps in order: reset the motion's frame setting, apply the default frames,
        /// then apply the neutral default on top of that result.
        /// </summary>
        public void SetDefaultFrameSetting(string motion)
        {
            frameData.ResetFrameSetting(motion);
            frameData.SetDefaultFrameSetting(motion);
            frameData.SetDefaultNeutral(motion);
        }
        public bool IsFrameInUse(string motion, int index) { return frameData.IsFrameInUse(motion, index); }
        public int FrameInUseIndex(string motion, int index) { return frameData.FrameInUseIndex(motion, index); }
        public void SetFrame(string motion, int index, bool value) { frameData.SetFrame(motion, index, value); }
        public void SetStartFrame(string motion, int index) { frameData.SetStartFrame(motion, index); }
        public int StartFrame (string motion) { return frameData.StartFrame(motion); }
        public int NumFrameInUse(string motion) { return frameData.NumFrameInUse(motion); }
        public bool IsStartFrame(string motion, int index) { return frameData.IsStartFrame(motion, index); }
        public List<int> FrameInUseList(string motion) { return frameData.FrameInUseList(motion); }
        public int SelectedPreset(string motion) { return frameData.SelectedPreset(motion); }
        /// <summary>
        /// Shortcut for the preset at the motion's currently selected index, the same as calling
        /// Preset(motion, SelectedPreset(motion)).
        /// </summary>
        public FrameSettingPreset Preset(string motion) { return frameData.Preset(motion, frameData.SelectedPreset(motion)); }
        public FrameSettingPreset Preset(string motion, int index) { return frameData.Preset(motion, index); }
        public void PresetChanged(string motion, int preset) { frameData.PresetChanged(motion, preset); }
        public bool Blink(string motion) { return frameData.Blink(motion); }
        
        public BlendShapeValues BlendShape(string motion) { return blendShapeData.BlendShape(motion); }
        public void SetBlendShape(string motion, float joy, float angry, float sorrow, float fun)
        {
            blendShapeData.SetBlendShape(motion, joy, angry, sorrow, fun);
        }

        public (Vector3 position, Quaternion rotation) CameraPositionAndAngle(string motion) { return cameraData.CameraPositionAndAngle(motion); }
        public void SetCameraPositionAndAngle(string motion, Vector3 position, Quaternion rotation)
        {
            cameraData.SetCameraPositionAndAngle(motion, position, rotation);
        }
        /// <summary>
        /// Takes no motion argument and reports only the auto-fit flag stored for Animations.Down,
        /// whereas SetCameraAutoFitting takes a motion.
        /// </summary>
        public bool IsCameraAutoFit ()
        {
            return cameraData.IsAutoFit(Animations.Down);
        }

        public void SetCameraAutoFitting(string motion, bool value) { cameraData.SetAutoFitting(motion, value); }

        public bool IsCameraModified(string motion) { return cameraData.IsModified(motion); }
        public void SetCameraModified(string motion, bool value) { cameraData.SetModified(motion, value);}
        public float StableTime (string motion) { return springBoneData.StableTime(motion); }
        public void SetStableTime(string motion, float value) { springBoneData.SetStableTime(motion, value);}

        public bool SpringBone(string motion) { return springBoneData.SpringBone(motion); }
        public void SetSpringBone(string motion, bool value) { springBoneData.SetSpringBone(motion, value);}

        /// <summary>
        /// Outline and wait settings are keyed by workspace name, not motion name.
        /// MakeProjectSettings uses the names Walk, FieldDamage, SideView, Face and Picture.
        /// </summary>
        public OutlineSetting Outline(string workspace) { return shadingData.Outline(workspace); }
        public void SetOutline(string workspace, bool value) { shadingData.SetOutline(workspace, value);}

        public bool Wait(string workspace) { return renderingData.Wait(workspace); }
        public void SetWait(string workspace, bool value) { renderingData.SetWait(workspace, value); }

        /// <summary>
        /// Returns the layer index Awake recorded for the name. An unknown name throws
        /// KeyNotFoundException, and a call before Awake throws NullReferenceException. Example:
        /// Animations.Chant returns the same index as Animations.Damage, because both map to
        /// SideView.
        /// </summary>
        public int LayerIndex(string motionName)
        {
            return _renderLayers[motionName];
        }

        
        /// <summary>
        /// This and the following methods forward to listData, the VRM list database; AllClear
        /// empties it.
        /// </summary>
        public void ClearDatabase()
        {
            listData.AllClear();
        }
        public void InsertVrm(VrmCCMeta vrmCcMeta)
        {
            listData.InsertVrm(vrmCcMeta);
        }
        public List<VrmItemData> SelectVrm(int group)
        {
            return listData.SelectVrm(group);
        }
        public int CountVrm()
        {
            return listData.CountVrm();
        }
        
        /// <summary>
        /// The group and the hash are checked together.
        /// </summary>
        public bool HasVrm(int group, string hash)
        {
            return listData.HasVrm(group, hash);
        }
        public void DeleteVrm(string path)
        {
            listData.DeleteVrm(path);
        }
        /// <summary>
        /// Builds a snapshot of the frame, blend shape, camera and spring bone settings for all 25
        /// motion keys, plus the outline and wait settings for the five workspaces. The nested
        /// braces are nested object initializers: they assign into sub-objects that the
        /// ProjectSettings constructor must already have created, so a null sub-object throws
        /// NullReferenceException. The string keys are literals, separate from the Animations
        /// constants used in Awake.
        /// </summary>
        public ProjectSettings MakeProjectSettings()
        {
            return
                new ProjectSettings()
                {
                    frameSettings =
                    {
                        down = frameData.Settings["down"],
                        up = frameData.Settings["up"],
                        left = frameData.Settings["left"],
                        right = frameData.Settings["right"],
                        fieldDamage = frameData.Settings["fieldDamage"],
                        advance = frameData.Settings["advance"],
                        wait = frameData.Settings["wait"],
                        chant = frameData.Settings["chant"],
                        defence = frameData.Settings["defence"],
                        damage = frameData.Settings["damage"],
                        avoid = frameData.Settings["avoid"],
                        trust = frameData.Settings["trust"],
                        swing = frameData.Settings["swing"],
                        projectile = frameData.Settings["projectile"],
                        skill = frameData.Settings["skill"],
                        magic = frameData.Settings["magic"],
                        item = frameData.Settings["item"],
                        escape = frameData.Settings["escape"],
                        win = frameData.Settings["win"],
                        lose = frameData.Settings["lose"],
                        state = frameData.Settings["state"],
                        sleep = frameData.Settings["sleep"],
                        dead = frameData.Settings["dead"],
                        face = frameData.Settings["face"],
                        picture = frameData.Settings["picture"]
                    },
                    outlineSettings =
                    {
                        walk = shadingData.Outline("Walk"),
                        fieldDamage = shadingData.Outline("FieldDamage"),
                        sideView = shadingData.Outline("SideView"),
                        face = shadingData.Outline("Face"),
                        picture = shadingData.Outline("Picture")
                    },
                    renderingSetting =
                    {
                        walk = renderingData.Wait("Walk"),
                        fieldDamage = renderingData.Wait("FieldDamage"),
                        sideView = renderingData.Wait("SideView"),
                        face = renderingData.Wait("Face"),
                        picture = renderingData.Wait("Picture")
                    },
                    blendShapeSettings =
                    {
                        down = blendShapeData.Settings["down"],
                        up = blendShapeData.Settings["up"],
                        left = blendShapeData.Settings["left"],
                        right = blendShapeData.Settings["right"],
                        fieldDamage = blendShapeData.Settings["fieldDamage"],
                        advance = blendShapeData.Settings["advance"],
                        wait = blendShapeData.Settings["wait"],
                        chant = blendShapeData.Settings["chant"],
                        defence = blendShapeData.Settings["defence"],
                        damage = blendShapeData.Settings["damage"],
                        avoid = blendShapeData.Settings["avoid"],
                        trust = blendShapeData.Settings["trust"],
                        swing = blendShapeData.Settings["swing"],
                        projectile = blendShapeData.Settings["projectile"],
                        skill = blendShapeData.Settings["skill"],
                        magic = blendShapeData.Settings["magic"],
                        item = blendShapeData.Settings["item"],
                        escape = blendShapeData.Settings["escape"],
                        win = blendShapeData.Settings["win"],
                        lose = blendShapeData.Settings["lose"],
                        state = blendShapeData.Settings["state"],
                        sleep = blendShapeData.Settings["sleep"],
                        dead = blendShapeData.Settings["dead"],
                        face = blendShapeData.Settings["face"],
                        picture = blendShapeData.Settings["picture"]
                    },
                    cameraSettings =
                    {
                        down = cameraData.Settings["down"],
                        up = cameraData.Settings["up"],
                        left = cameraData.Settings["left"],
                        right = cameraData.Settings["right"],
                        fieldDamage = cameraData.Settings["fieldDamage"],
                        advance = cameraData.Settings["advance"],
                        wait = cameraData.Settings["wait"],
                        chant = cameraData.Settings["chant"],
                        defence = cameraData.Settings["defence"],
                        damage = cameraData.Settings["damage"],
                        avoid = cameraData.Settings["avoid"],
                        trust = cameraData.Settings["trust"],
                        swing = cameraData.Settings["swing"],
                        projectile = cameraData.Settings["projectile"],
                        skill = cameraData.Settings["skill"],
                        magic = cameraData.Settings["magic"],
                        item = cameraData.Settings["item"],
                        escape = cameraData.Settings["escape"],
                        win = cameraData.Settings["win"],
                        lose = cameraData.Settings["lose"],
                        state = cameraData.Settings["state"],
                        sleep = cameraData.Settings["sleep"],
                        dead = cameraData.Settings["dead"],
                        face = cameraData.Settings["face"],
                        picture = cameraData.Settings["picture"]
                    },
                    springBoneSettings =
                    {
                        down = springBoneData.Settings["down"],
                        up = springBoneData.Settings["up"],
                        left = springBoneData.Settings["left"],
                        right = springBoneData.Settings["right"],
                        fieldDamage = springBoneData.Settings["fieldDamage"],
                        advance = springBoneData.Settings["advance"],
                        wait = springBoneData.Settings["wait"],
                        chant = springBoneData.Settings["chant"],
                        defence = springBoneData.Settings["defence"],
                        damage = springBoneData.Settings["damage"],
                        avoid = springBoneData.Settings["avoid"],
                        trust = springBoneData.Settings["trust"],
                        swing = springBoneData.Settings["swing"],
                        projectile = springBoneData.Settings["projectile"],
                        skill = springBoneData.Settings["skill"],
                        magic = springBoneData.Settings["magic"],
                        item = springBoneData.Settings["item"],
                        escape = springBoneData.Settings["escape"],
                        win = springBoneData.Settings["win"],
                        lose = springBoneData.Settings["lose"],
                        state = springBoneData.Settings["state"],
                        sleep = springBoneData.Settings["sleep"],
                        dead = springBoneData.Settings["dead"],
                        face = springBoneData.Settings["face"],
                        picture = springBoneData.Settings["picture"]
                    }
                };
        }
        /// <summary>
        /// Returns false for a null object, a null projectMeta, or a dataVersion that is not
        /// exactly DataVersion, and true otherwise. Sub-groups such as frameSettings and
        /// cameraSettings are not inspected, so passing this check does not guarantee they are
        /// non-null.
        /// </summary>
        public bool ValidateProjectSettings(ProjectSettings settings)
        {
            if (settings == null)
                return false;
            if (settings.projectMeta == null)
                return false;
            if (settings.projectMeta.dataVersion != DataVersion)
                return false;
            
            return true;
        }
        /// <summary>
        /// Writes every group of a ProjectSettings object back into the stores, the inverse of
        /// MakeProjectSettings, using the same 25 motion keys and five workspace names. It does not
        /// call ValidateProjectSettings and returns true in every case that completes. A null
        /// settings object or null sub-group throws partway through, and any assignments already
        /// made remain in place.
        /// </summary>
        public bool ResetProjectSettings(ProjectSettings settings)
        {
            // Frame settings are restored first; the order of the groups matters only in how much
            // is already applied if a later group throws.
            frameData.Settings["down"] = settings.frameSettings.down;
            frameData.Settings["up"] = settings.frameSettings.up;
            frameData.Settings["left"] = settings.frameSettings.left;
            frameData.Settings["right"] = settings.frameSettings.right;
            frameData.Settings["fieldDamage"] = settings.frameSettings.fieldDamage;
            frameData.Settings["advance"] = settings.frameSettings.advance;
            frameData.Settings["wait"] = settings.frameSettings.wait;
            frameData.Settings["chant"] = settings.frameSettings.chant;
            frameData.Settings["defence"] = settings.frameSettings.defence;
            frameData.Settings["damage"] = settings.frameSettings.damage;
            frameData.Settings["avoid"] = settings.frameSettings.avoid;
            frameData.Settings["trust"] = settings.frameSettings.trust;
            frameData.Settings["swing"] = settings.frameSettings.swing;
            frameData.Settings["projectile"] = settings.frameSettings.projectile;
            frameData.Settings["skill"] = settings.frameSettings.skill;
            frameData.Settings["magic"] = settings.frameSettings.magic;
            frameData.Settings["item"] = settings.frameSettings.item;
            frameData.Settings["escape"] = settings.frameSettings.escape;
            frameData.Settings["win"] = settings.frameSettings.win;
            frameData.Settings["lose"] = settings.frameSettings.lose;
            frameData.Settings["state"] = settings.frameSettings.state;
            frameData.Settings["sleep"] = settings.frameSettings.sleep;
            frameData.Settings["dead"] = settings.frameSettings.dead;
            frameData.Settings["face"] = settings.frameSettings.face;
            frameData.Settings["picture"] = settings.frameSettings.picture;
            
            // Outlines and waits go through per-workspace setters rather than a Settings
            // dictionary. The names must match the ones MakeProjectSettings reads, or a save and
            // reload would not round-trip.
            shadingData.SetOutline("Walk", settings.outlineSettings.walk);
            shadingData.SetOutline("FieldDamage", settings.outlineSettings.fieldDamage);
            shadingData.SetOutline("SideView", settings.outlineSettings.sideView);
            shadingData.SetOutline("Face", settings.outlineSettings.face);
            shadingData.SetOutline("Picture", settings.outlineSettings.picture);
            
            // Rendering waits are restored here, but Clear never resets them and the undo methods
            // never record them.
            renderingData.SetWait("Walk", settings.renderingSetting.walk);
            renderingData.SetWait("FieldDamage",  settings.renderingSetting.fieldDamage);
            renderingData.SetWait("SideView", settings.renderingSetting.sideView);
            renderingData.SetWait("Face", settings.renderingSetting.face);
            renderingData.SetWait("Picture", settings.renderingSetting.picture);
            
            // Blend shape, camera and spring bone groups follow the same key-by-key pattern as the
            // frame group above.
            blendShapeData.Settings["down"] = settings.blendShapeSettings.down;
            blendShapeData.Settings["up"] = settings.blendShapeSettings.up;
            blendShapeData.Settings["left"] = settings.blendShapeSettings.left;
            blendShapeData.Settings["right"] = settings.blendShapeSettings.right;
            blendShapeData.Settings["fieldDamage"] = settings.blendShapeSettings.fieldDamage;
            blendShapeData.Settings["advance"] = settings.blendShapeSettings.advance;
            blendShapeData.Settings["wait"] = settings.blendShapeSettings.wait;
            blendShapeData.Settings["chant"] = settings.blendShapeSettings.chant;
            blendShapeData.Settings["defence"] = settings.blendShapeSettings.defence;
            blendShapeData.Settings["damage"] = settings.blendShapeSettings.damage;
            blendShapeData.Settings["avoid"] = settings.blendShapeSettings.avoid;
            blendShapeData.Settings["trust"] = settings.blendShapeSettings.trust;
            blendShapeData.Settings["swing"] = settings.blendShapeSettings.swing;
            blendShapeData.Settings["projectile"] = settings.blendShapeSettings.projectile;
            blendShapeData.Settings["skill"] = settings.blendShapeSettings.skill;
            blendShapeData.Settings["magic"] = settings.blendShapeSettings.magic;
            blendShapeData.Settings["item"] = settings.blendShapeSettings.item;
            blendShapeData.Settings["escape"] = settings.blendShapeSettings.escape;
            blendShapeData.Settings["win"] = settings.blendShapeSettings.win;
            blendShapeData.Settings["lose"] = settings.blendShapeSettings.lose;
            blendShapeData.Settings["state"] = settings.blendShapeSettings.state;
            blendShapeData.Settings["sleep"] = settings.blendShapeSettings.sleep;
            blendShapeData.Settings["dead"] = settings.blendShapeSettings.dead;
            blendShapeData.Settings["face"] = settings.blendShapeSettings.face;
            blendShapeData.Settings["picture"] = settings.blendShapeSettings.picture;

            cameraData.Settings["down"] = settings.cameraSettings.down;
            cameraData.Settings["up"] = settings.cameraSettings.up;
            cameraData.Settings["left"] = settings.cameraSettings.left;
            cameraData.Settings["right"] = settings.cameraSettings.right;
            cameraData.Settings["fieldDamage"] = settings.cameraSettings.fieldDamage;
            cameraData.Settings["advance"] = settings.cameraSettings.advance;
            cameraData.Settings["wait"] = settings.cameraSettings.wait;
            cameraData.Settings["chant"] = settings.cameraSettings.chant;
            cameraData.Settings["defence"] = settings.cameraSettings.defence;
            cameraData.Settings["damage"] = settings.cameraSettings.damage;
            cameraData.Settings["avoid"] = settings.cameraSettings.avoid;
            cameraData.Settings["trust"] = settings.cameraSettings.trust;
            cameraData.Settings["swing"] = settings.cameraSettings.swing;
            cameraData.Settings["projectile"] = settings.cameraSettings.projectile;
            cameraData.Settings["skill"] = settings.cameraSettings.skill;
            cameraData.Settings["magic"] = settings.cameraSettings.magic;
            cameraData.Settings["item"] = settings.cameraSettings.item;
            cameraData.Settings["escape"] = settings.cameraSettings.escape;
            cameraData.Settings["win"] = settings.cameraSettings.win;
            cameraData.Settings["lose"] = settings.cameraSettings.lose;
            cameraData.Settings["state"] = settings.cameraSettings.state;
            cameraData.Settings["sleep"] = settings.cameraSettings.sleep;
            cameraData.Settings["dead"] = settings.cameraSettings.dead;
            cameraData.Settings["face"] = settings.cameraSettings.face;
            cameraData.Settings["picture"] = settings.cameraSettings.picture;

            springBoneData.Settings["down"] = settings.springBoneSettings.down;
            springBoneData.Settings["up"] = settings.springBoneSettings.up;
            springBoneData.Settings["left"] = settings.springBoneSettings.left;
            springBoneData.Settings["right"] = settings.springBoneSettings.right;
            springBoneData.Settings["fieldDamage"] = settings.springBoneSettings.fieldDamage;
            springBoneData.Settings["advance"] = settings.springBoneSettings.advance;
            springBoneData.Settings["wait"] = settings.springBoneSettings.wait;
            springBoneData.Settings["chant"] = settings.springBoneSettings.chant;
            springBoneData.Settings["defence"] = settings.springBoneSettings.defence;
            springBoneData.Settings["damage"] = settings.springBoneSettings.damage;
            springBoneData.Settings["avoid"] = settings.springBoneSettings.avoid;
            springBoneData.Settings["trust"] = settings.springBoneSettings.trust;
            springBoneData.Settings["swing"] = settings.springBoneSettings.swing;
            springBoneData.Settings["projectile"] = settings.springBoneSettings.projectile;
            springBoneData.Settings["skill"] = settings.springBoneSettings.skill;
            springBoneData.Settings["magic"] = settings.springBoneSettings.magic;
            springBoneData.Settings["item"] = settings.springBoneSettings.item;
            springBoneData.Settings["escape"] = settings.springBoneSettings.escape;
            springBoneData.Settings["win"] = settings.springBoneSettings.win;
            springBoneData.Settings["lose"] = settings.springBoneSettings.lose;
            springBoneData.Settings["state"] = settings.springBoneSettings.state;
            springBoneData.Settings["sleep"] = settings.springBoneSettings.sleep;
            springBoneData.Settings["dead"] = settings.springBoneSettings.dead;
            springBoneData.Settings["face"] = settings.springBoneSettings.face;
            springBoneData.Settings["picture"] = settings.springBoneSettings.picture;
            
            return true;
        }

        /// <summary>
        /// Records the path the project was written to and marks it unmodified; undo history is
        /// kept.
        /// </summary>
        public void ProjectSaved(string path)
        {
            _isModified = false;
            _projectPath = path;
        }

        /// <summary>
        /// Makes the same state change as ProjectSaved. It loads no setting data itself.
        /// </summary>
        public void ProjectOpened(string path)
        {
            _isModified = false;
            _projectPath = path;
        }

        /// <summary>
        /// Clears only the flag, leaving the path and undo history as they were.
        /// </summary>
        public void ClearModified()
        {
            _isModified = false;
        }

        /// <summary>
        /// The combined Undo below steps all four stores together, so this reports true only when
        /// every one of them can undo. Outline and wait settings are not part of undo.
        /// </summary>
        public bool CanUndo()
        {
            return
                blendShapeData.CanUndo() &&
                frameData.CanUndo() &&
                cameraData.CanUndo() &&
                springBoneData.CanUndo();
        }

        /// <summary>
        /// Like CanUndo, this requires all four stores to agree before reporting true.
        /// </summary>
        public bool CanRedo()
        {
            return
                blendShapeData.CanRedo() &&
                frameData.CanRedo() &&
                cameraData.CanRedo() &&
                springBoneData.CanRedo();
        }

        /// <summary>
        /// Snapshots the four stores in the same order that Undo and Redo use, and marks the
        /// project modified. Pushing them together is what keeps their histories in step.
        /// </summary>
        public void PushUndo()
        {
            frameData.PushUndo();
            blendShapeData.PushUndo();
            cameraData.PushUndo();
            springBoneData.PushUndo();
            _isModified = true;
        }

        /// <summary>
        /// Empties each history and then pushes once per store. Each history therefore restarts
        /// from the state at this call, not from an empty history.
        /// </summary>
        public void ClearUndo()
        {
            frameData.ClearUndo();
            blendShapeData.ClearUndo();
            cameraData.ClearUndo();
            springBoneData.ClearUndo();
            
            frameData.PushUndo();
            blendShapeData.PushUndo();
            cameraData.PushUndo();
            springBoneData.PushUndo();
        }

        /// <summary>
        /// Steps all four stores back and marks the project modified, even if the restored state
        /// matches what was last saved.
        /// </summary>
        public void Undo()
        {
            frameData.Undo();
            blendShapeData.Undo();
            cameraData.Undo();
            springBoneData.Undo();
            _isModified = true;
        }

        /// <summary>
        /// Steps all four stores forward and marks the project modified, mirroring Undo.
        /// </summary>
        public void Redo()
        {
            frameData.Redo();
            blendShapeData.Redo();
            cameraData.Redo();
            springBoneData.Redo();
            _isModified = true;
        }

        /// <summary>
        /// Builds the motion-to-layer table once at startup. Dictionary.Add throws
        /// ArgumentException if two Animations constants are equal. LayerMask.NameToLayer returns
        /// -1 for a layer name not defined in the project's layers, and LayerIndex would then
        /// return that -1.
        /// </summary>
        void Awake ()
        {
            _renderLayers = new Dictionary<string, int>();
            _renderLayers.Add(Animations.Down, LayerMask.NameToLayer("Down"));
            _renderLayers.Add(Animations.Up, LayerMask.NameToLayer("Up"));
            _renderLayers.Add(Animations.Left, LayerMask.NameToLayer("Left"));
            _renderLayers.Add(Animations.Right, LayerMask.NameToLayer("Right"));
            _renderLayers.Add(Animations.FieldDamage, LayerMask.NameToLayer("FieldDamage"));
            // Every motion from Advance through Dead shares the single SideView layer, the same
            // name used as a workspace for outlines and waits.
            _renderLayers.Add(Animations.Advance, LayerMask.NameToLayer("SideView"));
            _renderLayers.Add(Animations.Wait, LayerMask.NameToLayer("SideView"));
            _renderLayers.Add(Animations.Chant, LayerMask.NameToLayer("SideView"));
            _renderLayers.Add(Animations.Defence, LayerMask.NameToLayer("SideView"));
            _renderLayers.Add(Animations.Damage, LayerMask.NameToLayer("SideView"));
            _renderLayers.Add(Animations.Avoid, LayerMask.NameToLayer("SideView"));
            _renderLayers.Add(Animations.Trust, LayerMask.NameToLayer("SideView"));
            _renderLayers.Add(Animations.Swing, LayerMask.NameToLayer("SideView"));
            _renderLayers.Add(Animations.Projectile, LayerMask.NameToLayer("SideView"));
            _renderLayers.Add(Animations.Skill, LayerMask.NameToLayer("SideView"));
            _renderLayers.Add(Animations.Magic, LayerMask.NameToLayer("SideView"));
            _renderLayers.Add(Animations.Item, LayerMask.NameToLayer("SideView"));
            _renderLayers.Add(Animations.Escape, LayerMask.NameToLayer("SideView"));
            _renderLayers.Add(Animations.Win, LayerMask.NameToLayer("SideView"));
            _renderLayers.Add(Animations.Lose, LayerMask.NameToLayer("SideView"));
            _renderLayers.Add(Animations.State, LayerMask.NameToLayer("SideView"));
            _renderLayers.Add(Animations.Sleep, LayerMask.NameToLayer("SideView"));
            _renderLayers.Add(Animations.Dead, LayerMask.NameToLayer("SideView"));
            _renderLayers.Add(Animations.Face, LayerMask.NameToLayer("Face"));
            _renderLayers.Add(Animations.Picture, LayerMask.NameToLayer("Picture"));
            // This entry uses a literal key instead of an Animations constant, so
            // LayerIndex("preview") returns the Preview layer.
            _renderLayers.Add("preview", LayerMask.NameToLayer("Preview"));
       }
    }
}
