/*
 * Keeps one wait flag per workspace type, all set to true after Awake. Wait and SetWait read and
 * write a flag and throw for any name not in WorkspaceSettings.Types.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SELLEREN.VrmCC.Data
{
    public class RenderingData : MonoBehaviour
    {
        private Dictionary<string, bool> _waitSettings;

        private void Awake()
        {
            _waitSettings = new Dictionary<string, bool>(WorkspaceSettings.NumSettings);
            ResetWaitSettings();
        }

        private void OnDestroy()
        {
            ClearWaitSettings();
        }

        /// <summary>
        /// After clearing, Wait and SetWait throw until ResetWaitSettings adds the keys back.
        /// </summary>
        public void ClearWaitSettings()
        {
            _waitSettings?.Clear();
        }

        public void ResetWaitSettings()
        {
            foreach (var workspace in WorkspaceSettings.Types) 
            {
                // Assigning through the indexer inserts missing keys, so this also rebuilds the
                // map after a clear.
                _waitSettings[workspace] = true;
            }
        }

        public bool Wait(string setting)
        {
            if(!_waitSettings.ContainsKey(setting))
            {
                throw new System.Exception("Settings not found");
            }
            return _waitSettings[setting];
        }

        public void SetWait(string setting, bool value)
        {
            if (!_waitSettings.ContainsKey(setting))
            {
                throw new System.Exception("Settings not found");
            }
            _waitSettings[setting] = value;
        }
    }
}
