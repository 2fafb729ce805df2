/*
 * A Button subclass adding no behaviour, letting ToolBar hold its buttons by type.
 */
using UnityEngine.UI;

namespace SELLEREN.VrmCC.Ui
{
	public class ToolButton : Button
	{
	}
}
