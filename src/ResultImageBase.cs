/*
 * Shows a texture on this GameObject's Image, hides or shows it through alpha, and swaps the
 * sprite when a new texture arrives.
 */
using UnityEngine;
using UnityEngine.UI;
namespace SELLEREN.VrmCC
{
    public class ResultImageBase : MonoBehaviour
    {

        protected Image _image;

        // Start is called before the first frame update
        void Start()
        {
            // Visible, Invisible and UpdateTexture all rely on this being set in Start first.
            _image = GetComponent<Image>();
        }

        public void Visible()
        {
            // A white tint leaves the sprite's colours as they are, so only alpha changes.
            _image.color = new Color(1, 1, 1, 1);
        }

        public void Invisible()
        {
            _image.color = new Color(1,1,1,0);
        }

        public void UpdateTexture(Texture2D texture)
        {
            // A null texture leaves the current sprite in place.
            if(texture != null)
            {
                if( _image.sprite != null ) 
                {
                    // Only the old sprite is destroyed; its texture is left alone.
                    Destroy(_image.sprite);
                }

                // The sprite covers the whole texture, with its pivot at the bottom-left corner.
                _image.sprite = Sprite.Create(
                    texture, new Rect(0, 0, texture.width, texture.height),
                    Vector2.zero);
            }
        }
    }
}
