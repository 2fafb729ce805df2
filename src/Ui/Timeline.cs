using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SELLEREN.VrmCC.Ui
{
    /// <summary>
    /// Row of rendered frames of the current motion. Each frame can be checked as in use, one used
    /// frame carries the start mark, and one frame is selected. Play/pause, frame settings and
    /// frame reset are raised as events; the owner stores the data and feeds it back with
    /// UpdateFrameSetting.
    /// </summary>
    public class Timeline : MonoBehaviour
    {
        /// <summary>
        /// 0: the check would leave no frame in use; 1: it would pass FrameLimit.
        /// </summary>
        public class FrameCheckWarningEvent : UnityEvent<int> { }

        public class CheckChangedEvent : UnityEvent<int, bool> { }

        /// <summary>
        /// Copied once per frame into frameContainer; it may be a prefab or an inactive object.
        /// </summary>
        [SerializeField] private TimelineFrame frameTemplate;
        [SerializeField] private Transform frameContainer;
        [SerializeField] private IconToggle playToggle;
        [SerializeField] private Button settingsButton;
        [SerializeField] private Button resetButton;

        public UnityEvent onSelect = new UnityEvent();
        public CheckChangedEvent onCheckChanged = new CheckChangedEvent();
        public FrameCheckWarningEvent onCheckWarning = new FrameCheckWarningEvent();
        public UnityEvent onShowSettings = new UnityEvent();
        public UnityEvent onFrameReset = new UnityEvent();
        public UnityEvent onPlay = new UnityEvent();
        public UnityEvent onPause = new UnityEvent();

        private readonly List<TimelineFrame> _frames = new List<TimelineFrame>();
        private readonly List<Texture2D> _textures = new List<Texture2D>();
        private int _currentFrame;
        private bool _enable = true;
        private int _frameWidth = 1;
        private int _frameHeight = 1;

        public int NumFrame => _frames.Count;

        public int CurrentFrame => _currentFrame;

        /// <summary>
        /// Number of frames checked as in use.
        /// </summary>
        public int CheckedFrame
        {
            get
            {
                var count = 0;
                foreach (var frame in _frames)
                {
                    if (frame.Check.isOn)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        public int FrameWidth
        {
            set
            {
                _frameWidth = value;
                UpdateAspect();
            }
        }

        public int FrameHeight
        {
            set
            {
                _frameHeight = value;
                UpdateAspect();
            }
        }

        /// <summary>
        /// Most frames the user may check; unlimited until set.
        /// </summary>
        public int FrameLimit { get; set; } = int.MaxValue;

        /// <summary>
        /// Wired here rather than in Start, since the owner may call Enable before this Start.
        /// </summary>
        private void Awake()
        {
            settingsButton.onClick.AddListener(() => onShowSettings.Invoke());
            resetButton.onClick.AddListener(() => onFrameReset.Invoke());
            playToggle.onValueChanged.AddListener(() =>
            {
                if (playToggle.On)
                {
                    onPlay.Invoke();
                }
                else
                {
                    onPause.Invoke();
                }
            });
        }

        private void OnDestroy()
        {
            foreach (var texture in _textures)
            {
                if (texture != null)
                {
                    Destroy(texture);
                }
            }
            _textures.Clear();
        }

        /// <summary>
        /// Makes numFrame cells. Existing cells and their textures are kept for reuse; extra ones
        /// are destroyed. The selection stays where it was if still in range.
        /// </summary>
        public void ResetFrames(int numFrame)
        {
            while (_frames.Count > numFrame)
            {
                var last = _frames.Count - 1;
                Destroy(_frames[last].gameObject);
                if (_textures[last] != null)
                {
                    Destroy(_textures[last]);
                }
                _frames.RemoveAt(last);
                _textures.RemoveAt(last);
            }

            while (_frames.Count < numFrame)
            {
                AddFrame();
            }

            _currentFrame = Mathf.Clamp(_currentFrame, 0, Mathf.Max(0, numFrame - 1));
            UpdateSelection();
        }

        private void AddFrame()
        {
            var index = _frames.Count;
            var frame = Instantiate(frameTemplate.gameObject, frameContainer).GetComponent<TimelineFrame>();
            frame.gameObject.SetActive(true);
            frame.SetNumber(index + 1);
            frame.SetAspect(Aspect);
            frame.SetInUse(false);
            frame.SetStart(false);
            frame.Enable(_enable);
            frame.Check.onValueChanged.AddListener(isOn => CheckChanged(index, isOn));
            frame.Select.onClick.AddListener(() => SetSelectedFrame(index));
            _frames.Add(frame);
            _textures.Add(null);
        }

        /// <summary>
        /// Renders the camera into its target and copies the result into the frame's texture,
        /// which the timeline keeps; a texture of the same size is reused.
        /// </summary>
        public void RenderToTexture2D(int index, Camera renderCamera, int width, int height)
        {
            var texture = _textures[index];
            if (texture == null || texture.width != width || texture.height != height)
            {
                if (texture != null)
                {
                    Destroy(texture);
                }
                texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
                texture.filterMode = FilterMode.Point;
                _textures[index] = texture;
            }

            var previous = RenderTexture.active;
            // Render must come before ReadPixels, which reads from RenderTexture.active.
            renderCamera.Render();
            RenderTexture.active = renderCamera.targetTexture;
            texture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            texture.Apply();
            RenderTexture.active = previous;

            _frames[index].Show(texture);
        }

        /// <summary>
        /// Null for a frame out of range or not rendered yet.
        /// </summary>
        public Texture2D TextureAt(int index)
            => index >= 0 && index < _textures.Count ? _textures[index] : null;

        public Texture2D CurrentTexture()
            => TextureAt(_currentFrame);

        /// <summary>
        /// Shows the stored frame settings without raising events. useIn holds 1 for each frame in
        /// use; start counts frames in use only (2 marks the third frame in use), as FrameData does.
        /// </summary>
        public void UpdateFrameSetting(List<int> useIn, int start)
        {
            var used = 0;
            for (var i = 0; i < _frames.Count; i++)
            {
                var inUse = useIn != null && i < useIn.Count && useIn[i] == 1;
                _frames[i].SetInUse(inUse);
                _frames[i].SetStart(inUse && used == start);
                if (inUse)
                {
                    used++;
                }
            }
        }

        /// <summary>
        /// Selects the frame and raises onSelect, as a click on it does.
        /// </summary>
        public void SetSelectedFrame(int index)
        {
            _currentFrame = Mathf.Clamp(index, 0, Mathf.Max(0, _frames.Count - 1));
            UpdateSelection();
            onSelect.Invoke();
        }

        /// <summary>
        /// Shows the play control as stopped without raising onPause.
        /// </summary>
        public void StopWithoutNotify()
            => playToggle.On = false;

        public void Enable(bool value)
        {
            _enable = value;
            foreach (var frame in _frames)
            {
                frame.Enable(value);
            }
            // Through the Toggle itself: IconToggle.Interactable needs its Start to have run.
            playToggle.GetComponent<Toggle>().interactable = value;
            settingsButton.interactable = value;
            resetButton.interactable = value;
        }

        /// <summary>
        /// The user's check has already changed the toggle. A check that would leave no frame in
        /// use, or more than FrameLimit, is put back with a warning, as FrameStatus does.
        /// </summary>
        private void CheckChanged(int index, bool isOn)
        {
            var count = CheckedFrame;
            if (!isOn && count < 1)
            {
                _frames[index].SetInUse(true);
                onCheckWarning.Invoke(0);
            }
            else if (isOn && count > FrameLimit)
            {
                _frames[index].SetInUse(false);
                onCheckWarning.Invoke(1);
            }
            else
            {
                onCheckChanged.Invoke(index, isOn);
            }
        }

        private void UpdateSelection()
        {
            for (var i = 0; i < _frames.Count; i++)
            {
                _frames[i].SetSelected(i == _currentFrame);
            }
        }

        private float Aspect
            => _frameWidth > 0 && _frameHeight > 0 ? (float)_frameWidth / _frameHeight : 1;

        private void UpdateAspect()
        {
            foreach (var frame in _frames)
            {
                frame.SetAspect(Aspect);
            }
        }
    }
}
