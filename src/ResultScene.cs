/*
 * Drives the result screen that previews a loaded VRM model's rendered sprite sheets and writes
 * them out as PNG files. StartScene picks the project model or a bundled default and loads it
 * asynchronously, then OnModelLoaded renders the four walk directions. Further renders run on
 * demand through ReRendering when a dropdown changes, and each ends in RenderingComplete, which
 * composites textures and sets the _isRendered and _isComposited flags. UpdateScene polls those
 * flags to lay out the preview once per render, animate it from keyboard input through
 * CharacterBehavior, and keep the export button enabled only while its conditions hold. Exports go
 * through AllRendering, which renders what is missing, composites, and then lets Export write one
 * PNG per motion, checking a dialog-driven cancel flag between stages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SFB;
using UnityEngine;
using VRM;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SELLEREN.VrmCC.Data;
using SELLEREN.VrmCC.Ui;

namespace SELLEREN.VrmCC
{
    /// <summary>
    /// ResultSceneの制御クラス
    /// </summary>
    public class ResultScene : SceneBase
    {
        /// <summary>
        /// キャラクターサイズの初期値
        /// </summary>
        public static float PreviewSize = 896;

        /// <summary>
        /// Walk directions as stored in _directionByKey. The non-negative values double as indexes
        /// into _speedX, _speedY and Animations.Motions, so their order must match those arrays.
        /// </summary>
        private enum WalkDirection
        {
            /// <summary>
            /// Stop is -1 so it can sit in _directionByKey next to the real directions; it is never
            /// used as an array index.
            /// </summary>
            Stop = -1,
            Down,
            Up,
            Left,
            Right
        }

        /// <summary>
        /// ツールバーの制御クラス
        /// </summary>
        [SerializeField] private ToolBar toolBar = default;
        /// <summary>
        /// キャラクター表示の制御クラス
        /// </summary>
        [SerializeField] private ResultCharacter character = default;
        /// <summary>
        /// 顔グラの制御クラス
        /// </summary>
        [SerializeField] private ResultImageBase face = default;
        /// <summary>
        /// 立ち絵の制御クラス
        /// </summary>
        [SerializeField] private ResultImageBase picture = default;
        /// <summary>
        /// フィールド背景のスクロール制御クラス
        /// </summary>
        [SerializeField] private ScrollField fieldPreview = default;
        /// <summary>
        /// サイドビュー背景
        /// </summary>
        [SerializeField] private Image sideViewBg = default;
        /// <summary>
        /// ステータス窓の画像
        /// </summary>
        [SerializeField] private Image window = default;
        /// <summary>
        /// プレビュー選択用ドロップダウンリスト
        /// </summary>
        [SerializeField] private Dropdown previewSelector = default;
        /// <summary>
        /// サイドビューの選択リスト
        /// </summary>
        [SerializeField] private Dropdown sideViewSelector = default;
        /// <summary>
        /// 歩行アニメーション出力フラグ
        /// </summary>
        [SerializeField] private Toggle exportWalk = default;
        /// <summary>
        /// フィールダメージアニメーションの出力フラグ
        /// </summary>
        [SerializeField] private Toggle exportFieldDamage = default;
        /// <summary>
        /// サイドビューアニメーションの出力フラグ
        /// </summary>
        [SerializeField] private Toggle exportSideView = default;
        /// <summary>
        /// 顔アニメーションと立ち絵出力フラグ
        /// </summary>
        [SerializeField] private Toggle exportFaceAndPicture = default;
        /// <summary>
        /// 出力先ディレクトリ
        /// </summary>
        [SerializeField] private InputField directory = default;
        /// <summary>
        /// 出力先ディレクトリ選択ダイアログ
        /// </summary>
        [SerializeField] private VrmCCButton openDirectoryButton = default;
        /// <summary>
        /// ファイル名ベース
        /// </summary>
        [SerializeField] private InputField baseName = default;
        /// <summary>
        /// 出力ボタン
        /// </summary>
        [SerializeField] private VrmCCButton exportButton = default;
        /// <summary>
        /// ローディング画像
        /// </summary>
        [SerializeField] private Image loading = default;
        /// <summary>
        /// ステータスダイアログの制御クラス
        /// </summary>
        [SerializeField] private Dialog renderingDialog = default;
        /// <summary>
        /// 矢印キーイメージ
        /// </summary>
        [SerializeField] private Image instructionArrow = default;
        /// <summary>
        /// スペースキーイメージ
        /// </summary>
        [SerializeField] private Image instructionSpace = default;
        /// <summary>
        /// VRM読み込み制御クラス
        /// </summary>
        [SerializeField] private VRMLoader vrmLoader = default;
        /// <summary>
        /// 進行結果のテクスチャ
        /// </summary>
        [SerializeField] private RenderedTextures renderedTextures = default;
        /// <summary>
        /// 立ち絵・顔グラ生成カメラ
        /// </summary>
        [SerializeField] private VRMRenderer vrmRenderer = default;
        /// <summary>
        /// 地面コライダー
        /// </summary>
        [SerializeField] private VRMSpringBoneColliderGroup groundCollider = default;
        /// <summary>
        /// キー入力に対応した方向情報
        /// </summary>
        private readonly int[] _directionByKey =
        {
            -1,  1,  0, -1,
             2,  1,  0, -1,
             3,  1,  0, -1,
            -1, -1, -1, -1
        };
        /// <summary>
        /// 歩行アニメ方向別のフィールドスクロール速度（Ｘ）
        /// </summary>
        private readonly float[] _speedX    = {0,  0,  1, -1};
        /// <summary>
        /// 歩行アニメ方向別のフィールドスクロール速度（Ｙ）
        /// </summary>
        private readonly float[] _speedY    = {1, -1,  0,  0};
        /// <summary>
        /// UpdateScene rejects a base name containing any of these characters, because it becomes
        /// part of the exported file names.
        /// </summary>
        private readonly char[] _invalidChars = Path.GetInvalidFileNameChars();
        /// <summary>
        /// サイドビューモーション一覧
        /// </summary>
        private readonly string[] _sideView =
        {
            Animations.Wait,
            Animations.Advance,
            Animations.Chant,
            Animations.Defence,
            Animations.Damage,
            Animations.Avoid,
            Animations.Trust,
            Animations.Swing,
            Animations.Projectile,
            Animations.Skill,
            Animations.Magic,
            Animations.Item,
            Animations.Escape,
            Animations.Win,
            Animations.Lose,
            Animations.State,
            Animations.Sleep,
            Animations.Dead
        };
        /// <summary>
        /// サイドビューモーション描画中メッセージ割り当て表
        /// </summary>
        private Dictionary<string, string> _sideViewRenderingMessages = new Dictionary<string, string>
        {
            {"wait", "MESSAGE_RENDERING_WAIT"},
            {"advance", "MESSAGE_RENDERING_ADVANCE"},
            {"chant", "MESSAGE_RENDERING_CHANT"},
            {"defence", "MESSAGE_RENDERING_DEFENCE"},
            {"damage", "MESSAGE_RENDERING_DAMAGE"},
            {"avoid", "MESSAGE_RENDERING_EVADE"},
            {"trust", "MESSAGE_RENDERING_THRUST"},
            {"swing", "MESSAGE_RENDERING_SWING"},
            {"projectile", "MESSAGE_RENDERING_PROJECTILE"},
            {"skill", "MESSAGE_RENDERING_SKILL"},
            {"magic", "MESSAGE_RENDERING_MAGIC"},
            {"item", "MESSAGE_RENDERING_ITEM"},
            {"escape", "MESSAGE_RENDERING_ESCAPE"},
            {"win", "MESSAGE_RENDERING_WIN"},
            {"lose", "MESSAGE_RENDERING_NEAR_FALLEN"},
            {"state", "MESSAGE_RENDERING_STATUS_AILMENT"},
            {"sleep", "MESSAGE_RENDERING_SLEEP"},
            {"dead", "MESSAGE_RENDERING_FALLEN"}
        };

        /// <summary>
        /// 選択されたVRMデータ
        /// </summary>
        private VrmItem _vrmItem = null;
        /// <summary>
        /// データの描画が完了したかどうか
        /// </summary>
        private bool _isRendered = false;
        /// <summary>
        /// テクスチャの合成が完了したかどうか
        /// </summary>
        private bool _isComposited = false;
        /// <summary>
        /// 現在の歩行方向
        /// </summary>
        private int _currentDirection = 0;
        /// <summary>
        /// プレビュー選択のインデックス値
        /// </summary>
        private int _workSpace = 0;
        /// <summary>
        /// 現在選択中のサイドビューアニメーション名
        /// </summary>
        private string _currentSideView = Animations.Wait;
        /// <summary>
        /// 現在のフレーム番号
        /// </summary>
        private int _currentFrame = 0;
        /// <summary>
        /// 前回のフレーム更新時のタイムスタンプステータス
        /// </summary>
        private float _prevTime = 0;
        /// <summary>
        /// 現在のアニメーション再生速度
        /// </summary>
        private float _frameTime = 0;
        /// <summary>
        /// 出力中フラグ
        /// </summary>
        private bool _isExporting = false;
        /// <summary>
        /// フィールド背景のスクロール位置（Ｘ）
        /// </summary>
        private float _scrollX = 0;
        /// <summary>
        /// フィールド背景のスクロール位置（Ｙ）
        /// </summary>
        private float _scrollY = 0;
        /// <summary>
        /// サイドビューアニメーションをプレビューしているか
        /// </summary>
        private bool _isAnimate = false;
        /// <summary>
        /// 出力対象のアニメーションが少なくとも一つチェックされているか
        /// </summary>
        private bool _exportNeed = true;
        /// <summary>
        /// データ出力キャンセリング中か
        /// </summary>
        private bool _exportCanceling = false;

        /// <summary>
        /// シーン開始
        /// </summary>
        protected override void StartScene()
        {
            base.StartScene();
            // VrmRendererにデータマネージャを渡しとく
            vrmRenderer.DataManager = dataManager;

            // Without a chosen model, a bundled sample under StreamingAssets/VRM is registered and
            // selected by a fixed hash. That hash is also stored as the project model, so later
            // code sees a model as set.
            if (!dataManager.IsSetModel)
            {
                // A fresh VrmItem is created here and added to the data manager before it is
                // selected, so ModelSelect can find it.
                _vrmItem = new VrmItem();
                _vrmItem.Path = Path.Combine(Application.streamingAssetsPath, "VRM", "actor02.vrm");
                dataManager.AddItem(_vrmItem);
                dataManager.ModelSelect("cdfbc65ef87a90e0fc79b1cfc53e60fd");
                dataManager.SetProjectModelHash("cdfbc65ef87a90e0fc79b1cfc53e60fd");
            }
            else
                _vrmItem = dataManager.ProjectModel();

            // VRMモデルのロード
            if (_vrmItem != null)
                LoadModelAsync();

            // VRMLoaderロード完了
            vrmLoader.onLoaded.AddListener(OnModelLoaded);
            
            // プレビュー選択ドロップダウンリストの値が変更されたとき
            previewSelector.onValueChanged.AddListener(OnPreviewSelectorChanged);

            // サイドビュー選択ドロップダウンリストの値が変更されたとき
            sideViewSelector.onValueChanged.AddListener(OnSideViewSelectorChanged);

            // 出力先選択ダイアログ表示ボタン押下時の処理
            openDirectoryButton.onClick.AddListener(OpenDirectory);

            // 出力開始ボタン押下時の処理
            exportButton.onClick.AddListener(OnExportButtonClicked);

            // レンダリング中止時の処理
            renderingDialog.onAccepted.AddListener(() => { });
            renderingDialog.onRejected.AddListener(() => { });

            // 再描画要求
            exportWalk.onValueChanged.AddListener(OnExportToggleChanged);
            exportFieldDamage.onValueChanged.AddListener(OnExportToggleChanged);
            exportSideView.onValueChanged.AddListener(OnExportToggleChanged);
            exportFaceAndPicture.onValueChanged.AddListener(OnExportToggleChanged);

            // ダイアログのキャンセルボタン押下時は、出力を中断する
            renderingDialog.onRejected.AddListener(() => { _exportCanceling = true; });
        }

        /// <summary>
        /// VRMデータの非同期読み込み開始
        /// </summary>
        private async void LoadModelAsync()
        {
            // The method is async void, so nothing awaits it. Any load failure has to be handled
            // inside this try, or it would be lost.
            try
            {
                await vrmLoader.LoadModelAsync(_vrmItem);
            }
            catch (Exception e)
            {
                // Clearing the project model hash means the failed model is no longer treated as
                // the project's model.
                dataManager.SetProjectModelHash(null);
                // The error dialog's callback is GotoListScene, so confirming it leaves this scene
                // instead of retrying.
                ShowDialog("DIALOG_TITLE_ERROR", "DIALOG_MESSAGE_LOAD_ERROR", GotoListScene, null, false, true, "", true, "BTN_CONTROL_BACK");
                // The failing path and the exception go to the console only; the dialog shows just
                // a localized message.
                Console.WriteLine("Load error: " + _vrmItem.Path);
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// モデルのロードが完了したとき
        /// </summary>
        private void OnModelLoaded()
        {
            // 地面コライダー追加
            vrmLoader.AddGroundCollider(groundCollider);

            // 前回のアウトラインを再現
            vrmLoader.SetOutline(dataManager.Outline(WorkspaceSettings.Types[_workSpace]));

            // 前回終了時のブレンドシェイプを再現（初期状態はdefault）
            vrmLoader.ResetBlendShape(dataManager.BlendShape(WorkspaceSettings.DefaultMotionName[_workSpace]), dataManager.Blink(WorkspaceSettings.DefaultMotionName[_workSpace]));

            // プレビュー用カメラのレイヤ設定
            vrmLoader.SetPreviewLayer(dataManager.LayerIndex("preview"));

            // 最初のモーションの描画を実行
            StartCoroutine(WalkRendering(RenderingComplete));
        }

        /// <summary>
        /// プレビュー選択ドロップダウンリストの値が変更されたとき
        /// </summary>
        /// <param name="value">選択値</param>
        private void OnPreviewSelectorChanged(int value)
        {
            // The side-view motion list is hidden by default and shown again only for the SideView
            // workspace, so switching away always hides it.
            sideViewSelector.gameObject.SetActive(false);

            // The dropdown value is compared to WorkspaceSettings.Type and then stored as
            // _workSpace, so the dropdown's option order must match that enum's values.
            switch (value)
            {
                case (int)WorkspaceSettings.Type.SideView:
                    sideViewSelector.gameObject.SetActive(true);
                    break;
            }

            // Any running field-damage or side-view preview is stopped before the workspace
            // changes, so playback does not continue into the new view.
            _isAnimate = false;
            _workSpace = value;
            // ReRendering clears the rendered flags, renders only textures that are not yet
            // cached, and hands back to UpdateScene to rebuild the preview.
            ReRendering();
        }

        /// <summary>
        /// サイドビュー選択リスト選択値変更時
        /// </summary>
        /// <param name="value"></param>
        private void OnSideViewSelectorChanged(int value)
        {
            // The dropdown index reads _sideView directly, so the option order must match that
            // array's 18 entries. An index outside it would throw.
            _currentSideView = _sideView[value];
            _isAnimate = false;
            ReRendering();
        }

        /// <summary>
        /// 出力ボタンを押した时
        /// </summary>
        private void OnExportButtonClicked()
        {
            // The button is disabled and _isExporting is raised first, so UpdateScene's re-enable
            // check cannot switch the button back on while the export coroutine runs.
            exportButton.Interactable = false;
            _isExporting = true;
            EventSystem.current.SetSelectedGameObject(null);

            // The dialog opens with a blank message that AllRendering replaces stage by stage. OK
            // stays disabled and only Cancel is offered, which sets _exportCanceling through the
            // onRejected listener.
            renderingDialog.LocalizedTitle.SetKey("DIALOG_TITLE_EXPORTING");
            renderingDialog.LocalizedMessage.SetKey("BLANK");
            renderingDialog.DisableOk();
            renderingDialog.EnableCancel();
            renderingDialog.Show();

            // With forceAll false, only the categories whose toggles are on are rendered and
            // exported. Export then falls back to the directory and base name fields, because no
            // path is passed.
            StartCoroutine(AllRendering(false, () =>
            {
                // This callback also runs when the export is cancelled, so the dialog switches to
                // its completion state in both cases.
                _isExporting = false;

                renderingDialog.HideImage();
                renderingDialog.ShowIcon();
                renderingDialog.LocalizedTitle.SetKey("DIALOG_TITLE_COMPLETE");
                renderingDialog.LocalizedMessage.SetKey("DIALOG_MESSAGE_COMPLETE");
                renderingDialog.EnableOk();
                renderingDialog.DisableCancel();

                // A cancel leaves the flag cleared, so the preview shown before the export is
                // marked rendered again.
                _isRendered = true;
                // Input is re-enabled here because AllRendering disabled it at its start.
                AllInteractableEnable();
            }));
        }

        /// <summary>
        /// 出力対象チェックをチェック-_-解除した時
        /// </summary>
        /// <param name="isOn">チェックボックスの状態</param>
        private void OnExportToggleChanged(bool isOn)
        {
            // The toggle's own value is ignored; the flag is recomputed from all four toggles, so
            // it is true when at least one export category is checked.
            _exportNeed = false;
            _exportNeed |= exportWalk.isOn;
            _exportNeed |= exportFieldDamage.isOn;
            _exportNeed |= exportSideView.isOn;
            _exportNeed |= exportFaceAndPicture.isOn;
        }

        /// <summary>
        /// 更新
        /// </summary>
        protected override void UpdateScene()
        {
            base.UpdateScene();

            // Nothing in the preview is touched until a render has finished and RenderingComplete
            // has set this flag.
            if (_isRendered)
            {
                // ロード中はプレビュー非表示
                if (loading.gameObject.activeSelf)
                {
                    // The frame interval comes from the workspace's default motion. For example, 4
                    // frames in use gives 1/4 = 0.25 s per frame, one loop per second. A count of
                    // zero would make the interval infinite.
                    string motionName = WorkspaceSettings.DefaultMotionName[_workSpace];
                    _prevTime = Time.time;
                    _frameTime = 1f / dataManager.NumFrameInUse(motionName);

                    // Two aspect ratios are prepared. The Down preset's ratio serves field damage,
                    // whose idle pose is the Down frame, and the workspace's own preset serves
                    // walk and side view. For example, a 48×64 preset gives 0.75.
                    FrameSettingPreset downPreset = dataManager.Preset(Animations.Down);
                    FrameSettingPreset preset = dataManager.Preset(motionName);
                    float aspectW = downPreset.size.width / (float)downPreset.size.height;
                    float aspect = preset.size.width / (float)preset.size.height;

                    // Each case forces a first texture, then shows only the backgrounds, key hints
                    // and image slots that belong to that preview.
                    switch (_workSpace)
                    {
                        // Walk shows the arrow-key hint, because CharacterBehavior moves the
                        // character with the arrow keys.
                        case (int)WorkspaceSettings.Type.Walk:
                            UpdateWalkTexture(true);
                            fieldPreview.gameObject.SetActive(true);
                            sideViewBg.gameObject.SetActive(false);
                            window.gameObject.SetActive(false);
                            instructionArrow.gameObject.SetActive(true);
                            instructionSpace.gameObject.SetActive(false);
                            character.SetSize(aspect);
                            character.Visible();
                            face.Invisible();
                            picture.Invisible();
                            break;
                        // Field damage is sized with the Down aspect, because its idle frame is
                        // Down frame 0 until Space starts the damage animation.
                        case (int)WorkspaceSettings.Type.FieldDamage:
                            UpdateFieldDamageTexture(true);
                            fieldPreview.gameObject.SetActive(true);
                            sideViewBg.gameObject.SetActive(false);
                            window.gameObject.SetActive(false);
                            instructionArrow.gameObject.SetActive(false);
                            instructionSpace.gameObject.SetActive(true);
                            character.SetSize(aspectW);
                            character.Visible();
                            face.Invisible();
                            picture.Invisible();
                            break;
                        // The side view uses its own background instead of the scrolling field,
                        // and the space-key hint, because Space starts the selected motion.
                        case (int)WorkspaceSettings.Type.SideView:
                            UpdateSideViewTexture(true);
                            fieldPreview.gameObject.SetActive(false);
                            sideViewBg.gameObject.SetActive(true);
                            window.gameObject.SetActive(false);
                            instructionArrow.gameObject.SetActive(false);
                            instructionSpace.gameObject.SetActive(true);
                            character.SetSize(aspect);
                            character.Visible();
                            face.Invisible();
                            picture.Invisible();
                            break;
                        // Both face-and-picture workspaces hide the walking character and show the
                        // face and picture images inside the status window.
                        case (int)WorkspaceSettings.Type.Other:
                        case (int)WorkspaceSettings.Type.Picture:
                            UpdateFaceAndPictureTexture();
                            fieldPreview.gameObject.SetActive(true);
                            sideViewBg.gameObject.SetActive(false);
                            window.gameObject.SetActive(true);
                            instructionArrow.gameObject.SetActive(false);
                            instructionSpace.gameObject.SetActive(false);
                            character.Invisible();
                            face.Visible();
                            picture.Visible();
                            break;
                    }

                    // Hiding the loading image makes this setup block run once per render.
                    // ReRendering turns the image back on before the next render.
                    loading.gameObject.SetActive(false);
                }

                // キー入力でキャラクターの状態更新
                CharacterBehavior();
            }

            // 出力条件を満たして、出力ボタン押下可能になったのに、イベント取りこぼした時に備えて、
            // ここで、出力ボタンのInteractableを、有効化しておく。
            if (!exportButton.Interactable
                && !_isExporting
                && _isRendered
                && _isComposited
                && !string.IsNullOrEmpty(directory.text)
                && !string.IsNullOrEmpty(baseName.text)
                && baseName.text.IndexOfAny(_invalidChars) < 0
                && _exportNeed)
                    exportButton.Interactable = true;

            // 出力条件を満たしていないのに、出力ボタンが押下可能になったら、ボタンを押下不可にしておく
            if (exportButton.interactable)
                if (!_isRendered
                    || !_isComposited
                    || string.IsNullOrEmpty(directory.text)
                    || string.IsNullOrEmpty(baseName.text)
                    || (!string.IsNullOrEmpty(baseName.text) && baseName.text.IndexOfAny(_invalidChars) > -1)
                    || !_exportNeed)
                    exportButton.Interactable = false;
        }

        /// <summary>
        /// 前のシーンに戻る
        /// </summary>
        protected override void PrevScene()
        {
            base.PrevScene();
            // Going back always loads the scene named "ModelScene".
            ChangeScene("ModelScene");
        }

        /// <summary>
        /// 入力を制限
        /// </summary>
        protected override void AllInteractableDisable()
        {
            // This locks the same controls that AllInteractableEnable unlocks; the two lists must
            // be kept in step so nothing stays locked after a render.
            base.AllInteractableDisable();
            toolBar.Enable(false);
            previewSelector.interactable = false;
            sideViewSelector.interactable = false;
            directory.interactable = false;
            openDirectoryButton.interactable = false;
            baseName.interactable = false;
            exportWalk.interactable = false;
            exportFieldDamage.interactable = false;
            exportSideView.interactable = false;
            exportFaceAndPicture.interactable = false;
        }

        /// <summary>
        /// 入力可能に戻す
        /// </summary>
        protected override void AllInteractableEnable()
        {
            // Called when a render or export finishes, so every control locked by
            // AllInteractableDisable is released here.
            base.AllInteractableEnable();
            toolBar.Enable(true);
            previewSelector.interactable = true;
            sideViewSelector.interactable = true;
            directory.interactable = true;
            openDirectoryButton.interactable = true;
            baseName.interactable = true;
            exportWalk.interactable = true;
            exportFieldDamage.interactable = true;
            exportSideView.interactable = true;
            exportFaceAndPicture.interactable = true;

            // 色が変わってしまうので、UI要素のフォーカスは解除しておく
            EventSystem.current.SetSelectedGameObject(null);
        }

        /// <summary>
        /// 歩行方向に応じたコンポーネントのスクロール移動量と
        /// テクスチャのフレーム数を算出し，
        /// 表示を切りかえる
        /// </summary>
        private void CharacterBehavior()
        {
            // Only walk, field damage and side view react to keys; the face-and-picture workspaces
            // fall through to default.
            switch (_workSpace)
            {
                case (int)WorkspaceSettings.Type.Walk:
                    int bit = 0;
                    // Bit layout: Up=1, Down=2, Left=4, Right=8, so bit ranges 0..15 and indexes
                    // _directionByKey directly; e.g. Up+Left = 5 maps to 1 (Up) per the table.
                    bit |= Input.GetKey(KeyCode.UpArrow) ? 0b0001 : 0x00;
                    bit |= Input.GetKey(KeyCode.DownArrow) ? 0b0010 : 0x00;
                    bit |= Input.GetKey(KeyCode.LeftArrow) ? 0b0100 : 0x00;
                    bit |= Input.GetKey(KeyCode.RightArrow) ? 0b1000 : 0x00;
                    // The table gives opposite keys priority to stop and gives vertical keys
                    // priority on diagonals. For example, Down+Right = 10 gives 0 (Down), and
                    // Left+Right = 12 gives -1 (Stop).
                    switch (_directionByKey[bit])
                    {
                        case (int)WalkDirection.Down:
                        case (int)WalkDirection.Up:
                        case (int)WalkDirection.Left:
                        case (int)WalkDirection.Right:
                            // Turning to a new direction restarts its cycle at frame 0; holding
                            // the same direction keeps the cycle going.
                            if (_directionByKey[bit] != _currentDirection)
                            {
                                _currentDirection = _directionByKey[bit];
                                _currentFrame = 0;
                            }
                            // This call is not forced, so the walk frame advances only when the
                            // frame interval set in UpdateScene has passed.
                            UpdateWalkTexture();

                            // スクロール処理
                            _scrollX += _speedX[_currentDirection];
                            // The field scrolls one unit per rendered frame in the direction's
                            // speed. For example, walking Left adds 1 to _scrollX, and at 897 it
                            // passes PreviewSize (896) and wraps to 0.
                            _scrollY += _speedY[_currentDirection];
                            if (_scrollX < -PreviewSize || _scrollX > PreviewSize) _scrollX = 0;
                            if (_scrollY < -PreviewSize || _scrollY > PreviewSize) _scrollY = 0;
                            // Both axes are passed each frame even though only one changes, so the
                            // other keeps its last offset.
                            fieldPreview.Scroll(_scrollX, _scrollY);

                            break;
                        // _currentDirection only ever holds 0..3, so this holds on every stopped
                        // frame. The frame is reset to 0 each time, which keeps the character on
                        // the first frame of the last direction it faced.
                        case (int)WalkDirection.Stop:
                            if(_directionByKey[bit] != _currentDirection)
                            {
                                _currentFrame = 0;
                                UpdateWalkTexture();
                            }
                            break;
                    }
                    break;

                case (int)WorkspaceSettings.Type.FieldDamage:
                    // While the damage animation plays, the key is ignored and frames advance on
                    // the frame interval until UpdateFieldDamageTexture returns to idle.
                    if (_isAnimate)
                    {
                        UpdateFieldDamageTexture();
                        break;
                    }
                    // GetKey reads a held key, so keeping Space down restarts the animation as
                    // soon as it ends.
                    if (Input.GetKey(KeyCode.Space))
                    {
                        // Resetting _prevTime makes the first damage frame wait one full interval
                        // before it appears.
                        _prevTime = Time.time;
                        _currentFrame = 0;
                        _isAnimate = true;
                    }
                    break;

                // The side view updates every frame, showing either the selected motion or the
                // wait loop, depending on _isAnimate.
                case (int)WorkspaceSettings.Type.SideView:
                    // 再生中なら次フレームを表示
                    UpdateSideViewTexture();

                    // 再生中でないとき
                    if (!_isAnimate && Input.GetKey(KeyCode.Space))
                    {
                        _prevTime = Time.time;
                        _currentFrame = 0;
                        _isAnimate = true;
                    }
                    break;

                // その他は操作なし
                default:
                    break;
            }
        }

        /// <summary>
        /// 歩行アニメのプレビュー表示テクスチャを設定
        /// </summary>
        /// <param name="force">更新時間経過に関係なく強制的に更新するか</param>
        private void UpdateWalkTexture(bool force = false)
        {
            if (_currentDirection < 0 && _currentDirection > 3)
                return;

            // Forced calls from UpdateScene bypass the timer so a texture shows at once after a
            // render.
            if (force || Time.time - _prevTime > _frameTime)
            {
                // The direction indexes Animations.Motions, so the first four motions there must
                // be the walk directions in WalkDirection order.
                Texture2D texture = renderedTextures.SortedTexture(Animations.Motions[_currentDirection], _currentFrame);
                character.UpdateTexture(texture);
                // The frame wraps by the workspace's frame count. For example, with 3 frames it
                // runs 0, 1, 2, 0, and so on.
                _currentFrame = (_currentFrame + 1) % dataManager.NumFrameInUse(WorkspaceSettings.DefaultMotionName[_workSpace]);
                _prevTime = Time.time;
            }
        }

        /// <summary>
        /// フィールドダメージアニメのプレビュー表示テクスチャを設定
        /// </summary>
        /// <param name="force">更新時間経過に関係なく強制的に更新するか</param>
        private void UpdateFieldDamageTexture(bool force = false)
        {
            int numFrame;
            // A forced call resets to the idle Down frame and cancels any playing damage animation
            // instead of drawing a damage frame.
            if (force)
            {
                FrameSettingPreset preset = dataManager.Preset(Animations.Down);
                float aspectW = preset.size.width / (float)preset.size.height;
                character.SetSize(aspectW);
                character.UpdateTexture(renderedTextures.SortedTexture(Animations.Down, 0));
                _currentFrame = 0;
                _isAnimate = false;
                return;
            }

            // Only this non-forced path reads the damage frame count; the interval itself was
            // computed in UpdateScene from the workspace's default motion.
            numFrame = dataManager.NumFrameInUse(Animations.FieldDamage);
            if (Time.time - _prevTime > _frameTime)
            {
                // One tick after the last frame, the preview returns to idle. For example, with 3
                // frames, frames 0, 1 and 2 show and the fourth tick restores Down frame 0.
                if (_currentFrame >= numFrame)
                {
                    FrameSettingPreset preset = dataManager.Preset(Animations.Down);
                    float aspectW = preset.size.width / (float)preset.size.height;
                    character.SetSize(aspectW);
                    character.UpdateTexture(renderedTextures.SortedTexture(Animations.Down, 0));
                    _isAnimate = false;
                    _currentFrame = 0;
                }
                else
                {
                    // The size is set on every damage frame because the damage preset's aspect may
                    // differ from the Down preset used for the idle pose.
                    FrameSettingPreset preset = dataManager.Preset(Animations.FieldDamage);
                    float aspectW = preset.size.width / (float)preset.size.height;
                    character.SetSize(aspectW);
                    character.UpdateTexture(renderedTextures.SortedTexture(Animations.FieldDamage, _currentFrame));
                    _currentFrame++;
                }
                _prevTime = Time.time;
            }
        }

        /// <summary>
        /// サイドビューアニメのプレビュー表示テクスチャを設定
        /// </summary>
        /// <param name="force">更新時間経過に関係なく強制的に更新するか</param>
        private void UpdateSideViewTexture(bool force = false)
        {
            // One frame count, taken from the workspace's default motion, limits both the chosen
            // motion and the wait loop.
            int numFrame = dataManager.NumFrameInUse(WorkspaceSettings.DefaultMotionName[_workSpace]);

            if (force || Time.time - _prevTime > _frameTime)
            {
                if (_isAnimate)
                {
                    // The selected motion plays once. After its last frame is shown, the counter
                    // returns to 0 and the wait loop resumes.
                    character.UpdateTexture(renderedTextures.SortedTexture(_currentSideView, _currentFrame));
                    _currentFrame++;
                    if (_currentFrame >= numFrame)
                    {
                        _currentFrame = 0;
                        _isAnimate = false;
                    }
                }
                else
                {
                    // 待機表示
                    character.UpdateTexture(renderedTextures.SortedTexture(Animations.Wait, _currentFrame));
                    // The modulo keeps the wait animation looping. A frame count of zero would
                    // throw DivideByZeroException here.
                    _currentFrame = (_currentFrame + 1) % numFrame;
                }
                _prevTime = Time.time;
            }
        }

        /// <summary>
        /// 立ち絵＆顔アニメのプレビュー表示テクスチャを設定
        /// </summary>
        private void UpdateFaceAndPictureTexture()
        {
            // The face and picture are still images, so frame 0 of each is always used and no
            // timer is involved.
            face.UpdateTexture(renderedTextures.SortedTexture(Animations.Face, 0));
            picture.UpdateTexture(renderedTextures.SortedTexture(Animations.Picture, 0));
        }

        /// <summary>
        /// 表示中のプレビューを一度描画する
        /// </summary>
        private void ReRendering()
        {
            // Both flags are cleared so that UpdateScene stops animating and disables the export
            // button until RenderingComplete runs.
            _isRendered = false;
            _isComposited = false;
            AllInteractableDisable();
            // Showing the loading image is what makes UpdateScene rerun its one-time preview setup
            // once the render completes.
            loading.gameObject.SetActive(true);
            character.Invisible();

            switch (_workSpace)
            {
                // Walk textures are rendered when the model loads, so the walk view completes at
                // once without rendering.
                case (int)WorkspaceSettings.Type.Walk:
                    RenderingComplete();
                    break;

                case (int)WorkspaceSettings.Type.FieldDamage:
                    // Field damage is rendered only the first time; later visits reuse the cached
                    // textures.
                    if (!renderedTextures.IsRendered(Animations.FieldDamage))
                        StartCoroutine(FieldDamageRendering(RenderingComplete));
                    else
                        RenderingComplete();
                    break;

                case (int)WorkspaceSettings.Type.SideView:
                    // Each side-view motion is rendered on first selection and cached, so
                    // revisiting a motion is immediate.
                    if (!renderedTextures.IsRendered(_currentSideView))
                        StartCoroutine(SideViewRendering(RenderingComplete));
                    else
                        RenderingComplete();
                    break;

                case (int)WorkspaceSettings.Type.Other:
                    // Face and picture are rendered together, so one missing set renders both
                    // again.
                    if (!renderedTextures.IsRendered(Animations.Face)
                        || !renderedTextures.IsRendered(Animations.Picture))
                        StartCoroutine(FaceAndPictureRendering(RenderingComplete));
                    else
                        RenderingComplete();
                    break;
            }
        }

        /// <summary>
        /// フィールド移動用アニメーション描画コルーチン
        /// </summary>
        /// <param name="complete">完了時に行う処理</param>
        /// <returns>完了 or 次フレーム実行</returns>
        private IEnumerator WalkRendering(Action complete)
        {
            // 歩行は適正なカメラ位置・オフセットが不明なため，pos.z0とオフセット：なしでレンダリングする
            yield return AutoFitCameraOnce();

            // アニメーション再生前の準備
            string[] walkMotions = {Animations.Down, Animations.Up, Animations.Left, Animations.Right};
            // The animator is reset once with Down's stable time and spring-bone settings, and
            // those settings are then used for all four directions.
            yield return StartCoroutine(vrmLoader.ResetAnimatorControllerRenderOnly(
                walkMotions[0],
                dataManager.StableTime(walkMotions[0]),
                dataManager.SpringBone(walkMotions[0])));
            
            // 方向 x フレーム数分繰り返し処理
            foreach (var walkMotion in walkMotions)
            {
                // Each direction is rendered as its own single-motion call, so they run one after
                // another rather than in one batch.
                string[] motion = { walkMotion };
                yield return StartCoroutine(vrmRenderer.RenderingToTextures(motion));
            }

            // The callback runs only after all four directions are rendered; AllRendering passes
            // an empty callback and checks its cancel flag afterwards.
            complete();
        }

        /// <summary>
        /// フィールドダメージアニメーション描画コルーチン
        /// </summary>
        /// <param name="complete">完了時に行う処理</param>
        /// <returns>完了 or 次フレーム実行</returns>
        private IEnumerator FieldDamageRendering(Action complete)
        {
            string[] motions = {Animations.FieldDamage};

            // アニメーション再生前の準備
            yield return StartCoroutine(vrmLoader.ResetAnimatorControllerRenderOnly(
                Animations.FieldDamage,
                dataManager.StableTime(Animations.FieldDamage),
                dataManager.SpringBone(Animations.FieldDamage)));

            // 描画
            yield return StartCoroutine(vrmRenderer.RenderingToTextures(motions));

            // No check for _exportCanceling happens here; cancellation is checked by AllRendering
            // after this coroutine returns.
            complete();
        }

        /// <summary>
        /// サイドビューアニメーション描画コルーチン
        /// </summary>
        /// <param name="complete">完了時に行う処理</param>
        /// <returns>完了 or 次フレーム実行</returns>
        private IEnumerator SideViewRendering(Action complete)
        {
            // The motion is captured when the coroutine starts, so changing _currentSideView
            // during rendering does not change what is drawn.
            string[] motions = {_currentSideView};

            // アニメーション再生前の準備
            yield return StartCoroutine(vrmLoader.ResetAnimatorControllerRenderOnly(
                _currentSideView,
                dataManager.StableTime(_currentSideView),
                dataManager.SpringBone(_currentSideView)));

            // アニメーション再生と描画
            yield return StartCoroutine(vrmRenderer.RenderingToTextures(motions));

            complete();
        }

        /// <summary>
        /// 立ち絵＆顔グラアニメーション描画コルーチン
        /// </summary>
        /// <param name="complete">完了時に行う処理</param>
        /// <returns>完了 or 次フレーム実行</returns>
        private IEnumerator FaceAndPictureRendering(Action complete)
        {
            // アニメーション再生前の準備
            yield return StartCoroutine(vrmLoader.ResetAnimatorControllerRenderOnly(
                Animations.Face,
                dataManager.StableTime(Animations.Face),
                dataManager.SpringBone(Animations.Face)));

            // 描画
            yield return StartCoroutine(vrmRenderer.RenderingFaceAndPictureToTextures());

            complete();
        }

        /// <summary>
        /// FITがfalseの時（カメラパラメータがまだ決まっていない時）に、
        /// FITを実行した結果をモーション毎にカメラ設定に記録
        /// FIT済みの時は記録済みのカメラ位置を復元する
        /// </summary>
        /// <returns></returns>
        private IEnumerator AutoFitCameraOnce()
        {
            // Once the data manager reports the cameras as fitted, the saved positions are
            // restored and no fitting is run.
            if (dataManager.IsCameraAutoFit())
            {
                vrmRenderer.RestoreAllCameraPositionAndRotation();
            }
            else
            {
                // A camera-setting dialog stays up while fitting runs and is closed once the
                // results are stored.
                ShowDialog("DIALOG_TITLE_CAMERA_SETTING", "DIALOG_MESSAGE_CAMERA_SETTING", null, null, false, false, "\uE88E", true, null);
                yield return StartCoroutine(vrmRenderer.AutoFitCamera());

                // Every motion's camera position and rotation are saved and the motion is flagged
                // as fitted, so later renders can restore them.
                foreach (string motion in Animations.Motions)
                {
                    Transform t = vrmRenderer.RenderCamera(motion).transform;
                    dataManager.SetCameraPositionAndAngle(motion, t.position, t.rotation);
                    dataManager.SetCameraAutoFitting(motion, true);
                }

                CloseDialog();
            }
        }

        /// <summary>
        /// 描画完了時の処理
        /// </summary>
        private void RenderingComplete()
        {
            // The flag is set before compositing so UpdateScene, running on the next frame, sees a
            // finished render.
            _isRendered = true;

            // Compositing runs synchronously before input is re-enabled, so _isComposited is
            // already true when the user regains control.
            CompositionTextures();

            // 描画完了を伝達
            AllInteractableEnable();
        }

        /// <summary>
        /// テクスチャの合成
        /// </summary>
        private void CompositionTextures()
        {
            // 専用モーションを合成する必要があれば、ここで合成
            foreach(string motion in Animations.Motions)
                if (renderedTextures.CanComposite(motion))
                {
                    // Only motions that report they can be composited are combined, each at the
                    // frame size of its own preset.
                    FrameSettingPreset p = dataManager.Preset(motion);
                    renderedTextures.CompositionTextures(motion, p.size.width, p.size.height);
                }

            _isComposited = true;
        }

        /// <summary>
        /// 出力ボタンを押した時
        /// </summary>
        public override void OnExport()
        {
            // The same guards as the export button are raised before the save dialog opens, so
            // UpdateScene cannot re-enable the button meanwhile.
            exportButton.Interactable = false;
            _isExporting = true;
            EventSystem.current.SetSelectedGameObject(null);
            // The save dialog starts in the user's Documents folder and suggests "NewActor" with a
            // png extension; only the folder and the name without extension are used.
            string destFile = StandaloneFileBrowser.SaveFilePanel(
                    "",
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    "NewActor",
                    "png");
            // Cancelling the dialog returns an empty path. Only _isExporting is cleared, and
            // UpdateScene re-enables the button once its conditions hold.
            if (string.IsNullOrEmpty(destFile))
            {
                _isExporting = false;
                return;
            }

            // For example, a chosen path of D:\out\hero.png gives the directory D:\out and the
            // base name hero, which are passed on to Export.
            string dir = Path.GetDirectoryName(destFile);
            string name = Path.GetFileNameWithoutExtension(destFile);
            renderingDialog.LocalizedTitle.SetKey("DIALOG_TITLE_EXPORTING");
            renderingDialog.LocalizedMessage.SetKey("BLANK");
            renderingDialog.DisableOk();
            renderingDialog.EnableCancel();
            renderingDialog.Show();

            // forceAll true renders every category that is missing and exports all of them,
            // ignoring the four toggles.
            StartCoroutine(AllRendering(true, () =>
            {
                _isExporting = false;

                renderingDialog.HideImage();
                renderingDialog.ShowIcon();
                renderingDialog.LocalizedTitle.SetKey("DIALOG_TITLE_COMPLETE");
                renderingDialog.LocalizedMessage.SetKey("DIALOG_MESSAGE_COMPLETE");
                renderingDialog.EnableOk();
                renderingDialog.DisableCancel();

                // Both flags are set here because a cancelled run skips compositing yet still ends
                // in this callback.
                _isRendered = true;
                _isComposited = true;
                AllInteractableEnable();
            }, dir, name));
        }

        /// <summary>
        /// すべてのアニメーションを描画
        /// </summary>
        /// <param name="forceAll">すべて描画対象にするか</param>
        /// <param name="complete">描画終了後の処理</param>
        /// <param name="exportDir">出力先ディレクトリ</param>
        /// <param name="exportName">ファイル名</param>
        /// <returns>完了 or 次フレーム実行</returns>
        protected override IEnumerator AllRendering(bool forceAll, Action complete, string exportDir = "", string exportName = "")
        {
            // Clearing _isRendered stops the preview from reading textures while they are
            // replaced, and the cancel flag is reset so an earlier cancel does not end this run.
            _isRendered = false;
            _exportCanceling = false;
            AllInteractableDisable();

            // Walk textures are rendered here only with forceAll; otherwise they come from the
            // render started in OnModelLoaded.
            if (forceAll && !renderedTextures.IsRendered(WorkspaceSettings.DefaultMotionName[0]))
            {
                renderingDialog.LocalizedMessage.SetKey("MESSAGE_RENDERING_WALK");
                yield return StartCoroutine(WalkRendering(() => { }));
                // Cancellation is checked only between stages, so a stage that has already started
                // always finishes first.
                if (_exportCanceling)
                {
                    // Returning through complete keeps the dialog and input state recovery in one
                    // place for both cancelled and finished runs.
                    complete();
                    yield break;
                }
            }

            // The non-short-circuit | reads both values but gives the same result as || here.
            if (exportFieldDamage.isOn | forceAll)
                if (!renderedTextures.IsRendered(Animations.FieldDamage))
                {
                    renderingDialog.LocalizedMessage.SetKey("MESSAGE_RENDERING_FIELD_DAMAGE");
                    yield return StartCoroutine(FieldDamageRendering(() => { }));
                    if (_exportCanceling)
                    {
                        complete();
                        yield break;
                    }
                }

            // Each side-view motion that is not yet cached is rendered in _sideView order, and a
            // cancel can stop the loop between motions.
            if (exportSideView.isOn | forceAll)
                foreach (string motionName in _sideView)
                    if (!renderedTextures.IsRendered(motionName))
                    {
                        // The message table is keyed by motion name; a name missing from it would
                        // throw KeyNotFoundException.
                        renderingDialog.LocalizedMessage.SetKey(_sideViewRenderingMessages[motionName]);

                        string[] motion = { motionName };

                        // アニメーション再生前の準備
                        yield return StartCoroutine(vrmLoader.ResetAnimatorController(
                            motionName,
                            dataManager.StableTime(motionName),
                            dataManager.SpringBone(motionName)));

                        // アニメーション再生とプレビュー描画
                        yield return StartCoroutine(vrmRenderer.RenderingToTextures(motion));
                        if (_exportCanceling)
                        {
                            complete();
                            yield break;
                        }
                    }

            if (exportFaceAndPicture.isOn | forceAll)
                if (!renderedTextures.IsRendered(Animations.Face)
                    || !renderedTextures.IsRendered(Animations.Picture))
                {
                    renderingDialog.LocalizedMessage.SetKey("MESSAGE_RENDERING_FACE_AND_PICTURE");
                    yield return StartCoroutine(FaceAndPictureRendering(() => { }));
                    if (_exportCanceling)
                    {
                        complete();
                        yield break;
                    }
                }

            // Compositing runs after every stage and before Export, so FinalTexture includes any
            // composited motions.
            CompositionTextures();

            // Export runs within this coroutine; its own callback is empty because this method
            // calls complete itself afterwards.
            yield return Export(forceAll, () => { }, exportDir, exportName);

            _isRendered = true;
            complete();
        }

        /// <summary>
        /// 出力先ディレクトリの指定
        /// </summary>
        private void OpenDirectory()
        {
            // Trailing backslashes are trimmed from the application directory before it is used as
            // the folder dialog's starting path.
            string basePath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
            // Only one folder can be chosen; the first entry of the result is used.
            string[] paths = StandaloneFileBrowser.OpenFolderPanel("", basePath, false);

            // An empty array or an empty first entry means the dialog was cancelled, and the
            // directory field is left as it was.
            if (paths.Length < 1)
            {
                return;
            }

            if (string.IsNullOrEmpty(paths[0]))
            {
                return;
            }
            directory.text = paths[0];
        }

        /// <summary>
        /// レンダリング結果を指定したディレクトリに保存
        /// exportDirが指定されていない場合は出力先ディレクトリ欄の値を、
        /// exportNameが指定されていない場合はファイル名ベース欄の値を使う
        /// </summary>
        /// <param name="exportDir">保存先ディレクトリ</param>
        /// <param name="exportName">ファイル名</param>
        /// <returns>完了 or 次フレーム実行</returns>
        private IEnumerator Export(bool forceAll, Action complete, string exportDir = "", string exportName = "")
        {
            // An empty argument falls back to the UI fields: OnExport passes the dialog's choice,
            // and the export button passes nothing.
            string dir = string.IsNullOrEmpty(exportDir) ? directory.text : exportDir;
            string baseNameText = string.IsNullOrEmpty(exportName) ? baseName.text : exportName;

            // A missing base name throws before any file is written.
            if (string.IsNullOrEmpty(baseNameText)) throw new Exception("No base name specified.");

            List<string> exportList = new List<string>();
            // The list fixes which files are written and in what order, for example four walk
            // sheets, then field damage, then the side-view motions.
            if (exportWalk.isOn | forceAll)
            {
                exportList.Add(Animations.Down);
                exportList.Add(Animations.Up);
                exportList.Add(Animations.Left);
                exportList.Add(Animations.Right);
            }
            if (exportFieldDamage.isOn | forceAll) exportList.Add(Animations.FieldDamage);
            if (exportSideView.isOn | forceAll)
            {
                exportList.Add(Animations.Advance);
                exportList.Add(Animations.Wait);
                exportList.Add(Animations.Chant);
                exportList.Add(Animations.Defence);
                exportList.Add(Animations.Damage);
                exportList.Add(Animations.Avoid);
                exportList.Add(Animations.Trust);
                exportList.Add(Animations.Swing);
                exportList.Add(Animations.Projectile);
                exportList.Add(Animations.Skill);
                exportList.Add(Animations.Magic);
                exportList.Add(Animations.Item);
                exportList.Add(Animations.Escape);
                exportList.Add(Animations.Win);
                exportList.Add(Animations.Lose);
                exportList.Add(Animations.State);
                exportList.Add(Animations.Sleep);
                exportList.Add(Animations.Dead);
            }
            if (exportFaceAndPicture.isOn | forceAll)
            {
                exportList.Add(Animations.Face);
                exportList.Add(Animations.Picture);
            }

            foreach(string motion in exportList)
            {
                // Every listed motion must already be rendered; otherwise this throws, and files
                // written earlier in the loop stay on disk.
                if (!renderedTextures.IsRendered(motion))
                    throw new Exception("Not yet rendered: " + motion);

                string prefix = "";
                // The frame count in use becomes part of most file names. For example, base name
                // hero with 3 damage frames gives hero_fielddamage_3.png.
                string numFramesInUse = dataManager.NumFrameInUse(motion).ToString();
                string fileExt = "png";
                // The case labels require the Animations members to be constant strings, and any
                // motion not covered here reaches default and throws.
                switch (motion)
                {
                    case Animations.Down:
                    case Animations.Up:
                    case Animations.Left:
                    case Animations.Right:
                        // For example, the Down motion with 4 frames becomes hero_walk_ followed
                        // by the motion's name and _4.
                        prefix = baseNameText + "_walk_" + motion + "_" + numFramesInUse;
                        break;
                    case Animations.FieldDamage:
                        prefix = baseNameText + "_fielddamage_" + numFramesInUse;
                        break;
                    // These motions are written under their own fixed words rather than their
                    // motion names.
                    case Animations.Avoid:
                        prefix = baseNameText + "_evade_" + numFramesInUse;
                        break;
                    case Animations.Trust:
                        prefix = baseNameText + "_thrust_" + numFramesInUse;
                        break;
                    case Animations.Lose:
                        prefix = baseNameText + "_near_fallen_" + numFramesInUse;
                        break;
                    case Animations.Dead:
                        prefix = baseNameText + "_fallen_" + numFramesInUse;
                        break;
                    case Animations.State:
                        prefix = baseNameText + "_status_ailment_" + numFramesInUse;
                        break;
                    case Animations.Defence:
                        prefix = baseNameText + "_defend_" + numFramesInUse;
                        break;
                    case Animations.Sleep:
                    case Animations.Advance:
                    case Animations.Wait:
                    case Animations.Chant:
                    case Animations.Damage:
                    case Animations.Swing:
                    case Animations.Projectile:
                    case Animations.Skill:
                    case Animations.Magic:
                    case Animations.Item:
                    case Animations.Escape:
                    case Animations.Win:
                        // The remaining side-view motions use their own names, for example hero_
                        // followed by the motion name and the frame count.
                        prefix = baseNameText + "_" + motion + "_" + numFramesInUse;
                        break;
                    case Animations.Face:
                        // Face and picture names carry no frame count, and the base name comes
                        // after the fixed word rather than before it.
                        prefix = "charaface_" + baseNameText;
                        break;
                    case Animations.Picture:
                        // The prefix is followed directly by the base name, so hero becomes
                        // charaupperbodyhero.png.
                        prefix = "charaupperbody" + baseNameText;
                        break;

                    default:
                        throw new Exception();
                }
                string fileName = prefix + "." + fileExt;
                string path = Path.Combine(dir, fileName);

                try
                {
                    // The final, possibly composited texture is encoded to PNG and written over
                    // any existing file at that path.
                    File.WriteAllBytes(path, renderedTextures.FinalTexture(motion).EncodeToPNG());
                }
                catch (Exception e)
                {
                    // On a write error the progress dialog is swapped for an error dialog, the
                    // path and exception are logged, and the loop continues with the next motion.
                    renderingDialog.Hide();
                    ShowDialog("DIALOG_TITLE_ERROR", "BLANK", null, null, false, true, "", false, null);
                    Console.WriteLine("Export error: " + path);
                    Console.WriteLine(e);
                }

                // Yielding once per file spreads the writes over frames so the dialog keeps
                // updating.
                yield return null;
            }

            // The callback runs after the last file, including when some writes failed.
            complete();
        }
    }
}
