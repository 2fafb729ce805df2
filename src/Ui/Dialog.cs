/*
 * A reusable modal dialog that shows and hides itself by toggling its own GameObject, and turns
 * OK, Cancel and outside clicks into two events. Awake applies the serialized enableOk and
 * enableCancel flags to the button objects and wires the buttons to Accepted and Rejected. Both of
 * those invoke their event first and then hide the dialog, so listeners run while it is still
 * active. Title, message and OK-label text are reached through LocalizedText components on child
 * objects, and the icon glyph goes through a TextUnicode component. Outside clicks arrive at
 * ScreenPointed, which counts as a rejection unless DisableScreenClick has been called.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using SELLEREN.VrmCC.Localization;

namespace SELLEREN.VrmCC.Ui
{
    /// <summary>
    /// モーダル・ダイアログ
    /// </summary>
    public class Dialog : MonoBehaviour
    {
        /// <summary>
        /// These two flags are read only once, in Awake; to change button visibility later, use
        /// EnableOk, DisableOk, EnableCancel and DisableCancel.
        /// </summary>
        [SerializeField] bool enableOk;
        [SerializeField] bool enableCancel;
        [SerializeField] Button okButton;
        [SerializeField] Button cancelButton;
        [SerializeField] GameObject title;
        [SerializeField] GameObject message;
        [SerializeField] GameObject okText;
        [SerializeField] Text icon;
        [SerializeField] Image image;
        /// <summary>
        /// Once DisableScreenClick sets this, nothing in this class sets it back to false.
        /// </summary>
        [SerializeField]
        private bool screenClickDisabled;

        public UnityEvent onAccepted = new UnityEvent();
        public UnityEvent onRejected = new UnityEvent();

        /// <summary>
        /// The LocalizedText is looked up with GetComponent on every access, so the result is null
        /// if the title object has no such component.
        /// </summary>
        public LocalizedText LocalizedTitle
            => title.GetComponent<LocalizedText>();

        public LocalizedText LocalizedMessage
            => message.GetComponent<LocalizedText>();

        public LocalizedText LocalizedOkText
            => okText.GetComponent<LocalizedText>();

        private void Awake()
        {
            okButton.gameObject.SetActive(enableOk);
            cancelButton.gameObject.SetActive(enableCancel);

            // Awake runs once per instance, so showing and hiding the dialog again does not add
            // duplicate click listeners.
            okButton.onClick.AddListener(Accepted);
            cancelButton.onClick.AddListener(Rejected);
        }

        /// <summary>
        /// ダイアログを表示する
        /// </summary>
        public void Show()
            => gameObject.SetActive(true);

        /// <summary>
        /// ダイアログを非表示にする
        /// </summary>
        public void Hide()
            => gameObject.SetActive(false);

        /// <summary>
        /// アイコンを表示する
        /// </summary>
        public void ShowIcon()
            => icon.gameObject.SetActive(true);

        /// <summary>
        /// アイコンを非表示する
        /// </summary>
        public void HideIcon()
            => icon.gameObject.SetActive(false);

        /// <summary>
        /// アイコンを変更する
        /// </summary>
        public void ChangeIcon(string code)
        {
            // The code string is passed through unchanged to TextUnicode, which decides how it is
            // rendered.
            icon
                .GetComponent<TextUnicode>()
                .ChangeIcon(code);
        }

        /// <summary>
        /// 画像を表示する
        /// </summary>
        public void ShowImage()
            => image.gameObject.SetActive(true);

        /// <summary>
        /// 画像を非表示にする
        /// </summary>
        public void HideImage()
            => image.gameObject.SetActive(false);

        /// <summary>
        /// okボタンを押下した際の処理
        /// </summary>
        public void Accepted()
        {
            // The event fires before Hide, so listeners see the dialog still active.
            onAccepted.Invoke();
            Hide();
        }

        /// <summary>
        /// キャンセルボタンを押下した際の処理
        /// </summary>
        public void Rejected()
        {
            onRejected.Invoke();
            Hide();
        }

        /// <summary>
        /// OKボタンを有効にする
        /// </summary>
        public void EnableOk()
            => okButton.gameObject.SetActive(true);

        /// <summary>
        /// OKボタンを無効にする
        /// </summary>
        public void DisableOk()
            => okButton.gameObject.SetActive(false);

        /// <summary>
        /// キャンセルボタンを有効にする
        /// </summary>
        public void EnableCancel()
            => cancelButton.gameObject.SetActive(true);

        /// <summary>
        /// キャンセルボタンを無効にする
        /// </summary>
        public void DisableCancel()
            => cancelButton.gameObject.SetActive(false);

        /// <summary>
        /// ダイアログ領域外でクリックした場合の動きを禁止する
        /// </summary>
        public void DisableScreenClick()
            => screenClickDisabled = true;

        /// <summary>
        /// ダイアログ領域外でクリックした場合に呼び出されるメソッド
        /// </summary>
        public void ScreenPointed()
        {
            // When screen clicks are disabled, an outside click is ignored; otherwise it behaves
            // exactly like Cancel, including firing onRejected.
            if (screenClickDisabled)
                return;

            Rejected();
        }
    }
}
