/*
 * Loads per-motion frame settings from frame_settings.json in streaming assets into Settings,
 * keyed by motion name, and lets callers toggle which frames of each motion are used and which
 * used frame is the start frame. Each motion holds a useIn array of 0/1 flags, one per frame, plus
 * neutral, which counts positions among used frames rather than raw frame indices. Awake fills
 * every motion from its selected preset's defaults, and the other methods expect Settings and
 * _numFrame to be filled that way. PushUndo, Undo and Redo keep whole-dictionary snapshots so
 * edits can be stepped back and forth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;

namespace SELLEREN.VrmCC.Data
{
    /// <summary>
    /// Awake throws if the JSON file is missing or cannot be parsed, so the component does not
    /// initialize without it.
    /// </summary>
    public class FrameData : MonoBehaviour
    {
        /// <summary>
        /// Frame count given to every motion in CreateNumFrame; a useIn array absent from the JSON
        /// gets this length.
        /// </summary>
        private static int NUM_FRAME  = 60;
        /// <summary>
        /// Position in _undoData of the snapshot that matches the current Settings; -1 means
        /// nothing has been pushed.
        /// </summary>
        private        int _undoIndex = -1;

        /// <summary>
        /// Keyed by names such as "down" or "swing"; most methods taking a motion name throw when
        /// it is absent here.
        /// </summary>
        public Dictionary<string, FrameSettingMotion> Settings;

        /// <summary>
        /// Each snapshot is built with the FrameSettingMotion copy constructor, so useIn arrays are
        /// copied but preset arrays are shared.
        /// </summary>
        private List<Dictionary<string, FrameSettingMotion>> _undoData;
        private Dictionary<string, int>                      _numFrame;

        /// <summary>
        /// No key check here, so an unknown motion throws KeyNotFoundException from the dictionary.
        /// </summary>
        public int SelectedPreset(string motion)
        {
            return Settings[motion].SelectedPreset;
        }

        private void Awake()
        {
            Settings = new Dictionary<string, FrameSettingMotion>();
            // If the file does not exist, Awake logs the path and throws FileLoadException.
            var path = System.IO.Path.Combine(Application.streamingAssetsPath, "frame_settings.json");
            if (System.IO.File.Exists(path))
            {
                var json = System.IO.File.ReadAllText(path);
                FrameSettings data;
                try
                {
                    // JsonUtility fills the FrameSettings fields whose names match JSON keys; a
                    // parse error is logged with the path and rethrown.
                    data = JsonUtility.FromJson<FrameSettings>(json);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Data parse failed: " + path + e.Message);
                    throw;
                }

                // These keys must match the strings in Animations.Motions, because the loop below
                // passes each of those to ResetFrameSetting, which throws on an unknown key.
                Settings.Add("down",          data.down);
                Settings.Add("up",            data.up);
                Settings.Add("left",          data.left);
                Settings.Add("right",         data.right);
                Settings.Add("fieldDamage",   data.fieldDamage);
                Settings.Add("advance",       data.advance);
                Settings.Add("wait",          data.wait);
                Settings.Add("chant",         data.chant);
                Settings.Add("defence",       data.defence);
                Settings.Add("damage",        data.damage);
                Settings.Add("avoid",         data.avoid);
                Settings.Add("trust",         data.trust);
                Settings.Add("swing",         data.swing);
                Settings.Add("projectile",    data.projectile);
                Settings.Add("skill",         data.skill);
                Settings.Add("magic",         data.magic);
                Settings.Add("item",          data.item);
                Settings.Add("escape",        data.escape);
                Settings.Add("win",           data.win);
                Settings.Add("lose",          data.lose);
                Settings.Add("state",         data.state);
                Settings.Add("sleep",         data.sleep);
                Settings.Add("dead",          data.dead);
                Settings.Add("face",          data.face);
                Settings.Add("picture",       data.picture);
            }
            else
            {
                Console.WriteLine("Data load failed: " + path);
                throw new System.IO.FileLoadException(path);
            }

            // Must run before the loop because ResetFrameSetting reads _numFrame to size a missing
            // useIn array.
            CreateNumFrame();
            // For each motion the flags are cleared, then the selected preset's useDefault is
            // copied into useIn and its neutralDefault into neutral, so the loaded state starts
            // from preset defaults rather than any useIn or neutral values stored in the file.
            foreach (var motion in Animations.Motions)
            {
                ResetFrameSetting(motion);
                SetDefaultFrameSetting(motion);
                SetDefaultNeutral(motion);
            }

            // History starts empty with _undoIndex at -1, so CanUndo and CanRedo are both false
            // until PushUndo runs.
            _undoData = new List<Dictionary<string, FrameSettingMotion>>();
        }

        private void OnDestroy()
        {
            ClearFrameSettings();
        }

        public void ClearFrameSettings()
        {
            Settings.Clear();
        }

        /// <summary>
        /// Every motion gets the same NUM_FRAME count; this dictionary is separate from Settings,
        /// so NumFrame answers from it even for a motion absent from Settings.
        /// </summary>
        private void CreateNumFrame()
        {
            _numFrame = new Dictionary<string, int>(Animations.Motions.Length);
            _numFrame[Animations.Down]       = NUM_FRAME;
            _numFrame[Animations.Up]         = NUM_FRAME;
            _numFrame[Animations.Right]      = NUM_FRAME;
            _numFrame[Animations.Left]       = NUM_FRAME;
            _numFrame[Animations.FieldDamage] = NUM_FRAME;
            _numFrame[Animations.Advance]    = NUM_FRAME;
            _numFrame[Animations.Wait]       = NUM_FRAME;
            _numFrame[Animations.Chant]      = NUM_FRAME;
            _numFrame[Animations.Defence]    = NUM_FRAME;
            _numFrame[Animations.Damage]     = NUM_FRAME;
            _numFrame[Animations.Avoid]      = NUM_FRAME;
            _numFrame[Animations.Trust]      = NUM_FRAME;
            _numFrame[Animations.Swing]      = NUM_FRAME;
            _numFrame[Animations.Projectile] = NUM_FRAME;
            _numFrame[Animations.Skill]      = NUM_FRAME;
            _numFrame[Animations.Magic]      = NUM_FRAME;
            _numFrame[Animations.Item]       = NUM_FRAME;
            _numFrame[Animations.Escape]     = NUM_FRAME;
            _numFrame[Animations.Win]        = NUM_FRAME;
            _numFrame[Animations.Lose]       = NUM_FRAME;
            _numFrame[Animations.State]      = NUM_FRAME;
            _numFrame[Animations.Sleep]      = NUM_FRAME;
            _numFrame[Animations.Dead]       = NUM_FRAME;
            _numFrame[Animations.Face]       = NUM_FRAME;
            _numFrame[Animations.Picture]    = NUM_FRAME;
        }

        /// <summary>
        /// Throws for a motion not set up in CreateNumFrame instead of returning a default.
        /// </summary>
        public int NumFrame(string motion)
        {
            if (!_numFrame.ContainsKey(motion))
            {
                Assert.IsTrue(false);
                throw new Exception("Motion does not exist: " + motion);
            }

            return _numFrame[motion];
        }

        public void ResetFrameSetting(string motion)
        {
            if (!Settings.ContainsKey(motion))
            {
                Assert.IsTrue(false);
                throw new Exception("Motion does not exist: " + motion);
            }

            // Only a useIn missing from the JSON is allocated here, sized from _numFrame; an array
            // loaded from the file keeps its own length.
            if (Settings[motion].useIn == null)
            {
                Settings[motion].useIn = new int[_numFrame[motion]];
            }

            // Zeroes the first NumFrame entries, marking those frames as unused.
            var numFrame = NumFrame(motion);
            var useIn    = Settings[motion].useIn;
            for (var i = 0; i < numFrame; i++)
            {
                useIn[i] = 0;
            }
        }

        public void SetDefaultFrameSetting(string motion)
        {
            if (!Settings.ContainsKey(motion))
            {
                Assert.IsTrue(false);
                throw new Exception("Motion does not exist: " + motion);
            }
            
            var preset   = SelectedPreset(motion);
            var useIn    = Settings[motion].useIn;
            // useIn must be exactly as long as the preset's useDefault, otherwise it throws naming
            // both counts; a 60-entry useIn against a 48-entry default fails instead of copying a
            // partial set.
            var numFrame = Settings[motion].useIn.Length;
            var numDefault = Settings[motion].preset[preset].frame.useDefault.Length;
            if (numFrame != numDefault)
            {
                throw new Exception($"Frame settings {motion} error: Frame data: {numFrame} Setting data: {numDefault}");
            }

            for (var i = 0; i < numFrame; i++)
            {
                // Copied element by element so useIn stays a separate array and later edits leave
                // the preset's defaults unchanged.
                useIn[i] = Settings[motion].preset[preset].frame.useDefault[i];
            }
        }

        public void SetDefaultNeutral(string motion)
        {
            if (!Settings.ContainsKey(motion))
            {
                Assert.IsTrue(false);
                throw new Exception("Motion does not exist: " + motion);
            }
            
            // Resets neutral to the selected preset's default start position, which counts used
            // frames, not raw frame indices.
            Settings[motion].neutral = Settings[motion].preset[SelectedPreset(motion)].frame.neutralDefault;
        }

        public bool IsFrameInUse(string motion, int index)
        {
            if (!Settings.ContainsKey(motion))
            {
                Assert.IsTrue(false);
                throw new Exception("Motion does not exist: " + motion);
            }

            if (index < -1 || index >= Settings[motion].useIn.Length)
            {
                Assert.IsTrue(false);
                throw new Exception("Range Error.");
            }

            // True only when the flag is exactly 1; any other stored value reads as unused.
            return Settings[motion].useIn[index] == 1;
        }

        /// <summary>
        /// Turns a raw frame index into its position among used frames by summing the flags from
        /// frame 0 through index and subtracting one. With useIn starting 1,0,1,1 and index 3 the
        /// sum is 3, so the result is 2: frame 3 is the third used frame. For an unused frame the
        /// result is the position of the nearest used frame before it, or -1 if there is none,
        /// which trips the assertion.
        /// </summary>
        public int FrameInUseIndex(string motion, int index)
        {
            if (!Settings.ContainsKey(motion))
            {
                Assert.IsTrue(false);
                throw new Exception("Motion does not exist: " + motion);
            }

            if (index < -1 || index >= Settings[motion].useIn.Length)
            {
                Assert.IsTrue(false);
                throw new Exception("Range Error.");
            }

            var numInUse = 0;
            for (var i = 0; i < index + 1; i++)
            {
                numInUse += Settings[motion].useIn[i];
            }

            Assert.IsTrue(numInUse - 1 >= 0);
            return numInUse - 1;
        }

        public void SetFrame(string motion, int index, bool value)
        {
            if (!Settings.ContainsKey(motion))
            {
                Assert.IsTrue(false);
                throw new Exception("Motion does not exist: " + motion);
            }

            if (index < -1 || index >= Settings[motion].useIn.Length)
            {
                Assert.IsTrue(false);
                throw new Exception("Range Error.");
            }
            
            // Computed before the flag changes, so it describes the old layout that the neutral
            // adjustment below corrects for.
            var usedIndex = FrameInUseIndex(motion, index);
            if (!value)
            {
                // Turning off the frame at the start position moves the start to position 0;
                // IsStartFrame throws if usedIndex is negative or at or beyond the preset's
                // active-frame limit.
                if (IsStartFrame(motion, usedIndex))
                {
                    Settings[motion].neutral = 0;
                }
                else if (usedIndex < Settings[motion].neutral)
                {
                    if (Settings[motion].neutral == 0)
                    {
                        Assert.IsTrue(false);
                        throw new Exception("Inconsistent start frame.");
                    }
                    Settings[motion].neutral--;
                }
                
            }
            else
            {
                // When turning a frame on, usedIndex is the position of the last used frame before
                // it, since the new frame is not counted yet; a value below neutral means the new
                // frame lands before the start. With used frames 0 and 2 and neutral 1, turning on
                // frame 1 gives usedIndex 0, so neutral becomes 2 and still names frame 2.
                if (usedIndex < Settings[motion].neutral)
                {
                    Settings[motion].neutral++;
                }
            }
            
            // Written last, after neutral has been adjusted from the old layout.
            Settings[motion].useIn[index] = value ? 1 : 0;
        }

        public int StartFrame(string motion)
        {
            if (!Settings.ContainsKey(motion))
            {
                Assert.IsTrue(false);
                throw new Exception("Motion does not exist: " + motion);
            }
            
            // A position among used frames, not a raw frame index.
            return Settings[motion].neutral;
        }

        public void SetStartFrame(string motion, int index)
        {
            if (!Settings.ContainsKey(motion))
            {
                Assert.IsTrue(false);
                throw new Exception("Motion does not exist: " + motion);
            }

            var preset = Settings[motion].preset[SelectedPreset(motion)];
            // The start-frame limit depends on the preset's frame type: "status" selects
            // statusMax, any other type attackMax.
            var numActiveFrame = preset.frame.type == "status" ? preset.frame.statusMax : preset.frame.attackMax;
            // index is a raw frame index converted to its used-frame position; a negative index or
            // a position at or beyond the limit throws, so with attackMax 4 the fifth used frame
            // (position 4) is rejected.
            var usedIndex = FrameInUseIndex(motion, index);
            if (index < 0 || usedIndex >= numActiveFrame)
            {
                Assert.IsTrue(false);
                throw new Exception("Range Error.");
            }
            
            // Stores the position rather than the raw index, matching how SetFrame and
            // IsStartFrame read neutral.
            Settings[motion].neutral = usedIndex;
        }

        public int NumFrameInUse(string motion)
        {
            if (!Settings.ContainsKey(motion))
            {
                Assert.IsTrue(false);
                throw new Exception("Motion does not exist: " + motion);
            }
            
            var numInUse = 0;
            // Sums the flags, so the count holds only while useIn contains 0 and 1 values.
            foreach (var value in Settings[motion].useIn)
            {
                numInUse += value;
            }

            return numInUse;
        }

        /// <summary>
        /// index is already a used-frame position, not a raw frame index, and must be below the
        /// same status or attack limit as in SetStartFrame.
        /// </summary>
        public bool IsStartFrame(string motion, int index)
        {
            if (!Settings.ContainsKey(motion))
            {
                Assert.IsTrue(false);
                throw new Exception("Motion does not exist: " + motion);
            }

            var preset = Settings[motion].preset[SelectedPreset(motion)];
            var numActiveFrame = preset.frame.type == "status" ? preset.frame.statusMax : preset.frame.attackMax;
            if (index < 0 || index >= numActiveFrame)
            {
                Assert.IsTrue(false);
                throw new Exception("Range Error.");
            }

            return Settings[motion].neutral == index;
        }

        public List<int> FrameInUseList(string motion)
        {
            if (!Settings.ContainsKey(motion))
            {
                Assert.IsTrue(false);
                throw new Exception("Motion does not exist: " + motion);
            }

            // Returns a new list, so changing it leaves useIn untouched.
            return new List<int>(Settings[motion].useIn);
        }

        /// <summary>
        /// Looks up any preset by its own index, independent of which preset is selected.
        /// </summary>
        public FrameSettingPreset Preset(string motion, int index)
        {
            if (!Settings.ContainsKey(motion))
            {
                Assert.IsTrue(false);
                throw new Exception("Motion does not exist: " + motion);
            }

            if (index < 0 || index >= Settings[motion].preset.Length)
            {
                Assert.IsTrue(false);
                throw new Exception(string.Format("Range error: {0}", index));
            }

            return Settings[motion].preset[index];
        }

        /// <summary>
        /// Only records the selection; useIn and neutral keep their values until
        /// SetDefaultFrameSetting and SetDefaultNeutral are called for the motion.
        /// </summary>
        public void PresetChanged(string motion, int preset)
        {
            if (!Settings.ContainsKey(motion))
            {
                Assert.IsTrue(false);
                throw new Exception("Motion does not exist: " + motion);
            }

            if (preset < 0 || preset >= Settings[motion].preset.Length)
            {
                Assert.IsTrue(false);
                throw new Exception(string.Format("Range error: {0}", preset));
            }

            Settings[motion].SelectedPreset = preset;
        }

        /// <summary>
        /// Selects preset 0 for every motion without touching useIn or neutral.
        /// </summary>
        public void ResetPreset()
        {
            foreach (var data in Settings.Values)
            {
                data.SelectedPreset = 0;
            }
        }

        public bool Blink(string motion)
        {
            if (!Settings.ContainsKey(motion))
            {
                Assert.IsTrue(false);
                throw new Exception("Motion does not exist: " + motion);
            }

            return Settings[motion].blink;
        }

        public bool CanUndo()
        {
            // Needs at least two snapshots, because the one at _undoIndex mirrors the current
            // Settings and Undo restores the one before it.
            return _undoIndex > 0;
        }

        public bool CanRedo()
        {
            return _undoIndex < _undoData.Count - 1;
        }
        
        /// <summary>
        /// Records the current Settings as the newest snapshot and makes it current, so a state can
        /// be returned to by Undo or Redo only if it was pushed.
        /// </summary>
        public void PushUndo()
        {
            // A push after some undos drops every snapshot past _undoIndex, losing the redo
            // branch: 5 snapshots with _undoIndex 2 lose the last 2, leaving 3 before the new one
            // is added.
            if (_undoData.Count > _undoIndex + 1)
            {
                var remove = _undoData.Count - _undoIndex - 1;
                for (var i = 0; i < remove; i++)
                {
                    _undoData.RemoveAt(_undoData.Count - 1);
                }
            }

            // Trimmed before adding and by one entry per push, so the list holds at most
            // DataManager.UndoLimit + 1 snapshots.
            if (_undoData.Count > DataManager.UndoLimit)
            {
                _undoData.RemoveAt(0);
            }

            var clone = Settings.Select(x => x).ToDictionary(x => x.Key, x => new FrameSettingMotion(x.Value));
            _undoData.Add(clone);

            _undoIndex = _undoData.Count - 1;
        }

        public void ClearUndo()
        {
            _undoData.Clear();
            _undoIndex = -1;
        }

        public void Undo()
        {
            if (!CanUndo())
            {
                return;
            }

            _undoIndex--;
            // Restores from a fresh copy so later edits do not alter the stored snapshot; Settings
            // becomes a new dictionary, so references held to the old one stop tracking it.
            Settings = _undoData[_undoIndex].Select(x => x).ToDictionary(x => x.Key, x => new FrameSettingMotion(x.Value));
        }

        public void Redo()
        {
            if (!CanRedo())
            {
                return;
            }

            _undoIndex++;
            // Same fresh-copy restore as Undo, one snapshot forward.
            Settings = _undoData[_undoIndex].Select(x => x).ToDictionary(x => x.Key, x => new FrameSettingMotion(x.Value));
        }
    }

    /// <summary>
    /// Mirrors the JSON file: JsonUtility matches these field names to keys, and Awake adds each
    /// into Settings under the same name.
    /// </summary>
    [Serializable]
    public class FrameSettings
    {
        public FrameSettingMotion down;
        public FrameSettingMotion up;
        public FrameSettingMotion left;
        public FrameSettingMotion right;
        public FrameSettingMotion fieldDamage;
        public FrameSettingMotion advance;
        public FrameSettingMotion wait;
        public FrameSettingMotion chant;
        public FrameSettingMotion defence;
        public FrameSettingMotion damage;
        public FrameSettingMotion avoid;
        public FrameSettingMotion trust;
        public FrameSettingMotion swing;
        public FrameSettingMotion projectile;
        public FrameSettingMotion skill;
        public FrameSettingMotion magic;
        public FrameSettingMotion item;
        public FrameSettingMotion escape;
        public FrameSettingMotion win;
        public FrameSettingMotion lose;
        public FrameSettingMotion state;
        public FrameSettingMotion sleep;
        public FrameSettingMotion dead;
        public FrameSettingMotion face;
        public FrameSettingMotion picture;
    }

    [Serializable]
    public class FrameSettingMotion
    {
        /// <summary>
        /// One flag per frame, 1 for used and 0 for unused; its length must equal the selected
        /// preset's useDefault length.
        /// </summary>
        public int[] useIn;
        /// <summary>
        /// Start frame as a position among used frames, counted from 0.
        /// </summary>
        public int neutral;
        public int SelectedPreset;
        /// <summary>
        /// SelectedPreset indexes into this array.
        /// </summary>
        public FrameSettingPreset[] preset;
        public bool blink;

        /// <summary>
        /// useIn is copied into a new array, so it must not be null, while the preset array
        /// reference is shared, so snapshots hold the same preset objects.
        /// </summary>
        public FrameSettingMotion(FrameSettingMotion other)
        {
            useIn = (int[])other.useIn.Clone();
            neutral = other.neutral;
            SelectedPreset = other.SelectedPreset;
            blink = other.blink;
            preset = other.preset;
        }
    }

    [Serializable]
    public class FrameSettingPreset
    {
        public FrameSettingNumber frame;
        public FrameSettingSize size;
    }

    [Serializable]
    public class FrameSettingNumber
    {
        public int    min;
        public int    statusMax;
        public int    attackMax;
        /// <summary>
        /// "status" makes statusMax the start-frame limit; any other value makes it attackMax.
        /// </summary>
        public string type;
        /// <summary>
        /// Copied into useIn by SetDefaultFrameSetting, which requires equal lengths.
        /// </summary>
        public int[]  useDefault;
        /// <summary>
        /// Default start position, counted among used frames.
        /// </summary>
        public int    neutralDefault;
    }

    [Serializable]
    public class FrameSettingSize
    {
        public int width;
        public int height;
    }
}
