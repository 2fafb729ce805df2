/*
 * Connects Unity UI controls (direction and side-view dropdowns, four expression sliders, outline,
 * wait and spring-bone toggles, a stable-time slider) to public events, and reports which motion
 * name the current selections point at. Awake creates the typed events and finds each slider's
 * SliderPointerUpHelper, then Start subscribes forwarding delegates, so listeners on the typed
 * events belong after Awake. The mode property shows or hides control groups, and MotionName maps
 * mode plus dropdown value to a name from the constructor's table. Enable and the WithoutNotify
 * setters lock controls or restore values without raising change events.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace SELLEREN.VrmCC.Ui
{
    public class ControlPanel : MonoBehaviour
    {
        [SerializeField] GameObject directionGroup;
        [SerializeField] GameObject sideViewGroup;
        [SerializeField] GameObject blendScrollView;
        [SerializeField] GameObject hLine;
        [SerializeField] Dropdown directionSelector;
        [SerializeField] Dropdown sideViewSelector;
        /// <summary>
        /// Expression sliders; their values are read live through the properties below and
        /// forwarded on change by the listeners attached in Start.
        /// </summary>
        [SerializeField] Slider sliderJoy, sliderAngry, sliderSorrow, sliderFun;
        [SerializeField] Toggle outline;
        [SerializeField] Toggle wait;
        [SerializeField] Slider sliderStableTime;
        [SerializeField] Toggle springBone;
       
        public float JoyValue{ get { return sliderJoy.value; } }
        public float AngryValue { get { return sliderAngry.value; } }
        public float SorrowValue { get { return sliderSorrow.value; } }
        public float FunValue { get { return sliderFun.value; } }
        public float StableTime { get { return sliderStableTime.value; } }
        public bool SpringBone { get { return springBone.isOn; } }

        /// <summary>
        /// These values are the keys of motionNamebyMode and the cases of the mode setter and
        /// MotionName; they are stored as int in _mode, so a value outside these five reaches no
        /// case.
        /// </summary>
        enum Mode
        {
            Walk,
            FieldDamage,
            SideView,
            Face,
            Picture,
        }

        /// <summary>
        /// Starts at 0, which is Walk, so assigning Walk before any other mode returns early and
        /// leaves the groups as the scene set them.
        /// </summary>
        int _mode;
        bool _enable;
        /// <summary>
        /// Built in the constructor; maps each mode to the motion names a selector value can pick.
        /// </summary>
        Dictionary<int, string[]> motionNamebyMode;
#region Event
        /// <summary>
        /// Raised with no argument when either dropdown changes; listeners can call MotionName to
        /// learn the new choice. This and the onPointerUp events are plain UnityEvent fields that
        /// Awake does not create.
        /// </summary>
        public UnityEvent onChangState;

        /// <summary>
        /// The typed event classes declared here are instantiated in Awake, which replaces any
        /// object these fields already held.
        /// </summary>
        public class ChangeOutlineEvent : UnityEvent<bool>
        {
        }
        public ChangeOutlineEvent onChangeOutline;

        public class ChangeWaitEvent : UnityEvent<bool>
        {
        }
        public ChangeWaitEvent onChangeWait;

        public class ChangeJoyValueEvent : UnityEvent<float>
        {

        }
        public ChangeJoyValueEvent onChangJoyValue;

        public class ChangeAngryValueEvent : UnityEvent<float>
        {

        }
        public ChangeAngryValueEvent onChangAngryValue;

        public class ChangeSorrowValueEvent : UnityEvent<float>
        {

        }
        public ChangeSorrowValueEvent onChangSorrowValue;

        public class ChangeFunValueEvent : UnityEvent<float>
        {

        }
        public ChangeFunValueEvent onChangFunValue;

        /// <summary>
        /// Pointer-up forwarding for the four expression sliders is attached lazily, once each
        /// helper raises onEnabled; see JoySliderEnabled.
        /// </summary>
        private SliderPointerUpHelper _joySliderPointerUpHelper;
        public UnityEvent onPointerUpJoy;

        private SliderPointerUpHelper _angrySliderPointerUpHelper;
        public UnityEvent onPointerUpAngry;

        private SliderPointerUpHelper _sorrowSliderPointerUpHelper;
        public UnityEvent onPointerUpSorrow;

        private SliderPointerUpHelper _funSliderPointerUpHelper;
        public UnityEvent onPointerUpFun;
       
        public class ChangeStableTimeEvent : UnityEvent<float>
        {
        }
		public ChangeStableTimeEvent onChangeStableTime;

		public class ChangeSpringBoneEvent : UnityEvent<bool>
		{
		}
		public ChangeSpringBoneEvent onChangeSpringBone;

        /// <summary>
        /// Unlike the expression sliders, this helper's pointer-up is forwarded directly from
        /// Start.
        /// </summary>
        private SliderPointerUpHelper _stableTimeSliderPointerUpHelper;
        public UnityEvent onPointerUpStableTime;
#endregion

        /// <summary>
        /// The value last passed to Enable(bool).
        /// </summary>
        public bool enable
        {
            get
            {
                return _enable;
            }
        }
        /// <summary>
        /// Setting the current value does nothing. Walk shows the direction dropdown and the line,
        /// FieldDamage hides everything, SideView shows the side-view dropdown, and Face and
        /// Picture show the blend-shape scroll view. SideView, Face and Picture leave hLine as the
        /// previous mode left it: Walk then SideView keeps the line visible, FieldDamage then
        /// SideView keeps it hidden.
        /// </summary>
        public int mode
        {
            get
            {
                return _mode;
            }
            set
            {
                if (_mode == value) return;
                _mode = value;
                switch ((Mode)_mode)
                {

                    case Mode.Walk:

                        directionGroup.SetActive(true);
                        sideViewGroup.SetActive(false);
                        blendScrollView.SetActive(false);
                        hLine.SetActive(true);
                        break;
                    case Mode.FieldDamage:

                        directionGroup.SetActive(false);
                        sideViewGroup.SetActive(false);
                        blendScrollView.SetActive(false);
                        hLine.SetActive(false);
                        break;
                    case Mode.SideView:

                        directionGroup.SetActive(false);
                        sideViewGroup.SetActive(true);
                        blendScrollView.SetActive(false);
                        break;
                    case Mode.Face:
                    case Mode.Picture:
                        directionGroup.SetActive(false);
                        sideViewGroup.SetActive(false);
                        blendScrollView.SetActive(true);
                        break;
                }
            }
        }

        /// <summary>
        /// Walk and SideView index their name arrays by the matching dropdown's value, the other
        /// modes take their single entry, and an unknown mode gives "neutral". For example, Walk
        /// with direction value 2 yields "left", SideView with value 3 yields "defence". A dropdown
        /// value past the end of its array throws IndexOutOfRangeException, so option order and
        /// count must match the constructor's arrays.
        /// </summary>
        public string MotionName()
        {
            switch ((Mode)_mode)
            {

                case Mode.Walk:


                    return motionNamebyMode[_mode][directionSelector.value];
                case Mode.FieldDamage:

                    return motionNamebyMode[_mode][0];
                case Mode.SideView:

                    return motionNamebyMode[_mode][sideViewSelector.value];
                case Mode.Face:

                    return motionNamebyMode[_mode][0];
                case Mode.Picture:
                    return motionNamebyMode[_mode][0];
                default:
					return "neutral";
            }
        }

        /// <summary>
        /// Runs before Start, so the events and helper references exist when Start attaches
        /// listeners; each of the five sliders is expected to carry a SliderPointerUpHelper, since
        /// Start dereferences every helper.
        /// </summary>
        void Awake()
        {
            onChangeOutline = new ChangeOutlineEvent();
            onChangeWait = new ChangeWaitEvent();
            onChangJoyValue = new ChangeJoyValueEvent();
            onChangAngryValue = new ChangeAngryValueEvent();
            onChangSorrowValue = new ChangeSorrowValueEvent();
            onChangFunValue = new ChangeFunValueEvent();
            onChangeStableTime = new ChangeStableTimeEvent();
            onChangeSpringBone = new ChangeSpringBoneEvent();

            _joySliderPointerUpHelper = sliderJoy.GetComponent<SliderPointerUpHelper>();
            _angrySliderPointerUpHelper = sliderAngry.GetComponent<SliderPointerUpHelper>();
            _sorrowSliderPointerUpHelper = sliderSorrow.GetComponent<SliderPointerUpHelper>();
            _funSliderPointerUpHelper = sliderFun.GetComponent<SliderPointerUpHelper>();
            _stableTimeSliderPointerUpHelper = sliderStableTime.GetComponent<SliderPointerUpHelper>();
        }

        /// <summary>
        /// Each control's change callback is forwarded to the matching public event; sliders and
        /// toggles pass their new value through unchanged, while dropdown changes raise
        /// onChangState without the index.
        /// </summary>
        void Start()
        {
            directionSelector.onValueChanged.AddListener(delegate
            {
                onChangState.Invoke();
            });
            sideViewSelector.onValueChanged.AddListener(delegate
            {
                onChangState.Invoke();
            });

            sliderJoy.onValueChanged.AddListener(delegate (float value) {
                onChangJoyValue.Invoke(value);
            });
            sliderAngry.onValueChanged.AddListener(delegate (float value) {
                onChangAngryValue.Invoke(value);
            });
            sliderSorrow.onValueChanged.AddListener(delegate (float value) {
                onChangSorrowValue.Invoke(value);
            });
            sliderFun.onValueChanged.AddListener(delegate (float value) {
                onChangFunValue.Invoke(value);
            });

            // Pointer-up listeners for these sliders are not attached here; each SliderEnabled
            // handler adds one once its helper reports onEnabled.
            _joySliderPointerUpHelper.onEnabled.AddListener(JoySliderEnabled);
            _angrySliderPointerUpHelper.onEnabled.AddListener(AngrySliderEnabled);
            _sorrowSliderPointerUpHelper.onEnabled.AddListener(SorrowSliderEnabled);
            _funSliderPointerUpHelper.onEnabled.AddListener(FunSliderEnabled);

            outline.onValueChanged.AddListener(delegate (bool isOn) {
                onChangeOutline.Invoke(isOn);
            });
            wait.onValueChanged.AddListener(delegate (bool isOn) {
                onChangeWait.Invoke(isOn);
            });
            sliderStableTime.onValueChanged.AddListener(delegate (float value) {
                onChangeStableTime.Invoke(value);
            });
            springBone.onValueChanged.AddListener(delegate (bool isOn) {
                onChangeSpringBone.Invoke(isOn);
            });

            _stableTimeSliderPointerUpHelper.onSliderPointerUp.AddListener(delegate {
                onPointerUpStableTime.Invoke();
            });
		}

        /// <summary>
        /// Attaches the pointer-up forwarder and then unsubscribes itself, so the forwarder is
        /// added only once even if onEnabled fires again; the Angry, Sorrow and Fun handlers below
        /// repeat this pattern for their own sliders and events.
        /// </summary>
        void JoySliderEnabled()
        {
            _joySliderPointerUpHelper.onSliderPointerUp.AddListener(delegate {
                onPointerUpJoy.Invoke();
            });
            _joySliderPointerUpHelper.onEnabled.RemoveListener(JoySliderEnabled);
        }

        void AngrySliderEnabled()
        {
            _angrySliderPointerUpHelper.onSliderPointerUp.AddListener(delegate {
                onPointerUpAngry.Invoke();
            });
            _angrySliderPointerUpHelper.onEnabled.RemoveListener(AngrySliderEnabled);
        }

        void SorrowSliderEnabled()
        {
            _sorrowSliderPointerUpHelper.onSliderPointerUp.AddListener(delegate {
                onPointerUpSorrow.Invoke();
            });
            _sorrowSliderPointerUpHelper.onEnabled.RemoveListener(SorrowSliderEnabled);
        }

        void FunSliderEnabled()
        {
            _funSliderPointerUpHelper.onSliderPointerUp.AddListener(delegate {
                onPointerUpFun.Invoke();
            });
            _funSliderPointerUpHelper.onEnabled.RemoveListener(FunSliderEnabled);
        }

        /// <summary>
        /// Records the flag read by the enable property and sets interactable on every control;
        /// group visibility for the mode and the current control values are left unchanged.
        /// </summary>
        public void Enable(bool value)
        {
            _enable = value;
            directionSelector.interactable = value;
            sideViewSelector.interactable = value;
            sliderJoy.interactable = value;
            sliderAngry.interactable = value;
            sliderSorrow.interactable = value;
            sliderFun.interactable = value;
            outline.interactable = value;
            wait.interactable = value;
            sliderStableTime.interactable = value;
            springBone.interactable = value;
        }

        /// <summary>
        /// Writes the four expression sliders without raising their change events, so restoring
        /// saved values is not sent back to listeners as if the user had edited them.
        /// </summary>
        public void RestoreBlendShape(float joy, float angry, float sorrow, float fun)
        {
            sliderJoy.SetValueWithoutNotify(joy);
            sliderAngry.SetValueWithoutNotify(angry);
            sliderSorrow.SetValueWithoutNotify(sorrow);
            sliderFun.SetValueWithoutNotify(fun);
        }

        /// <summary>
        /// The WithoutNotify setters below likewise update one control without firing its
        /// forwarding event.
        /// </summary>
        public void SetOutlineWithoutNotify(bool value)
        {
            outline.SetIsOnWithoutNotify(value);
        }

        public void SetWaitWithoutNotify(bool value)
        {
            wait.SetIsOnWithoutNotify(value);
        }

        public void SetStableTimeWithoutNotify(float value)
        {
            sliderStableTime.SetValueWithoutNotify(value);
        }

        public void SetSpringBoneWithoutNotify(bool value)
        {
            springBone.SetIsOnWithoutNotify(value);
        }

        /// <summary>
        /// The table is filled in the constructor, so it exists as soon as the component object is
        /// created; array positions are the dropdown indices MotionName uses, e.g. Walk index 1 is
        /// "up" and SideView index 0 is "advance".
        /// </summary>
        public ControlPanel()
        {
            motionNamebyMode = new Dictionary<int, string[]>()
            {
                {(int)Mode.Walk, new string[]{"down", "up", "left", "right"}},
                {(int)Mode.FieldDamage, new string[]{"fieldDamage"}},
                {(int)Mode.SideView, new string[] {"advance", "wait", "chant", "defence", "damage", "avoid", "trust", "swing", "projectile", "skill", "magic", "item", "escape", "win", "lose", "state", "sleep", "dead"}},
                {(int)Mode.Face, new string[] {"face"}},
                {(int)Mode.Picture, new string[] {"picture"}},
            };
        }
    }
}
