using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SELLEREN.VrmCC.Ui
{
    /// <summary>
    /// One model in the list: its thumbnail image (or a no-thumbnail or error mark) and a frame
    /// shown while it is the selected model. Clicking it raises onSelect.
    /// </summary>
    public class Thumbnail : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private Image image;
        [SerializeField] private GameObject noThumbnail;
        [SerializeField] private GameObject error;
        [SerializeField] private GameObject selectedFrame;

        public UnityEvent onSelect = new UnityEvent();

        /// <summary>
        /// MD5 hash of the model file this thumbnail stands for.
        /// </summary>
        public string Hash { get; set; }

        private void Awake()
            => button.onClick.AddListener(() => onSelect.Invoke());

        /// <summary>
        /// The texture stays the caller's; only the sprite made from it is owned here.
        /// </summary>
        public void SetTexture(Texture2D texture)
        {
            ClearSprite();
            image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            image.color = new Color(1, 1, 1, 1);
            image.gameObject.SetActive(true);
            noThumbnail.SetActive(false);
        }

        public void NoThumbnail()
        {
            ClearSprite();
            image.gameObject.SetActive(false);
            noThumbnail.SetActive(true);
        }

        public void Error()
        {
            image.gameObject.SetActive(false);
            noThumbnail.SetActive(false);
            error.SetActive(true);
        }

        /// <summary>
        /// Shows or hides the selection frame.
        /// </summary>
        public void Activate(bool value)
            => selectedFrame.SetActive(value);

        private void ClearSprite()
        {
            if (image.sprite != null)
            {
                Destroy(image.sprite);
                image.sprite = null;
            }
        }

        private void OnDestroy()
        {
            if (image != null)
            {
                ClearSprite();
            }
        }
    }
}
