/*
 * A dialog for choosing a frame-settings preset, looked up by altName in the scene's data manager.
 * It keeps two indices: _currentSelectedPreset is the committed choice exposed as Preset, and
 * _selectedPreset follows the dropdown while the dialog is open. Each dropdown change loads that
 * preset and writes its width, height and two frame maximums into the input fields. Show resets
 * both the index and the fields to the committed preset, so a pick that was never confirmed is
 * discarded. OK commits only a changed pick; an unchanged one takes the cancel path.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SELLEREN.VrmCC.Data;

namespace SELLEREN.VrmCC.Ui
{
    /// <summary>
    /// モーダル・ダイアログ
    /// </summary>
    public class FrameSettingsDialog : MonoBehaviour
    {
        public UnityEvent onAccepted = new UnityEvent();
        public UnityEvent onRejected = new UnityEvent();
        [SerializeField] Button okButton;
        [SerializeField] Button cancelButton;
        [SerializeField] SceneBase scene;
        [SerializeField] Dropdown presetSelector;
        [SerializeField] InputWithLabel width;
        [SerializeField] InputWithLabel height;
        [SerializeField] InputWithLabel numStatusFrame;
        [SerializeField] InputWithLabel numAttackFrame;
        /// <summary>
        /// This key is passed to every DataManager preset lookup, so it selects which preset set
        /// this dialog edits.
        /// </summary>
        [SerializeField] private string altName;
        private int _selectedPreset;
        private int _currentSelectedPreset;
        public int Preset => _currentSelectedPreset;

        private void Awake()
        {
            okButton.onClick.AddListener(Accepted);
            cancelButton.onClick.AddListener(Rejected);

            // This listener fires only on user changes, because Start and Show set the dropdown
            // with SetValueWithoutNotify.
            presetSelector.onValueChanged.AddListener(index =>
            {
                _selectedPreset = index;
                UpdatePresetValues(scene.DataManager().Preset(altName, _selectedPreset));
            });
        }

        private void Start()
        {
            // Both indices start from the data manager's stored selection for altName, so at first
            // there is nothing to commit.
            _selectedPreset = _currentSelectedPreset = scene.DataManager().SelectedPreset(altName);
            presetSelector.SetValueWithoutNotify(_selectedPreset);
            var preset = scene.DataManager().Preset(altName, _selectedPreset);
            UpdatePresetValues(preset);
        }

        /// <summary>
        /// ダイアログを表示する
        /// </summary>
        public void Show()
        {
            // SetValueWithoutNotify does not fire the onValueChanged listener, so the selection and
            // the field values are refreshed explicitly.
            _selectedPreset = _currentSelectedPreset;
            presetSelector.SetValueWithoutNotify(_currentSelectedPreset);
            var preset = scene.DataManager().Preset(altName, _currentSelectedPreset);
            UpdatePresetValues(preset);
            gameObject.SetActive(true);
        }

        /// <summary>
        /// ダイアログを非表示にする
        /// </summary>
        public void Hide()
            => gameObject.SetActive(false);

        /// <summary>
        /// okボタンを押下した際の処理
        /// </summary>
        public void Accepted()
        {
            // Example: the committed preset is 1 and the user leaves or reselects 1; then
            // onRejected fires instead of onAccepted, so onAccepted listeners only see real
            // changes.
            if (_selectedPreset == _currentSelectedPreset)
            {
                Rejected();
                return;
            }

            // The index is committed before onAccepted is invoked, so listeners that read Preset
            // get the new index.
            _currentSelectedPreset = _selectedPreset;
            onAccepted.Invoke();
            Hide();
        }

        /// <summary>
        /// キャンセルボタンを押下した際の処理
        /// </summary>
        public void Rejected()
        {
            onRejected.Invoke();
            Hide();
        }

        private void UpdatePresetValues(FrameSettingPreset preset)
        {
            // The numeric preset values are shown as their ToString text in the input fields.
            width.Value = preset.size.width.ToString();
            height.Value = preset.size.height.ToString();
            numStatusFrame.Value = preset.frame.statusMax.ToString();
            numAttackFrame.Value = preset.frame.attackMax.ToString();
        }
    }
}
