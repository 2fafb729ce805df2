/*
 * Toggles the menu or info panel when a toolbar button is clicked, choosing by the button's
 * GameObject name; Enable gates both the handler and every button's interactable state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SELLEREN.VrmCC.Ui
{
	public class ToolBar : MonoBehaviour
	{
		[SerializeField]
		ToolButton[] buttons;

		[SerializeField]
		MenuPanel menuPanel = null;

		[SerializeField]
		InfoPanel infoPanel = null;

		void Start()
		{
			foreach (var b in buttons)
			{
				// The name is read once here, so renaming a button later does not change what its
				// listener passes.
				var btnName = b.name;
				b.onClick.AddListener(() =>
				{
					OnButtonClicked(btnName);
				});
			}
		}

		void OnButtonClicked(string btnName)
		{
			if (!_enable)
			{
				return;
			}

			// Any other button name is ignored.
			switch (btnName)
			{
				case "MenuButton":
					menuPanel.ShowPanel(!menuPanel.IsActive);
					break;
				case "InfoButton":
					infoPanel.ShowPanel(!infoPanel.IsActive);
					break;
			}
		}

		bool _enable = true;
		public void Enable(bool value)
		{
			_enable = value;
			foreach (var b in buttons)
			{
				b.interactable = value;
			}
		}
	}
}
