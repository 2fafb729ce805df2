/*
 * Serializable key/value pairs of localized strings, held in an array by one container.
 */
using System;

namespace SELLEREN.VrmCC.Localization
{
	[Serializable]
	public class LocalizationData
	{
		public LocalizationItem[] items;
	}

	[Serializable]
	public class LocalizationItem
	{
		public string key;
		public string value;
	}
}
