/*
 * Back and next navigation buttons whose interactability combines a panel-wide enable flag with a
 * permission for each button. Setting CanBack or CanNext, or calling Enable, stores the flag and
 * reruns UpdateButtons. UpdateButtons makes a button interactable only when both the panel flag
 * and that button's own flag are true. Clicks are forwarded to onBack and onNext.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SELLEREN.VrmCC.Ui
{
    /// <summary>
    /// 戻るボタンと次へボタン
    /// </summary>
    public class NavBar : MonoBehaviour
    {
        [SerializeField] private VrmCCButton btnBack;
        [SerializeField] private VrmCCButton btnNext;

        private bool _enable = true;
        private bool _canBack = true;
        /// <summary>
        /// These defaults are not pushed to the buttons until a setter or Enable runs, so until
        /// then the buttons keep their serialized interactable state.
        /// </summary>
        private bool _canNext = false;

        public UnityEvent onBack;
        public UnityEvent onNext;

        /// <summary>
        /// 戻るボタンが押せるかどうか
        /// </summary>
        public bool CanBack
        {
            get => _canBack;
            set
            {
                _canBack = value;
                UpdateButtons();
            }
        }

        /// <summary>
        /// 次へボタンが押せる
        /// </summary>
        public bool CanNext
        {
            get => _canNext;
            set
            {
                _canNext = value;
                UpdateButtons();
            }
        }

        private void Start()
        {
            btnBack.onClick.AddListener(() =>
            {
                // The null-conditional call skips the event when it is unassigned.
                onBack?.Invoke();
            });
            btnNext.onClick.AddListener(() =>
            {
                onNext?.Invoke();
            });
        }

        /// <summary>
        /// ボタンの押せる押せないを設定する
        /// <param name="value">押せる場合にtrue</param>
        /// </summary>
        public void Enable(bool value)
        {
            _enable = value;
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            // Example: after Enable(false) with CanNext true, next is disabled; Enable(true)
            // brings it back without setting CanNext again.
            if (_enable && CanBack)
                btnBack.Interactable = true;
            else
                btnBack.Interactable = false;

            if (_enable && CanNext)
                btnNext.Interactable = true;
            else
                btnNext.Interactable = false;
        }
    }
}
