/*
 * Shows a VRM model's metadata in a tab. The text components are grouped in a nested serializable
 * TextFields class, and the MonoBehaviour forwards Start, UpdateMeta and ClearMeta to it.
 * TextFields is not a MonoBehaviour, so its Start runs only because ModelInfo.Start calls it,
 * which clears every field before the first UpdateMeta. UpdateMeta copies the string metadata
 * across as is, and turns each of the three usage-license flags into one of two TextUnicode
 * glyphs.
 */
using UnityEngine;
using UnityEngine.UI;
using SELLEREN.VrmCC.Data;

namespace SELLEREN.VrmCC.Ui
{
    /// <summary>
    /// モデル情報タブ
    /// </summary>
    public class ModelInfo : MonoBehaviour
    {
        /// <summary>
        /// Marking the class serializable lets the inspector show these fields nested under the
        /// texts field, grouped by the Header labels.
        /// </summary>
        [System.Serializable]
        private class TextFields
        {
            [Header("Info")]
            [SerializeField] private Text modelInfoTitle;
            [SerializeField] private Text modelInfoVersion;
            [SerializeField] private Text modelInfoAuthor;
            /// <summary>
            /// UrlItem fields are set through their Text property, not through a Text component's
            /// text.
            /// </summary>
            [SerializeField] private UrlItem modelInfoContact;
            [SerializeField] private Text modelInfoReference;
            [Header("CharacterPermission")]
            [SerializeField] private Text modelInfoRange;
            [SerializeField] private TextUnicode modelInfoViolent;
            [SerializeField] private TextUnicode modelInfoSexual;
            [SerializeField] private TextUnicode modelInfoCommercial;
            [SerializeField] private UrlItem modelInfoOther;
            [Header("DistributionLicense")]
            [SerializeField] private Text modelInfoType;
            [SerializeField] private UrlItem modelInfoDetail;

            /// <summary>
            /// 開始処理
            /// </summary>
            public void Start()
                => ClearMeta();

            /// <summary>
            /// 表示をクリアする
            /// </summary>
            public void ClearMeta()
            {
                modelInfoTitle.text = "";
                modelInfoVersion.text = "";
                modelInfoAuthor.text = "";
                modelInfoContact.Text = "";
                modelInfoReference.text = "";
                modelInfoRange.text = "";
                modelInfoViolent.text = "";
                modelInfoSexual.text = "";
                modelInfoCommercial.text = "";
                modelInfoOther.Text = "";
                modelInfoType.text = "";
                modelInfoDetail.Text = "";
            }

            /// <summary>
            /// メタ情報を設定する
            /// </summary>
            public void UpdateMeta(VrmItem item)
            {
                modelInfoTitle.text = item.Title;
                modelInfoVersion.text = item.Version;
                modelInfoAuthor.text = item.Author;
                modelInfoContact.Text = item.Contact;
                modelInfoReference.text = item.Reference;
                modelInfoRange.text = item.Range;
                // Only UssageLicense.Allow picks the first glyph; every other value picks the
                // second.
                modelInfoViolent.text = item.Violent == VRM.UssageLicense.Allow ? "\uE86C" : "\uE14B";
                modelInfoSexual.text = item.Sexual == VRM.UssageLicense.Allow ? "\uE86C" : "\uE14B";
                modelInfoCommercial.text = item.Commercial == VRM.UssageLicense.Allow ? "\uE86C" : "\uE14B";
                modelInfoOther.Text = item.Other;
                modelInfoType.text = item.Type;
                modelInfoDetail.Text = item.Detail;
            }
        }

        /// <summary>
        /// Unity creates and fills this field from serialized data, so no code constructs it.
        /// </summary>
        [SerializeField] private TextFields texts;

        void Start()
            => texts.Start();

        /// <summary>
        /// メタ情報を設定する
        /// </summary>
        public void UpdateMeta(VrmItem item)
            => texts.UpdateMeta(item);

        /// <summary>
        /// 設定をクリアする
        /// </summary>
        public void ClearMeta()
            => texts.ClearMeta();
    }
}
