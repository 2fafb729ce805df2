/*
 * A base class for menus built from a serialized array of MenuItem buttons. Awake calls the
 * virtual Init hook, and Start subscribes each item's click to the virtual OnMenuTriggered,
 * passing the item itself. ShowPanel revalidates every item before changing visibility, so
 * interactability reflects the data manager's state at that moment.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SELLEREN.VrmCC.Data;

namespace SELLEREN.VrmCC.Ui
{
    public class MenuBase : MonoBehaviour
    {
        [SerializeField] protected MenuItem[] items;
        [SerializeField] protected SceneBase scene;

        protected virtual void Init()
        {
        }
        private void Awake()
        => Init();

        void Start()
        {
            foreach (var item in items)
            {
                // The foreach variable is a fresh variable on each iteration, so each lambda
                // captures its own item.
                item.onClick.AddListener(() => OnMenuTriggered(item));
            }
        }

        /// <summary>
        /// メニューの表示状態を取得する
        /// </summary>
        public bool IsActive => gameObject.activeSelf;

        /// <summary>
        /// メニューの表示・非表示切り替え
        /// </summary>
        public void ShowPanel(bool show)
        {
            foreach (var item in items)
                MenuItemValidate(item);
            gameObject.SetActive(show);
        }

        public virtual void MenuItemValidate(MenuItem item)
        {
            // A null item, or a missing scene or data manager, leaves the item's interactable
            // state unchanged.
            if (!item)
                return;

            if (!scene || !scene.DataManager())
                return;

            // By default every item is made interactable; MenuPanel overrides this with rules per
            // item.
            item.Interactable = true;
        }

        protected virtual void OnMenuTriggered(MenuItem item)
        {
        }
    }
}
