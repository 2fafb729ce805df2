using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace SELLEREN.VrmCC.Data
{
    /// <summary>
    /// Render camera poses per motion, keyed by Animations.Motions, with a linear undo/redo
    /// history of full copies. The defaults are made here rather than read from a file.
    /// </summary>
    public class CameraData : MonoBehaviour
    {
        public Dictionary<string, CameraSetting> Settings;
        private List<Dictionary<string, CameraSetting>> _undoData;
        private int _undoIndex = -1;

        private void Awake()
        {
            Settings = new Dictionary<string, CameraSetting>(Animations.Motions.Length);
            foreach (var motion in Animations.Motions)
            {
                Settings[motion] = new CameraSetting();
            }
            ResetCameraData();

            _undoData = new List<Dictionary<string, CameraSetting>>();
        }

        /// <summary>
        /// Puts every camera at the origin with no rotation and turns auto-fit and modified off,
        /// so the next model loaded is fitted again. Changes the current objects in place.
        /// </summary>
        public void ResetCameraData()
        {
            var settings = Settings.Values;
            foreach (var setting in settings)
            {
                setting.position = Vector3.zero;
                setting.rotation = Quaternion.identity;
                setting.autoFit = false;
                setting.modified = false;
            }
        }

        public (Vector3 position, Quaternion rotation) CameraPositionAndAngle(string motion)
        {
            if (!Settings.ContainsKey(motion))
            {
                throw new System.Exception("Motion does not exist: " + motion);
            }
            return (Settings[motion].position, Settings[motion].rotation);
        }

        public void SetCameraPositionAndAngle(string motion, Vector3 position, Quaternion rotation)
        {
            if (!Settings.ContainsKey(motion))
            {
                throw new System.Exception("Motion does not exist: " + motion);
            }
            Settings[motion].position = position;
            Settings[motion].rotation = rotation;
        }

        public bool IsAutoFit(string motion)
        {
            if (!Settings.ContainsKey(motion))
            {
                throw new System.Exception("Motion does not exist: " + motion);
            }
            return Settings[motion].autoFit;
        }

        public void SetAutoFitting(string motion, bool value)
        {
            if (!Settings.ContainsKey(motion))
            {
                throw new System.Exception("Motion does not exist: " + motion);
            }
            Settings[motion].autoFit = value;
        }

        public bool IsModified(string motion)
        {
            if (!Settings.ContainsKey(motion))
            {
                throw new System.Exception("Motion does not exist: " + motion);
            }
            return Settings[motion].modified;
        }

        public void SetModified(string motion, bool value)
        {
            if (!Settings.ContainsKey(motion))
            {
                throw new System.Exception("Motion does not exist: " + motion);
            }
            Settings[motion].modified = value;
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
            var data = Settings.Select(x => x).ToDictionary(x => x.Key, x => new CameraSetting(x.Value));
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
            Settings = _undoData[_undoIndex].Select(x => x).ToDictionary(x => x.Key, x => new CameraSetting(x.Value));
        }

        public void Redo()
        {
            if (!CanRedo())
            {
                return;
            }
            _undoIndex++;
            Settings = _undoData[_undoIndex].Select(x => x).ToDictionary(x => x.Key, x => new CameraSetting(x.Value));
        }
    }
}
