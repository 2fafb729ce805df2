using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace SELLEREN.VrmCC.Data
{
    /// <summary>
    /// Expression weights per motion, keyed by Animations.Motions, with a linear undo/redo history
    /// of full copies. The defaults are made here rather than read from a file.
    /// </summary>
    public class BlendShapeData : MonoBehaviour
    {
        public Dictionary<string, BlendShapeValues> Settings;
        private List<Dictionary<string, BlendShapeValues>> _undoData;
        private int _undoIndex = -1;

        private void Awake()
        {
            Settings = new Dictionary<string, BlendShapeValues>(Animations.Motions.Length);
            foreach (var motion in Animations.Motions)
            {
                Settings[motion] = new BlendShapeValues();
            }
            // The default is a neutral face: every weight 0.
            ResetBlendShapeData();

            _undoData = new List<Dictionary<string, BlendShapeValues>>();
        }

        /// <summary>
        /// Changes the current objects in place, so callers holding them see the change.
        /// </summary>
        public void ResetBlendShapeData()
        {
            var settings = Settings.Values;
            foreach (var setting in settings)
            {
                setting.joy = 0;
                setting.angry = 0;
                setting.sorrow = 0;
                setting.fun = 0;
            }
        }

        /// <summary>
        /// Returns the stored object itself; it is replaced, not changed, by Undo and Redo.
        /// </summary>
        public BlendShapeValues BlendShape(string motion)
        {
            if (!Settings.ContainsKey(motion))
            {
                throw new System.Exception("Motion does not exist: " + motion);
            }
            return Settings[motion];
        }

        public void SetBlendShape(string motion, float joy, float angry, float sorrow, float fun)
        {
            if (!Settings.ContainsKey(motion))
            {
                throw new System.Exception("Motion does not exist: " + motion);
            }
            var values = Settings[motion];
            values.joy = joy;
            values.angry = angry;
            values.sorrow = sorrow;
            values.fun = fun;
        }

        public bool CanUndo()
        {
            // Index 0 is the oldest kept state, so undo needs at least two snapshots.
            return _undoIndex > 0;
        }

        public bool CanRedo()
        {
            return _undoIndex < _undoData.Count - 1;
        }

        public void PushUndo()
        {
            // Pushing after an undo drops every redo snapshot above the current index.
            if (_undoData.Count > _undoIndex + 1)
            {
                int remove = _undoData.Count - _undoIndex - 1;
                for (int index = 0; index < remove; index++)
                {
                    _undoData.RemoveAt(_undoData.Count - 1);
                }
            }
            // One entry is trimmed per push, as in SpringBoneData, so the history holds at most
            // UndoLimit + 1 snapshots.
            if (_undoData.Count > DataManager.UndoLimit)
            {
                _undoData.RemoveAt(0);
            }
            // Each value is deep-copied so later edits to Settings do not change stored snapshots.
            var data = Settings.Select(x => x).ToDictionary(x => x.Key, x => new BlendShapeValues(x.Value));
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
            if (!CanUndo())
            {
                return;
            }
            _undoIndex--;
            // Settings is replaced with a fresh copy so the snapshot stays untouched.
            Settings = _undoData[_undoIndex].Select(x => x).ToDictionary(x => x.Key, x => new BlendShapeValues(x.Value));
        }

        public void Redo()
        {
            if (!CanRedo())
            {
                return;
            }
            _undoIndex++;
            Settings = _undoData[_undoIndex].Select(x => x).ToDictionary(x => x.Key, x => new BlendShapeValues(x.Value));
        }
    }
}
