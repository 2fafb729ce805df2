/*
 * Lists VRM models from a local database, rebuilds that database from .vrm files on disk, imports
 * a chosen file, and records the selected model before moving to the next scene. UpdateScene polls
 * every frame: once the data manager reports ready, it checks the database once, rebuilds it if it
 * is empty, and builds the list whenever it is marked stale. A rebuild clears the database and
 * reads StreamingAssets/VRM as group 0 and persistentDataPath/VRM as group 1. Each file is read,
 * hashed and parsed by LoadGltfData, then stored by InsertMeta, and the list is rebuilt at the
 * end. The two list flags are shared by the coroutines and the polling loop so that no second
 * build starts while one is running. Controls are disabled during each operation and re-enabled on
 * completion or on each early exit of an import.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UniGLTF;
using VRM;
using SELLEREN.VrmCC.Data;
using SELLEREN.VrmCC.Data.DataModel;
using SELLEREN.VrmCC.Ui;
using SFB;

namespace SELLEREN.VrmCC
{
	public class ListScene : SceneBase
	{
		[SerializeField] private ToolBar toolBar;
		[SerializeField] private ModelInfo modelInfo;
		[SerializeField] private ListPanel listPanel;

		/// <summary>
		/// Latches true once the data manager is ready and is never reset here.
		/// </summary>
		private bool _isDatabaseReady = false;
		private bool _isListUpdating = false;
		private bool _isListUpdated = false;
		/// <summary>
		/// Means validation has run, not that it passed; it is set before the check so the check,
		/// and any rebuild it starts, happens only once.
		/// </summary>
		private bool _isDatabaseValid = false;

		protected override void StartScene()
		{
			base.StartScene();

			listPanel.DataManager = dataManager;
			// A tab change only marks the list stale; UpdateScene rebuilds it on a later frame
			// when no build is running.
			listPanel.onTabChanged.AddListener(() => { _isListUpdated = false; });
			listPanel.onReload.AddListener(RefreshDatabase);
			listPanel.onSelect.AddListener(ModelSelected);
			listPanel.onImport.AddListener(ImportVrm);
		}

		protected override void UpdateScene()
		{
			base.UpdateScene();

			if (!_isDatabaseReady && dataManager.IsDatabaseReady)
				_isDatabaseReady = true;

			if (!_isDatabaseValid && _isDatabaseReady)
			{
				_isDatabaseValid = true;
				// RefreshDatabase sets _isListUpdating, so the check below skips building a list
				// until the rebuild chains into UpdateVrmItems.
				if (!DatabaseValidation())
					RefreshDatabase();
			}

			if (!_isListUpdated && !_isListUpdating && _isDatabaseReady && _isDatabaseValid)
				UpdateVrmItems();
		}

		protected override void NextScene()
		{
			base.NextScene();
			ChangeScene("ModelScene");
		}

	//*********************************************************
	// AllInteractable
	//*********************************************************
		protected override void AllInteractableDisable()
		{
			base.AllInteractableDisable();
			toolBar.Enable(false);
			listPanel.Enable(false);
		}

		protected override void AllInteractableEnable()
		{
			base.AllInteractableEnable();
			toolBar.Enable(true);
			listPanel.Enable(true);
		}

	//*********************************************************
	// CreateVrmList
	//*********************************************************
		public override void UpdateVrmItems()
		{
			base.UpdateVrmItems();

			_isListUpdating = true;
			_isListUpdated = false;

			AllInteractableDisable();
			// The tab index doubles as the group number given to SelectVrm.
			switch (listPanel.SelectedTab)
			{
				case 0:
					StartCoroutine(UpdateVrmList(0, UpdateVrmListComplete));
					break;
				case 1:
					StartCoroutine(UpdateVrmList(1, UpdateVrmListComplete));
					break;
			}
		}

		private IEnumerator UpdateVrmList(int group, Action complete)
		{
			listPanel.DeleteAll();
			dataManager.ClearVrmList();

			// Waiting one frame lets the emptied panel show before rows are added.
			yield return null;

			var vrmData = dataManager.SelectVrm(group);
			foreach (var data in vrmData)
			{
				var vrmItem = new VrmItem();

				dataManager.AddItem(vrmItem);

				vrmItem.SetMD5(data.Hash);
				vrmItem.Valid = true;
				vrmItem.Path = data.Path;
				vrmItem.Title = data.Title;
				vrmItem.Version = data.Version;
				vrmItem.Author = data.Author;
				vrmItem.Contact = data.Contact;
				vrmItem.Reference = data.Reference;
				vrmItem.Range = data.Range;
				// A stored 1 becomes Allow and any other value becomes Disallow.
				vrmItem.Violent = data.Violent == 1 ? UssageLicense.Allow : UssageLicense.Disallow;
				vrmItem.Sexual = data.Sexual == 1 ? UssageLicense.Allow : UssageLicense.Disallow;
				vrmItem.Commercial = data.Commercial == 1 ? UssageLicense.Allow : UssageLicense.Disallow;
				vrmItem.Other = data.Other;
				vrmItem.Type = data.Type;
				vrmItem.Detail = data.Detail;
				if (data.Thumb == null)
				{
					vrmItem.Thumb = null;
				}
				else
				{
					// LoadImage replaces this placeholder size with the decoded PNG's own size.
					vrmItem.Thumb = new Texture2D(200, 200, TextureFormat.ARGB32, false);
					vrmItem.Thumb.LoadImage(data.Thumb);
				}

				// Adding one item per frame keeps a long list from stalling a single frame.
				yield return null;
			}

			complete();
		}

		private void UpdateVrmListComplete()
		{
			_isListUpdating = false;
			_isListUpdated = true;

			listPanel.RefreshContents();

			// After a rebuild, this restores the frame, the meta panel and the Next button for a
			// model already chosen as the project model.
			if (dataManager.IsSetModel && dataManager.ProjectModel() != null)
			{
				modelInfo.UpdateMeta(dataManager.ProjectModel());
				listPanel.SetFrame(dataManager.ProjectModelHash());
				navBar.CanNext = true;
			}

			AllInteractableEnable();
		}

	//*********************************************************
	// ReloadFile
	//*********************************************************
		private void RefreshDatabase()
		{
			_isListUpdating = true;
			_isListUpdated = false;

			AllInteractableDisable();
			dataManager.ClearDatabase();

			// Once every file has been read, ReloadFile calls UpdateVrmItems, which builds the
			// list and re-enables controls.
			StartCoroutine(ReloadFile(UpdateVrmItems));
		}

		private IEnumerator ReloadFile(Action complete)
		{
			// From Assets/StreamingAssets
			var path = Path.Combine(Application.streamingAssetsPath, "VRM");
			if (Directory.Exists(path))
			{
				// Files are processed one at a time. A file that cannot be read or parsed is
				// skipped because its callback never runs, and InsertMeta's result is ignored
				// here.
				foreach (var file in Directory.GetFiles(path, "*.vrm"))
				{
					yield return StartCoroutine(LoadGltfData(file,
						(data) => { InsertMeta(file, 0, data); }
					));
				}
			}

			// From persistentDataPath
			path = Path.Combine(Application.persistentDataPath, "VRM");
			if (Directory.Exists(path))
			{
				foreach (var file in Directory.GetFiles(path, "*.vrm"))
				{
					yield return StartCoroutine(LoadGltfData(file,
						(data) => { InsertMeta(file, 1, data); }
					));
				}
			}

			complete();
		}

		/// <summary>
		/// The callback receives the lowercase hex MD5 of the file and the parsed glTF. For hash
		/// bytes AB 01, BitConverter gives "AB-01", which becomes "ab01"; a full 16-byte hash gives
		/// 32 characters.
		/// </summary>
		private IEnumerator LoadGltfData(string path, Action<(String, GltfData)> complete)
		{
			byte[] bytes;

			try
			{
				bytes = File.ReadAllBytes(path);
			}
			catch (Exception e)
			{
				Console.WriteLine($"File not found: {path}");
				Console.WriteLine(e);
				// Leaving without calling complete is how failure reaches the caller: its
				// variables keep their defaults.
				yield break;
			}

			var hash = new MD5CryptoServiceProvider().ComputeHash(bytes);
			var returnValue = (BitConverter.ToString(hash).ToLower().Replace("-", ""), (GltfData)null);
			try
			{
				returnValue.Item2 = new GlbLowLevelParser(path, bytes).Parse();
			}
			catch (Exception e)
			{
				Console.WriteLine($"Gltf parse error: {path}");
				Console.WriteLine(e);
				yield break;
			}

			yield return null;

			complete(returnValue);
		}

		/// <summary>
		/// This takes ownership of data. It destroys the source thumbnail and disposes the context
		/// and the parsed glTF, so callers must not use data afterwards. It returns false, storing
		/// nothing, when the file holds no readable VRM meta.
		/// </summary>
		private bool InsertMeta(string file, int group, (String, GltfData) data)
		{
			// This starts as null so the catch can dispose it only if its constructor got that
			// far.
			VRMImporterContext context = null;
			VRMMetaObject meta;
			try
			{
				// Glb-VRM
				var vrmData = new VRMData(data.Item2);
				context = new VRMImporterContext(vrmData);
				meta = context.ReadMeta(false);
			}
			catch (Exception e)
			{
				Console.WriteLine($"Vrm parse error: {file}");
				Console.WriteLine(e);
				context?.Dispose();
				data.Item2.Dispose();
				return false;
			}

			var vrmMeta = new VrmCCMeta();
			vrmMeta.Hash = data.Item1;
			vrmMeta.Valid = true;
			vrmMeta.Group = group;
			vrmMeta.Path = file;
			vrmMeta.Title = meta.Title;
			vrmMeta.Version = meta.Version;
			vrmMeta.Author = meta.Author;
			vrmMeta.Contact = meta.ContactInformation;
			vrmMeta.Reference = meta.Reference;
			// The AllowedUser and LicenseType enums are stored by name, and the usage enums as
			// ints.
			vrmMeta.Range = meta.AllowedUser.ToString();
			vrmMeta.Violent = (int)meta.ViolentUssage;
			vrmMeta.Sexual = (int)meta.SexualUssage;
			vrmMeta.Commercial = (int)meta.CommercialUssage;
			vrmMeta.Other = meta.OtherPermissionUrl;
			vrmMeta.Type = meta.LicenseType.ToString();
			vrmMeta.Detail = meta.OtherLicenseUrl;

			Texture2D texture = null;
			if (meta.Thumbnail == null)
			{
				vrmMeta.Thumb = null;
			}
			else
			{
				// The resized copy gets mipmaps only when the source thumbnail has them.
				texture = new Texture2D(200, 200, TextureFormat.ARGB32,
					meta.Thumbnail.mipmapCount > 1);
				TextureResizer(meta.Thumbnail, texture, 200, 200);
				// The database keeps PNG bytes, which UpdateVrmList decodes again with LoadImage.
				vrmMeta.Thumb = texture.EncodeToPNG();
				Destroy(meta.Thumbnail);
			}

			// A file imported under a name already in use replaces the file there, so the record of
			// the replaced file goes first.
			dataManager.DeleteVrm(file);
			dataManager.InsertVrm(vrmMeta);

			// The resized texture was only needed for encoding, so it is freed after the row is
			// stored.
			if (texture != null)
				Destroy(texture);

			context.Dispose();
			data.Item2.Dispose();
			return true;
		}

		// Database integrity check
		private bool DatabaseValidation()
		{
			// The only check is that at least one row exists; an empty database triggers one full
			// rebuild.
			return dataManager.CountVrm() > 0;
		}

	//*********************************************************
	// Import
	//*********************************************************
		private void ImportVrm()
		{
			AllInteractableDisable();

			// The panel allows a single .vrm file and starts in Documents. A cancel can give an
			// empty array or an empty path, and both cases are handled below.
			var paths = StandaloneFileBrowser.OpenFilePanel(
				"", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "vrm", false);

			if (paths.Length < 1)
			{
				AllInteractableEnable();
				return;
			}

			if (string.IsNullOrEmpty(paths[0]))
			{
				AllInteractableEnable();
				return;
			}

			var directoryPath = Path.Combine(Application.persistentDataPath, "VRM");
			if (!Directory.Exists(directoryPath))
				Directory.CreateDirectory(directoryPath);

			// {app id}/VRM/***.vrm
			var destPath = Path.Combine(directoryPath, Path.GetFileName(paths[0]));

			// The source path is hashed and parsed, but the record stores the destination path.
			StartCoroutine(AddVrmFile(paths[0], destPath, UpdateVrmItems));
		}

		private IEnumerator AddVrmFile(string path, string destPath, Action complete)
		{
			(string, GltfData) data = (null, null);

			yield return StartCoroutine(LoadGltfData(path, (d) => { data = d; }));

			// Item1 is set only when LoadGltfData's callback ran, which happens only after a
			// successful parse.
			if (data.Item1 != null && data.Item2 != null)
			{
				// A file whose hash already exists in group 1 is dropped without copying.
				if (dataManager.HasVrm(1, data.Item1))
				{
					data.Item2.Dispose();
					AllInteractableEnable();
					yield break;
				}

				// InsertMeta disposes the parsed data on both outcomes, so no disposal is needed
				// here.
				if (!InsertMeta(destPath, 1, data))
				{
					AllInteractableEnable();
					yield break;
				}
			}
			else
			{
				if (data.Item2 != null) data.Item2.Dispose();

				Console.WriteLine($"Parse error: {path}");
				AllInteractableEnable();
				yield break;
			}

			try
			{
				// The record is written before the copy; an existing file at the destination is
				// overwritten.
				File.Copy(path, destPath, true);
			}
			catch (Exception e)
			{
				Console.WriteLine($"Import error: {path}");
				Console.WriteLine(e);
				// The file did not arrive, so its record goes too.
				dataManager.DeleteVrm(destPath);
				AllInteractableEnable();
				yield break;
			}

			yield return null;

			// complete is UpdateVrmItems, which rebuilds the list with the new row and re-enables
			// controls.
			complete();
		}

	//*********************************************************
	// Select
	//*********************************************************
		public void ModelSelected(string hash)
		{
			// A null hash means the selection was cleared, so Next is blocked.
			if (hash == null)
			{
				modelInfo.ClearMeta();
				navBar.CanNext = false;
				return;
			}

			dataManager.ModelSelect(hash);

			modelInfo.UpdateMeta(dataManager.ItemAt(hash));
			listPanel.SetFrame(hash);
			navBar.CanNext = true;
		}

	//*********************************************************
	// Scene switching
	//*********************************************************
		public override void ChangeScene(string scene)
		{
			// No project yet
			if (dataManager.ProjectModelHash() == null)
			{
				dataManager.UpdateProjectModel();
				base.ChangeScene(scene);
			}
			else
			{
				// Confirmation only when the model changes
				if (dataManager.ProjectModelHash() != dataManager.SelectedModelHash())
				{
					ShowDialog(
						"DIALOG_TITLE_MODEL_CHANGE",
						"DIALOG_MESSAGE_MODEL_CHANGE",
						() => { dataManager.UpdateProjectModel(); base.ChangeScene(scene); }
					);
				}
				else
				{
					base.ChangeScene(scene);
				}
			}
		}

	//*********************************************************
	// Texture
	//*********************************************************
		void TextureResizer(Texture2D src, Texture2D dst, int width, int height)
		{
			// RenderTexture.active is set so that ReadPixels reads from rt; Blit scales src to
			// rt's size.
			var rt = new RenderTexture(width, height, 0);
			RenderTexture.active = rt;

			Graphics.Blit(src, rt);
			// This copies width×height pixels from the origin, so dst must be at least that large.
			dst.ReadPixels(new Rect(0, 0, width, height), 0, 0);
			dst.Apply();

			RenderTexture.active = null;
			// Clearing the active target before destroying rt leaves no reference to a freed
			// render texture.
			Destroy(rt);
		}
	}
}
