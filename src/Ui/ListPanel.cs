/*
 * A tabbed thumbnail list. It builds one Thumbnail prefab instance per valid item in the data
 * manager, reports selections as hash strings through onSelect, and reshapes its header for each
 * tab. The _isLoading flag starts true and is set again by tab changes and reloads; only
 * RefreshContents clears it. Until the list has been rebuilt, further tab and refresh clicks are
 * ignored, and Enable(false) blocks them as well. A tab change or reload first emits
 * onSelect(null) and then raises onTabChanged or onReload; RefreshContents must run afterwards to
 * leave the loading state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using SELLEREN.VrmCC.Data;

namespace SELLEREN.VrmCC.Ui
{
    /// <summary>
    /// タブで切り替え可能なサムネイル一覧パネル
    /// </summary>
    public class ListPanel : DataManagerHolder
    {
        /// <summary>
        /// These are header heights in UI units: the tab strip is 32, the bar under it is 4 on the
        /// RpgMaker tab and 64 on the User tab, where the import button is shown.
        /// </summary>
        static readonly float TabHeight = 32;
        static readonly float VrmCcBarHeight = 4;
        static readonly float UserBarHeight = 64;

        /// <summary>
        /// The enum values match the integer indices that tabGroup reports, which TabChanged casts
        /// to this enum.
        /// </summary>
        public enum TabIndex
        {
            RpgMaker,
            User,
        }

        /// <summary>
        /// 選択状態が変更された時のイベント定義
        /// </summary>
        public class ThumbSelectedEvent : UnityEvent<string> { }

        /// <summary>
        /// リロードボタンなど
        /// </summary>
        [SerializeField] private ToolButton refresh;

        /// <summary>
        /// ScrollView配下にタイル状に並べる親オブジェクト(Content)
        /// </summary>
        [SerializeField] private GameObject content;

        /// <summary>
        /// 可変タブ
        /// </summary>
        [SerializeField] private TabGroup tabGroup;

        /// <summary>
        /// タブ切り替えの際にリストを隠すパネル
        /// </summary>
        [SerializeField] private GameObject modal;

        [SerializeField] private GameObject scrollView;


        /// <summary>
        /// タブ切り替えの際のイベント
        /// </summary>
        public UnityEvent onTabChanged;

        /// <summary>
        /// リロードボタンがクリックされたときのイベント
        /// </summary>
        public UnityEvent onReload;

        /// <summary>
        /// 取り込みボタンがクリックされたときのイベント
        /// </summary>
        public UnityEvent onImport;

        /// <summary>
        /// サムネイルの選択状態が変更された時のイベント
        /// </summary>
        public ThumbSelectedEvent onSelect;

        [SerializeField] private GameObject tabBar;

        [SerializeField] private VrmCCButton importButton;

        private int _selectedTab;
        public int SelectedTab => _selectedTab;
        /// <summary>
        /// Because this starts true, tab and refresh input is ignored until the first
        /// RefreshContents completes.
        /// </summary>
        private bool _isLoading = true;
        private bool _enable = true;

        private void Awake()
            => onSelect = new ThumbSelectedEvent();

        private void Start()
        {
            tabGroup.onTabChanged.AddListener(TabChanged);

            refresh.onClick.AddListener(OnRefreshClicked);

            importButton.onClick.AddListener(() =>
            {
                onImport.Invoke();
            });
        }

        /// <summary>
        /// タブが切り替え時のイベント
        /// </summary>
        /// <param name="index"></param>
        private void TabChanged(int index)
        {
            // Input while loading or disabled is dropped, and selecting the tab that is already
            // current does nothing.
            if (_isLoading || !_enable)
                return;

            if (index != _selectedTab)
            {
                _isLoading = true;

                // Example: on the RpgMaker tab the bar is 4 high and the scroll view top inset is
                // 32 + 4 = 36; on the User tab the bar is 64 and the inset is 96.
                var barHeight = VrmCcBarHeight;
                var offsetMax = TabHeight + VrmCcBarHeight;

                switch ((TabIndex)index)
                {
                    case TabIndex.RpgMaker:
                        importButton.gameObject.SetActive(false);
                        break;
                    case TabIndex.User:
                        importButton.gameObject.SetActive(true);
                        barHeight = UserBarHeight;
                        offsetMax = TabHeight + UserBarHeight;
                        break;
                    default:
                        break;
                }
                tabBar.GetComponent<RectTransform>().sizeDelta = new Vector2(0, barHeight);
                // A negative offsetMax y moves the scroll view's top edge down by the tab strip
                // plus bar height, so the list starts below the header.
                scrollView.GetComponent<RectTransform>().offsetMax = new Vector2(0, -offsetMax);

                _selectedTab = index;
                // The selection is reported as null before listeners start reloading, because the
                // current thumbnails are about to be replaced.
                OnSelect(null);
                onTabChanged.Invoke();
            }
        }

        private void OnRefreshClicked()
        {
            if (_isLoading || !_enable)
                return;

            _isLoading = true;
            OnSelect(null);
            onReload.Invoke();
        }

        /// <summary>
        /// サムネイルの表示を全削除する
        /// </summary>
        public void DeleteAll()
        {
            // Unity's Destroy takes effect at the end of the frame, so the old children still sit
            // under content for the rest of the current frame.
            foreach (Transform child in content.transform)
            {
                child
                    .gameObject
                    .GetComponent<Thumbnail>()
                    .onSelect
                    .RemoveListener(() =>
                    {
                        OnSelect(child.gameObject);
                    });
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// サムネイルの表示を更新する
        /// </summary>
        public void RefreshContents()
        {
            // When content is empty, the DeleteAll pass is skipped.
            if (content.transform.childCount != 0)
                DeleteAll();

            for (var i = 0; i < dataManager.NumItem; i++)
            {
                VrmItem vrm = dataManager.ItemAt(i);

                // Items whose Valid is false get no thumbnail at all.
                if (!vrm.Valid)
                {
                    continue;
                }

                // The prefab is loaded by name from a Resources folder on each iteration.
                GameObject prefab = Resources.Load("Thumbnail") as GameObject;
                var instance = Instantiate(prefab, content.transform);

                Thumbnail thumb = instance.GetComponent<Thumbnail>();
                if (vrm.Thumb == null)
                    thumb.NoThumbnail();
                else
                    thumb.SetTexture(vrm.Thumb);

                if (!vrm.Valid)
                {
                    thumb.Error();
                }
                else
                {
                    // Each lambda captures its own instance, so a click reports that thumbnail's
                    // hash through OnSelect.
                    thumb.onSelect.AddListener(() =>
                    {
                        OnSelect(instance);
                    });
                }
                // The hash from GetMD5 is the key reported through onSelect and the value SetFrame
                // matches against.
                thumb.Hash = vrm.GetMD5();
            }

            // This is the only place that ends the loading state and re-enables tab and refresh
            // input.
            _isLoading = false;
        }

        /// <summary>
        /// サムネイルの選択状態を指定したハッシュに変更する
        /// </summary>
        public void SetFrame(string hash)
        {
            foreach (Transform child in content.transform)
            {
                var thumb = child.GetComponent<Thumbnail>();
                // Every thumbnail is updated: the one with a matching hash is activated and all
                // others are deactivated, so a hash matching none (or null) leaves every thumbnail
                // inactive.
                thumb.Activate(thumb.Hash == hash);
            }
        }

        /// <summary>
        /// サムネイルの選択状態が変更された時の処理
        /// </summary>
        private void OnSelect(GameObject thumb)
            => onSelect.Invoke(thumb == null ? null : thumb.GetComponent<Thumbnail>().Hash);

        /// <summary>
        /// パネルの操作可否を設定する
        /// </summary>
        public void Enable(bool value)
        {
            _enable = value;
            tabGroup.Enable(_enable);
            importButton.Interactable = _enable;

            // The modal is optional; when it is present, it is shown while the panel is disabled
            // to cover the list.
            if (modal != null)
                modal.SetActive(!_enable);
        }

    }
}
