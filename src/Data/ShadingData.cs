/*
 * Holds one outline setting per workspace type. Each setting is created in Awake and reset to
 * disabled with width 0.5. Outline hands out the stored object itself, so a caller's edits to it
 * change the stored setting directly. The bool overload of SetOutline edits the stored object in
 * place, while the other overload replaces it with the caller's object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SELLEREN.VrmCC.Data
{
    public class ShadingData : MonoBehaviour
    {
        private Dictionary<string, OutlineSetting> _outlineSettings;

        private void Awake()
        {
            _outlineSettings = new Dictionary<string, OutlineSetting>(WorkspaceSettings.NumSettings);
            foreach (var workspace in WorkspaceSettings.Types) 
            {
                _outlineSettings[workspace] = new OutlineSetting();
            }
            // Runs after the loop, because the reset only edits existing objects and adds no keys.
            ResetOutlineSettings();
        }

        private void OnDestroy()
        {
            ClearOutlineSettings();
        }

        public void ClearOutlineSettings()
        {
            // After this, the accessors throw until the component is recreated;
            // ResetOutlineSettings does not restore the keys.
            _outlineSettings?.Clear();
        }

        public void ResetOutlineSettings()
        {
            var settings = _outlineSettings.Values;
            foreach (var setting in settings)
            {
                setting.enabled = false;
                setting.width = 0.5f;
            }
        }

        public OutlineSetting Outline(string setting)
        {
            if(!_outlineSettings.ContainsKey(setting))
            {
                throw new System.Exception("Settings not found");
            }
            return _outlineSettings[setting];
        }

        public void SetOutline(string setting, bool value)
        {
            if(!_outlineSettings.ContainsKey(setting))
            {
                throw new System.Exception("Settings not found");
            }
            _outlineSettings[setting].enabled = value;
        }

        public void SetOutline(string setting, OutlineSetting outlineSetting)
        {
            if (!_outlineSettings.ContainsKey(setting))
            {
                throw new System.Exception("Settings not found");
            }
            // The stored entry becomes the caller's object, so later changes either side makes are
            // shared.
            _outlineSettings[setting] = outlineSetting;
        }
    }
}
