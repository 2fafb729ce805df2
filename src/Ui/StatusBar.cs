using UnityEngine;
using UnityEngine.UI;
using SELLEREN.VrmCC.Localization;

namespace SELLEREN.VrmCC.Ui
{
    /// <summary>
    /// Status bar: shows the localized tip of the element under the pointer.
    /// </summary>
    public class StatusBar : MonoBehaviour
    {
        [SerializeField] private Text tip;

        public void PutTip(string key)
        {
            // Without the localization manager the key itself is shown.
            var manager = LocalizationManager.instance;
            tip.text = manager != null ? manager.GetLocalizedValue(key) : key;
        }

        public void ClearTip()
            => tip.text = "";
    }
}
