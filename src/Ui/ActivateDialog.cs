/*
 * A Unity dialog that takes an invoice ID and reports the user's choice through three UnityEvents.
 * The OK button raises onAccepted, Cancel or an allowed screen click raises onRejected, and the
 * result panel's OK button raises onResultOk. Callers set Interactable to false to lock the inputs
 * and show a loading indicator while work runs. They then call ShowResult to swap that indicator
 * for the result panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using SELLEREN.VrmCC.Localization;

namespace SELLEREN.VrmCC.Ui
{
    public class ActivateDialog : MonoBehaviour
    {
        [SerializeField]
        bool enableOk;
        [SerializeField]
        bool enableCancel;
        [SerializeField]
        Button okButton;
        [SerializeField]
        Button cancelButton;
        [SerializeField]
        GameObject loading;
        [SerializeField]
        bool screenClickDisabled;
        [SerializeField]
        InputField invoiceIdInputField;
        public InputField InvoiceIdInputField => invoiceIdInputField;
        public Button OkButton => okButton;
        
        [SerializeField]
        bool interactable = true;
        public bool Interactable
        {
            get
            {
                return interactable;
            }
            // Setting false disables OK, Cancel, the invoice field and the result OK button and
            // shows the loading object. Setting true reverses all of these.
            set
            {
                if (value)
                {
                    loading.SetActive(false);
                }
                else
                {
                    loading.SetActive(true);
                }
                interactable = value;
                okButton.interactable = value;
                cancelButton.interactable = value;
                invoiceIdInputField.interactable = value;
                resultOkButton.interactable = value;
            }
        }

        [SerializeField]
        GameObject result;
        [SerializeField]
        GameObject resultMessage;
        public LocalizedText LocalizedResultMessage => resultMessage.GetComponent<LocalizedText>();
        [SerializeField]
        Button resultOkButton;

        public UnityEvent onAccepted = new UnityEvent();
        public UnityEvent onRejected = new UnityEvent();
        public UnityEvent onResultOk = new UnityEvent();

        /// <summary>
        /// Buttons left disabled in the inspector are hidden, but their click listeners are still
        /// added.
        /// </summary>
        private void Awake()
        {
            okButton.gameObject.SetActive(enableOk);
            cancelButton.gameObject.SetActive(enableCancel);
            okButton.onClick.AddListener(Accepted);
            cancelButton.onClick.AddListener(Rejected);
            resultOkButton.onClick.AddListener(ResultOk);
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void ShowResult()
        {
            // The inputs are locked first, and then two parts of that lock are undone for the
            // result view: the loading indicator is hidden again and only the result OK button is
            // re-enabled.
            Interactable = false;
            loading.SetActive(false);
            result.SetActive(true);
            resultOkButton.interactable = true;
        }

        public void Accepted()
        {
            onAccepted.Invoke();
        }

        public void ResultOk()
        {
            onResultOk.Invoke();
        }

        public void Rejected()
        {
            onRejected.Invoke();
        }

        public void DisableScreenClick()
        {
            screenClickDisabled = true;
        }

        /// <summary>
        /// A click on the surrounding screen counts as Cancel until DisableScreenClick is called.
        /// Nothing here clears the flag again.
        /// </summary>
        public void ScreenPointed()
        {
            if (!screenClickDisabled)
            {
                Rejected();
            }
        }
    }
}
