/*
 * Tweens a transform's position, rotation or scale between two vectors. AnimationScript holds the
 * shared curve, loop mode, speed and physics flag; in Start it initialises each AnimationData with
 * itself. After that, each Update or FixedUpdate (chosen by animatePhysics) advances every entry
 * by the scaled delta and fires step callbacks whose registered time was crossed. Each
 * AnimationData runs a small state machine: a start delay, running with a normalized time clamped
 * to 0..1 toward destAnimTime, and an end delay. On reaching the end, the loop type decides
 * whether it stays, reverses or restarts. With physics on, moves and rotations go through a
 * kinematic Rigidbody.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ToolScripts
{
    [Serializable]
    public class AnimationData
    {
        public enum AnimState
        {
            Started,
            Running,
            Finished
        }

        /// <summary>
        /// Supplies the curve and loop type; it is set only by Init, so UpdateAnimTime and
        /// ResetAnimation must come after Init.
        /// </summary>
        private AnimationScript _baseScript;

        public bool localSpace = true;
        public Transform transform;

        private AnimState _animState;
        public AnimationType animationType;
        public Vector3 startValue;
        public Vector3 destValue;
        public Vector3 currentValue;
        /// <summary>
        /// Taken from the authored values before any delta offset, and used when an incremental
        /// loop restarts.
        /// </summary>
        private Vector3 _animDistance;
        public Action onAnimationStarted;
        public Action onAnimationFinished;

        private float _animTime;

        /// <summary>
        /// The end the time moves toward: 1 runs forward and 0 runs backward. Init sets it to 1,
        /// and PingPong flips it.
        /// </summary>
        public int destAnimTime;
        public float timeOffset;
        public bool incremental;
        public bool useDestValueAsDelta;
        public float delayOnStart;
        public float delayOnFinish;

        private float _currentDelayTime;
        private Rigidbody _rigidbody;

        public Vector3 Position
        {
            get { return !localSpace ? transform.position : transform.localPosition; }
            set
            {
                if (_rigidbody)
                {
                    if (localSpace)
                    {
                        var deltaPos = value - transform.localPosition;
                        // Dividing lossy by local scale gives the parent's scale per axis, so a
                        // local delta of 1 under a parent scale of 2 becomes 2 world units before
                        // rotation.
                        var transformedDelta = new Vector3(deltaPos.x * (transform.lossyScale.x / transform.localScale.x),
                            deltaPos.y * (transform.lossyScale.y / transform.localScale.y),
                            deltaPos.z * (transform.lossyScale.z / transform.localScale.z));

                        //local to world rotations is the reversed rotation, so we go from local to world
                        transformedDelta = transform.rotation * Quaternion.Inverse(transform.localRotation) * transformedDelta;
                        var transformedNewPos = transform.position + transformedDelta;


                        // A kinematic body is moved with MovePosition instead of by writing the
                        // transform directly.
                        _rigidbody.MovePosition(transformedNewPos);
                    }
                    else
                        _rigidbody.MovePosition(value);
                }
                else
                {
                    if (localSpace)
                        transform.localPosition = value;
                    else
                        transform.position = value;
                }
            }
        }

        public Vector3 Rotation
        {
            get { return !localSpace ? transform.eulerAngles : transform.localEulerAngles; }
            set
            {
                if (_rigidbody)
                {
                    // MoveRotation needs a world rotation, so the change measured in the chosen
                    // space is added to the world angles.
                    var deltaRot = value - Rotation;
                    var newRot = transform.eulerAngles + deltaRot;
                    _rigidbody.MoveRotation(Quaternion.Euler(newRot));
                }
                else
                {
                    if (localSpace)
                        transform.localEulerAngles = value;
                    else
                        transform.eulerAngles = value;
                }
            }
        }

        public Vector3 Scale
        {
            get
            {
                return localSpace ? transform.localScale : transform.lossyScale;
            }
            set
            {
                if (localSpace)
                {
                    transform.localScale = value;
                }
                else
                {
                    var lossy = transform.lossyScale;
                    var localScale = transform.localScale;
                    // Rescales local scale by target over current lossy per axis, e.g. local 1,
                    // lossy 2, target 4 gives local 2.
                    localScale = new Vector3(localScale.x * value.x / lossy.x, localScale.y * value.y / lossy.y, localScale.z * value.z / lossy.z);
                    transform.localScale = localScale;
                }

                if (_rigidbody)
                    _rigidbody.WakeUp();
            }
        }

        public void Init(AnimationScript baseScript, bool animatePhysics)
        {
            _baseScript = baseScript;
            // Measured before the delta offset below, so it stays the authored span.
            _animDistance = destValue - startValue;
            if (animatePhysics)
            {
                // A body already on the object, e.g. from another animation of it, is reused, as
                // an object holds only one.
                _rigidbody = transform.GetComponent<Rigidbody>();
                if (!_rigidbody)
                    _rigidbody = transform.gameObject.AddComponent<Rigidbody>();
                _rigidbody.useGravity = false;
                _rigidbody.isKinematic = true;
            }
            // Current value of whichever channel is animated.
            var animTransformVector = animationType == AnimationType.Move ? Position : (animationType == AnimationType.Rotate ? Rotation : Scale);

            if (useDestValueAsDelta)
            {
                // In delta mode both ends shift by the current value, e.g. a position of (5,0,0)
                // with start 0 and dest (0,2,0) animates from (5,0,0) to (5,2,0).
                startValue += animTransformVector; destValue += animTransformVector;
            }
            destAnimTime = 1;
            // The offset becomes the starting normalized time; the first running step clamps it
            // into 0..1.
            _animTime = timeOffset;
        }

        private Vector3 Evaluate(float animStep)
        {
            // Unclamped, so curve values outside 0..1 overshoot past the end values.
            return Vector3.LerpUnclamped(startValue, destValue, animStep);
        }

        private void UpdateAnimation(float currentStep)
        {
            currentValue = Evaluate(currentStep);

            switch (animationType)
            {
                case AnimationType.Move:
                    Position = currentValue;
                    break;
                case AnimationType.Rotate:
                    Rotation = currentValue;
                    break;
                case AnimationType.Scale:
                default:
                    Scale = currentValue;
                    break;
            }
        }

        public float UpdateAnimTime(float timeDelta)
        {
            // During the start delay the curve(0) pose is held and 0 is returned; once the delay
            // ends, the frame fires the start callback and poses at the current time without
            // advancing it.
            if (_animState == AnimState.Started)
            {
                if (_currentDelayTime < delayOnStart)
                {
                    _currentDelayTime += timeDelta;
                    UpdateAnimation(_baseScript.animationCurve.Evaluate(0));
                    return 0;
                }
                else
                {
                    onAnimationStarted?.Invoke();
                    _currentDelayTime = 0;
                    _animState = AnimState.Running;
                }
            }
            else if (_animState == AnimState.Finished)
            {
                // The curve(1) pose is held for delayOnFinish, then running resumes; PingPong
                // enters this state when it turns back from 1.
                if (_currentDelayTime < delayOnFinish)
                {
                    _currentDelayTime += timeDelta;
                    UpdateAnimation(_baseScript.animationCurve.Evaluate(1));
                    return 0;
                }
                _currentDelayTime = 0;
                _animState = AnimState.Running;
            }
            else
            {
                var previousTime = _animTime;
                // The direction follows destAnimTime, e.g. a step of 0.1 toward 0 from 0.5 gives
                // 0.4.
                _animTime += timeDelta * (destAnimTime == 0 ? -1 : 1);
                _animTime = Mathf.Clamp(_animTime, 0, 1);
                // Only the step that reaches the end finishes, so a Once animation resting there
                // calls back once.
                if (previousTime != _animTime && Mathf.Abs(_animTime - destAnimTime) < Mathf.Epsilon)
                {
                    FinishAnimation();
                }
            }
            UpdateAnimation(_baseScript.animationCurve.Evaluate(_animTime));
            return _animTime;
        }

        public void ResetAnimation()
        {
            _animTime = 0;
            _currentDelayTime = 0;
            _animState = AnimState.Started;
            UpdateAnimation(_baseScript.animationCurve.Evaluate(_animTime));
        }

        private void FinishAnimation()
        {
            // The callback fires before the loop type changes the state.
            onAnimationFinished?.Invoke();
            if (_baseScript.loopType == LoopType.Once)
            {
                //Do Nothing
            }
            else if (_baseScript.loopType == LoopType.PingPong)
            {
                destAnimTime = destAnimTime == 0 ? 1 : 0;
                // Heading back to 1 passes through the start delay, and heading to 0 passes
                // through the finish delay.
                _animState = destAnimTime == 1 ? AnimState.Started : AnimState.Finished;
            }
            else
            {
                // Loop restarts from time 0 through the start delay.
                _animTime = 0;
                _animState = AnimState.Started;
                if (incremental)
                {
                    //get the current value as start value and the calculate the distance for loop re-start
                    //angles are kept within a turn; moves and scales go on from the end value
                    startValue = animationType == AnimationType.Rotate ? new Vector3(destValue.x % 360, destValue.y % 360, destValue.z % 360) : destValue;
                    // e.g. a 0 to 370 degree spin restarts from 10 to 380.
                    destValue = startValue + _animDistance;
                }
            }
        }
    }

    public class AnimationScript : MonoBehaviour
    {
        /// <summary>
        /// Keyed by exact normalized time; registering the same time again combines the delegates.
        /// </summary>
        private readonly Dictionary<float, Action<int>> _animationCallback = new Dictionary<float, Action<int>>();
        public List<AnimationData> animations;
        public AnimationCurve animationCurve;
        public LoopType loopType;
        public bool animatePhysics;
        [Range(0.1f, 5)] public float speedFactor = 1;
        public bool autoStart = true;
        private bool _animationStarted;

        private void Start()
        {
            _animationStarted = false;
            foreach (var anim in animations)
            {
                anim.Init(this, animatePhysics);
            }

            if (autoStart)
                StartAnimation();
        }

        private void Update()
        {
            // Only one of Update or FixedUpdate advances the animation, depending on
            // animatePhysics, so each entry moves once per tick.
            if (!_animationStarted || animatePhysics)
                return;
            UpdateFunc(Time.deltaTime);
        }

        private void FixedUpdate()
        {
            if (!_animationStarted || !animatePhysics)
                return;
            UpdateFunc(Time.fixedDeltaTime);
        }

        private void UpdateFunc(float deltaTime)
        {
            var deltaStep = deltaTime * speedFactor;
            for (var i = 0; i < animations.Count; i++)
            {
                // Returns 0 while a delay is running, which keeps callbacks from firing during
                // delays.
                var t = animations[i].UpdateAnimTime(deltaStep);
                CheckForAnimCallback(t, deltaStep, i);
            }
        }

        public void StartAnimation()
        {
            _animationStarted = true;
        }

        public void StopAnimation()
        {
            _animationStarted = false;
        }

        /// <summary>
        /// Poses every entry at its start and leaves the animation stopped until StartAnimation is
        /// called.
        /// </summary>
        public void ResetAnimation()
        {
            StopAnimation();
            foreach (var anim in animations)
                anim.ResetAnimation();
        }

        public void OnAnimationStep(float time, Action<int> callback)
        {
            if (_animationCallback.ContainsKey(time))
                _animationCallback[time] += callback;
            else
            {
                _animationCallback.Add(time, callback);
            }
        }

        private void CheckForAnimCallback(float currentTime, float timeDelta, int animIndex)
        {
            // Callbacks fire for keys in the window (previous, current], e.g. a step of 0.1 ending
            // at 0.55 fires a key of 0.5; the previous time is current minus delta, so the window
            // assumes time moving forward.
            var prevTime = Mathf.Clamp(currentTime - timeDelta, 0, 1);
            foreach (var key in _animationCallback.Keys)
            {
                if (key > prevTime && key <= currentTime)
                {
                    _animationCallback[key].Invoke(animIndex);
                }
            }
        }
    }
}
