/*
 * A menu that either opens a help page in the browser or shows the about dialog, then hides itself
 * after any item is chosen.
 */
using UnityEngine;

namespace SELLEREN.VrmCC.Ui
{

public class InfoPanel : MenuBase
{
    [SerializeField]
    Dialog aboutDialog;

    protected override void Init() {
        base.Init();

        // Accepting the about dialog only closes it.
        aboutDialog.onAccepted.AddListener(() => {
            aboutDialog.Hide();
        });
    }

    protected override void OnMenuTriggered(MenuItem item) {
        switch(item.name) {
        case "InfoHelp":
        {
            string url;
            // The help page follows the system language: Japanese, Simplified Chinese, or English
            // for every other language.
            switch(Application.systemLanguage)
            {
            case SystemLanguage.Japanese:
                url = "https://support.product.example/hc/ja/articles/12358083816857";
                break;

            case SystemLanguage.ChineseSimplified:
                url = "https://support.product.example/hc/zh-cn/articles/12358083816857";
                break;

            default:
                url = "https://support.product.example/hc/en-us/articles/12358083816857";
                break;
            }
            Application.OpenURL(new System.Uri(url).AbsoluteUri);
            break;
        }

        case "InfoAbout":
            aboutDialog.Show();
            break;
        }

        // The panel is deactivated for every item, including names that match no case.
        gameObject.SetActive(false);
    }
}

}
