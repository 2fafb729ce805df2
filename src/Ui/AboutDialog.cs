using UnityEngine;
using UnityEngine.UI;

namespace SELLEREN.VrmCC.Ui
{
    public class AboutDialog : MonoBehaviour
    {
        [SerializeField] Text title;
        [SerializeField] Text message;

        /// <summary>
        /// Title is the product name plus " (Bundle)". The message holds the company name and, on a
        /// second line, the version.
        /// </summary>
        void Start(){
            string p = Application.productName;
            p += " (Bundle)";
            title.text = p;
            message.text = Application.companyName + "\nver " + Application.version;
        }

    }
}
