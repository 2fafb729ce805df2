using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SELLEREN.VrmCC.Ui
{
    /// <summary>
    /// A row of tab toggles of which exactly one is on; the first starts open.
    /// </summary>
    public class TabGroup : MonoBehaviour
    {
        public class TabChangedEvent : UnityEvent<int> { }

        [SerializeField] private Toggle[] tabs;

        /// <summary>
        /// Raised with the index of the newly opened tab.
        /// </summary>
        public TabChangedEvent onTabChanged = new TabChangedEvent();

        private int _selected;

        private void Awake()
        {
            for (var i = 0; i < tabs.Length; i++)
            {
                var index = i;
                tabs[i].SetIsOnWithoutNotify(i == _selected);
                tabs[i].onValueChanged.AddListener(isOn => TabToggled(index, isOn));
            }
        }

        private void TabToggled(int index, bool isOn)
        {
            // Turning the open tab off is undone, so one tab always stays open.
            if (!isOn)
            {
                if (index == _selected)
                {
                    tabs[index].SetIsOnWithoutNotify(true);
                }
                return;
            }

            if (index == _selected)
            {
                return;
            }

            tabs[_selected].SetIsOnWithoutNotify(false);
            _selected = index;
            onTabChanged.Invoke(index);
        }

        public void Enable(bool value)
        {
            foreach (var tab in tabs)
            {
                tab.interactable = value;
            }
        }
    }
}
