/*
 * Fills the about dialog's title with the product name plus " (Bundle)" and its message with the
 * company name and version.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SELLEREN.VrmCC.Ui
{
    public class AboutDialog : MonoBehaviour
    {
        [SerializeField] Text title;
        [SerializeField] Text message;

        void Start(){
            title.text = Application.productName + " (Bundle)";
            message.text = Application.companyName + "\nver " + Application.version;
        }

    }
}
