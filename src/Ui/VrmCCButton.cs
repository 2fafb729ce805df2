/*
 * A Button that fades the label in its first child Text when not interactable, checked at Start
 * and again whenever Interactable is set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SELLEREN.VrmCC.Ui
{
	public class VrmCCButton : Button
	{
		Text _text;

		void Start()
		{
			_text = transform.GetChild(0).GetComponent<Text>();
			if (_text)
			{
				if (!Interactable)
				{
					var c = _text.color;
					c.a = 0.5f;
					_text.color = c;
				}
			}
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
	}
}
