using UnityEngine;
using UnityEngine.UI;

namespace SELLEREN.VrmCC.Ui
{
    /// <summary>
    /// One cell of the Timeline: the frame's rendered image, its in-use check, the start-frame
    /// mark and the selection mark. The Timeline copies it once per frame and wires its controls.
    /// </summary>
    public class TimelineFrame : MonoBehaviour
    {
        [SerializeField] private Button select;
        [SerializeField] private Image image;
        [SerializeField] private Toggle check;
        [SerializeField] private GameObject startMark;
        [SerializeField] private GameObject selectedMark;
        [SerializeField] private Text number;

        private Texture2D _texture;

        public Button Select => select;
        public Toggle Check => check;

        /// <summary>
        /// Frames are numbered from 1 on screen, as in FrameStatus.
        /// </summary>
        public void SetNumber(int value)
        {
            name = "Frame" + value;
            check.name = "FrameCheck" + value;
            if (number)
            {
                number.text = value.ToString();
            }
        }

        /// <summary>
        /// Keeps the image's height and sets its width from the frame aspect (width / height).
        /// </summary>
        public void SetAspect(float aspect)
        {
            var rt = image.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(rt.sizeDelta.y * aspect, rt.sizeDelta.y);
        }

        /// <summary>
        /// The texture stays the Timeline's; only the sprite made from it is owned here, and it is
        /// remade only when another texture comes.
        /// </summary>
        public void Show(Texture2D texture)
        {
            if (texture == _texture && image.sprite != null)
            {
                return;
            }

            ClearSprite();
            _texture = texture;
            image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            image.color = new Color(1, 1, 1, 1);
        }

        public void SetInUse(bool value)
            => check.SetIsOnWithoutNotify(value);

        public void SetStart(bool value)
            => startMark.SetActive(value);

        public void SetSelected(bool value)
            => selectedMark.SetActive(value);

        public void Enable(bool value)
        {
            select.interactable = value;
            check.interactable = value;
        }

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
