using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SELLEREN.VrmCC.Localization
{
	/// <summary>
	/// Holds the localized texts of one language, read from a StreamingAssets JSON file of
	/// LocalizationData. The first instance is kept as the shared one; later ones destroy
	/// themselves.
	/// </summary>
	public class LocalizationManager : MonoBehaviour
	{
		public static LocalizationManager instance;

		private Dictionary<string, string> _localizedText = new Dictionary<string, string>();
		private bool _isReady;

		private void Awake()
		{
			if (instance == null)
			{
				instance = this;
			}
			else if (instance != this)
			{
				Destroy(gameObject);
			}
		}

		private void OnDestroy()
		{
			if (instance == this)
			{
				instance = null;
			}
		}

		/// <summary>
		/// A missing or unreadable file leaves the table empty but still marks it ready, so
		/// whoever waits on GetIsReady goes on and shows the keys.
		/// </summary>
		public void LoadLocalizedText(string fileName)
		{
			_isReady = false;
			_localizedText = new Dictionary<string, string>();

			var path = Path.Combine(Application.streamingAssetsPath, fileName);
			try
			{
				var data = JsonUtility.FromJson<LocalizationData>(File.ReadAllText(path));
				if (data != null && data.items != null)
				{
					foreach (var item in data.items)
					{
						_localizedText[item.key] = item.value ?? "";
					}
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("Localized text load failed: " + path);
				Console.WriteLine(e.Message);
			}

			_isReady = true;
		}

		public bool GetIsReady()
			=> _isReady;

		/// <summary>
		/// An unknown key comes back as itself, so a missing text shows up on screen.
		/// </summary>
		public string GetLocalizedValue(string key)
			=> key != null && _localizedText.TryGetValue(key, out var value) ? value : key;
	}
}
