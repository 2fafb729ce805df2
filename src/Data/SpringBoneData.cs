/*
 * Loads per-motion spring bone settings from spring_bone_settings.json in the streaming assets
 * folder and keeps an undo history of them. Awake maps each field of the parsed file to a motion
 * name and copies the defaults into the current values. PushUndo stores a deep copy of Settings.
 * Undo and Redo move through the stored copies and replace Settings with a fresh copy of the
 * chosen one.
 */
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System;
using UnityEngine;

namespace SELLEREN.VrmCC.Data
{
    public class SpringBoneData : MonoBehaviour
    {
        /// <summary>
        /// Reassigned by Undo and Redo, so a reference kept to an earlier dictionary or its entries
        /// no longer shows the current state.
        /// </summary>
        public Dictionary<string, SpringSetting> Settings;
        private List<Dictionary<string, SpringSetting>> _undoData;
        /// <summary>
        /// -1 means the history is empty; otherwise it points at the snapshot that matches
        /// Settings.
        /// </summary>
        private int _undoIndex = -1;

        private void Awake()
        {
            Settings = new Dictionary<string, SpringSetting>();
            string path = Path.Combine(Application.streamingAssetsPath, "spring_bone_settings.json");

            if (File.Exists(path))
            {
                string jsonString = File.ReadAllText(path);
                SpringBoneSettings data;
                try
                {
                    data = JsonUtility.FromJson<SpringBoneSettings>(jsonString);
                } catch(Exception ex)
                {
                    Console.WriteLine("Data parse failed: " + path + ex.Message);
                    // The error is logged and rethrown, so Awake stops before _undoData is
                    // created.
                    throw;
                }
                Settings.Add("down", data.down);
                Settings.Add("up", data.up);
                Settings.Add("left", data.left);
                Settings.Add("right", data.right);
                Settings.Add("fieldDamage", data.fieldDamage);
                Settings.Add("advance", data.advance);
                Settings.Add("wait", data.wait);
                Settings.Add("chant", data.chant);
                Settings.Add("defence", data.defence);
                Settings.Add("damage", data.damage);
                Settings.Add("avoid", data.avoid);
                Settings.Add("trust", data.trust);
                Settings.Add("swing", data.swing);
                Settings.Add("projectile", data.projectile);
                Settings.Add("skill", data.skill);
                Settings.Add("magic", data.magic);
                Settings.Add("item", data.item);
                Settings.Add("escape", data.escape);
                Settings.Add("win", data.win);
                Settings.Add("lose", data.lose);
                Settings.Add("state", data.state);
                Settings.Add("sleep", data.sleep);
                Settings.Add("dead", data.dead);
                Settings.Add("face", data.face);
                Settings.Add("picture", data.picture);
                ResetSpringBoneData();
            } else
            {
                Console.WriteLine("Data load failed: " + path);
                // A missing file also ends Awake before _undoData exists.
                throw new FileLoadException(path);
            }

            _undoData = new List<Dictionary<string, SpringSetting>>();
        }

        public void ResetSpringBoneData()
        {
            var settings = Settings.Values;
            foreach (var setting in settings)
            {
                // Copies the stored defaults into the current values; the undo history is left as
                // it is.
                setting.stableTime = setting.defaultStableTime;
                setting.available = setting.defaultAvailable;
            }
        }

        public float StableTime(string motion)
        {
            if(!Settings.ContainsKey(motion))
            {
                throw new System.Exception("Motion does not exist: " + motion);
            }
            return Settings[motion].stableTime;
        }

        public void SetStableTime(string motion, float value)
        {
            if (!Settings.ContainsKey(motion))
            {
                throw new System.Exception("Motion does not exist: " + motion);
            }
            Settings[motion].stableTime = value;
        }

        public bool SpringBone(string motion)
        {
            if (!Settings.ContainsKey(motion))
            {
                throw new System.Exception("Motion does not exist: " + motion);
            }
            return Settings[motion].available;
        }

        public void SetSpringBone(string motion, bool value)
        {
            if (!Settings.ContainsKey(motion))
            {
                throw new System.Exception("Motion does not exist: " + motion);
            }
            Settings[motion].available = value;
        }

        public bool CanUndo()
        {
            // Index 0 is the oldest snapshot and cannot be undone past, so the starting state must
            // be pushed before the first edit for one undo step to exist.
            return _undoIndex > 0;
        }

        public bool CanRedo()
        {
            return _undoIndex < _undoData.Count - 1;
        }

        public void PushUndo()
        {
            // Drops the redo branch above the current index: with three snapshots and index 0, the
            // two newer ones are removed.
            if(_undoData.Count > _undoIndex + 1)
            {
                int remove = _undoData.Count - _undoIndex - 1;
                for(int index = 0; index < remove; index++)
                {
                    _undoData.RemoveAt(_undoData.Count - 1);
                }
            }
            // Removes the oldest entry only when the count is over the limit before the new one is
            // added, so the list can reach UndoLimit + 1 entries.
            if(_undoData.Count > DataManager.UndoLimit)
            {
                _undoData.RemoveAt(0);
            }
            // Copies each SpringSetting so that later edits to Settings do not change the
            // snapshot.
            Dictionary<string, SpringSetting> data = Settings.Select(x => x).ToDictionary(x => x.Key, x => new SpringSetting(x.Value));
            _undoData.Add(data);
            _undoIndex = _undoData.Count - 1;
        }

        public void ClearUndo()
        {
            _undoData.Clear();
            _undoIndex = -1;
        }

        public void Undo()
        {
            if(!CanUndo())
            {
                return;
            }
            _undoIndex--;
            // Copies again so that edits after undoing leave the stored snapshot unchanged for a
            // later redo.
            Settings = _undoData[_undoIndex].Select(x => x).ToDictionary(x => x.Key, x => new SpringSetting(x.Value));
        }

        public void Redo()
        {
            if(!CanRedo())
            {
                return;
            }
            _undoIndex++;
            Settings = _undoData[_undoIndex].Select(x => x).ToDictionary(x => x.Key, x => new SpringSetting(x.Value));
        }
    }
}
