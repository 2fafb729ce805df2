/*
 * While the pointer is over this object, the assigned status bar shows the tip for toolTipKey, and
 * the tip is cleared on exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace SELLEREN.VrmCC.Ui
{
	public class ToolTipProvider : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField]
		StatusBar statusBar = null;

		[SerializeField]
		string toolTipKey = null;

		public void OnPointerEnter(PointerEventData eventData)
		{
			if (!string.IsNullOrEmpty(toolTipKey) && statusBar != null)
			{
				statusBar.PutTip(toolTipKey);
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			// Exit clears without checking toolTipKey.
			if (statusBar != null)
			{
				statusBar.ClearTip();
			}
		}
	}
}
