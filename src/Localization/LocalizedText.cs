using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SELLEREN.VrmCC.Localization
{
	/// <summary>
	/// Shows the localized value of its key in the Text on the same object. While the texts are
	/// still loading, it waits and shows the value once they are ready.
	/// </summary>
	public class LocalizedText : MonoBehaviour
	{
		[SerializeField] private string key;

		private static bool IsReady
			=> LocalizationManager.instance != null && LocalizationManager.instance.GetIsReady();

		private void OnEnable()
			=> Refresh();

		public void SetKey(string key)
		{
			this.key = key;
			// An inactive object is refreshed by OnEnable when it is shown.
			if (gameObject.activeInHierarchy)
			{
				Refresh();
			}
		}

		private void Refresh()
		{
			if (string.IsNullOrEmpty(key))
			{
				return;
			}

			if (IsReady)
			{
				Show();
			}
			else
			{
				StartCoroutine(ShowWhenReady());
			}
		}

		private IEnumerator ShowWhenReady()
		{
			while (!IsReady)
			{
				yield return null;
			}
			Show();
		}

		private void Show()
			=> GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue(key);
	}
}
