/*
 * A Button subclass for menu entries that changes the alpha of its label's Text with the
 * interactable state and recolors the label on hover. Start caches the first child's Text and then
 * asks the enclosing MenuBase to validate this item, so its state is set before the menu is first
 * shown.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace SELLEREN.VrmCC.Ui
{
    public class MenuItem : Button
    {
        /// <summary>
        /// The rest color is light grey and the hover color is white; both are fully opaque.
        /// </summary>
        readonly Color _defaultTextColor = new Color(0.7686f, 0.7686f, 0.7686f, 1.0f);
        readonly Color _hoverTextColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);

        Text _text;
        void Start()
        {
            // The label must be the first child; GetChild(0) throws if there are no children.
            _text = transform.GetChild(0).GetComponent<Text>();

            if (gameObject.transform.parent != null &&
                GetComponentInParent<MenuBase>() != null)
            {
                GetComponentInParent<MenuBase>().MenuItemValidate(this);
            }
        }

        public bool Interactable
        {
            get => interactable;
            set
            {
                interactable = value;
                // Before Start caches _text, only the button state changes; the MenuItemValidate
                // call from Start can then apply the alpha.
                if (_text)
                {
                    var c = _text.color;
                    c.a = value ? Style.TextEnableAlpha : Style.TextDisableAlpha;
                    _text.color = c;
                }
            }
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            if (Interactable)
            {
                if (_text)
                {
                    // The hover color replaces the whole color, including alpha, so the label
                    // becomes fully opaque.
                    _text.color = _hoverTextColor;
                }
            }
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            if (Interactable)
            {
                if (_text)
                {
                    // On exit, the full default color (alpha 1) is written, which replaces the
                    // alpha from Style until Interactable is set again.
                    _text.color = _defaultTextColor;
                }
            }
        }
    }
}
