/*
 * A button whose first child Text shows a string and, only when that string is an http or https
 * URL, highlights on hover and opens it on click. The Text setter resets the colour and recomputes
 * the URL flag, and Interactable keeps the text alpha in step with the button state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Text.RegularExpressions;

namespace SELLEREN.VrmCC.Ui
{
	public class UrlItem : Button
	{
		readonly Color _defaultTextColor = new Color(0.7686f, 0.7686f, 0.7686f, 1f);
		readonly Color _hoverTextColor = new Color(1f, 1f, 1f, 1f);

		Text _text;
		bool _isUrl = false;
		public string Text
		{
			get => _text.text;
			set
			{
				if (_text == null)
				{
					return;
				}

				// The colour is reset, but its alpha still follows interactable.
				var c = _defaultTextColor;
				c.a = interactable ? Style.TextEnableAlpha : Style.TextDisableAlpha;
				_text.color = c;

				if (!string.IsNullOrEmpty(value))
				{
					_text.text = value;
					_isUrl = Regex.IsMatch(value, @"^https?:\/\/[\w!?/+\-_~;.,*&@#$%()'[\]]+$");
				}
				else
				{
					_text.text = "";
					_isUrl = false;
				}
			}
		}

		void Start()
		{
			// Text assigned before Start is dropped, since the setter returns while _text is null.
			_text = transform.GetChild(0).GetComponent<Text>();
		}

		public bool Interactable
		{
			get => interactable;
			set
			{
				interactable = value;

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
			// Hover highlights only when the item is interactable and its text passed the URL
			// pattern.
			if (Interactable && _isUrl)
			{
				if (_text)
				{
					_text.color = _hoverTextColor;
				}
			}
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			base.OnPointerExit(eventData);
			if (Interactable && _isUrl)
			{
				if (_text)
				{
					_text.color = _defaultTextColor;
				}
			}
		}

		public override void OnPointerClick(PointerEventData eventData)
		{
			base.OnPointerClick(eventData);
			if (Interactable && _isUrl)
			{
				// Opens the displayed text, which matched the URL pattern when it was set.
				Application.OpenURL(Text);
			}
		}
	}
}
