/*
 * Picks a localized text file from the system language at startup, asks LocalizationManager to
 * load it, then yields one frame at a time until it reports ready; the negative execution order
 * runs this Start ahead of default-ordered scripts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SELLEREN.VrmCC.Localization
{
	[DefaultExecutionOrder(-1)]
	public class LocalizationManagerStarter : MonoBehaviour
	{
		IEnumerator Start()
		{
			var sysLanguage = Application.systemLanguage;
			var fileName = "";
			if (sysLanguage == SystemLanguage.Japanese)
			{
				fileName = "localizedText_ja.json";
			}
			else if (sysLanguage == SystemLanguage.ChineseSimplified)
			{
				fileName = "localizedText_zh.json";
			}
			else
			{
				// Every language other than Japanese and Simplified Chinese falls back to English.
				fileName = "localizedText_en.json";
			}

			LocalizationManager.instance.LoadLocalizedText(fileName);
			while (!LocalizationManager.instance.GetIsReady())
			{
				yield return null;
			}
		}
	}
}
