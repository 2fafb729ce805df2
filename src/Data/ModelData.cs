/*
 * Holds the in-memory list of loaded VRM items plus two hashes: the currently selected model and
 * the one adopted for the project, which SelectedToProject copies across. Items are found by
 * position or by comparing a hash with each item's GetMD5 result, and lookups that miss return
 * null rather than throwing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SELLEREN.VrmCC.Data
{
    public class ModelData : MonoBehaviour
    {
        public string SelectedModelHash { get; set; }
        public string ProjectModelHash  { get; set; }

        private List<VrmItem> _vrmList;

        private void Awake()
        {
            _vrmList = new List<VrmItem>();
        }

        private void OnDestroy()
        {
            ClearVrmList();
        }

        public void ClearVrmList()
        {
            foreach (var value in _vrmList)
            {
                // Thumbnails are Unity objects, so each is destroyed before the list is cleared.
                Destroy(value.Thumb);
            }
            _vrmList.Clear();
        }

        public void AddItem(VrmItem item)
        {
            _vrmList.Add(item);
        }

        public int NumItem => _vrmList.Count;

        public VrmItem ItemAt(int index)
        {
            if (index < 0 || index > _vrmList.Count - 1)
            {
                return null;
            }

            return _vrmList[index];
        }

        public VrmItem ItemAt(string hash)
        {
            // A miss returns null early; otherwise the first item whose hash matches is returned.
            if (_vrmList.All(item => item.GetMD5() != hash))
            {
                return null;
            }

            return _vrmList.FirstOrDefault(item => item.GetMD5() == hash);
        }

        public bool HasItem(string hash)
        {
            return _vrmList.Any(item => item.GetMD5() == hash);
        }

        public void SelectedToProject()
        {
            ProjectModelHash = SelectedModelHash;
        }
    }
}
