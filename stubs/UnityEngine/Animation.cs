// Stand-in for Unity's Animator and ParticleSystem: states and parameters are held and timed on the game clock; nothing moves.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string name;
        public float normalizedTime { get; internal set; }
        /// <summary>
        /// Fixed at one second here; Unity reports the state's clip length.
        /// </summary>
        public float length => 1f;
        public bool IsName(string stateName) => stateName == name || stateName == "Base Layer." + name;
    }

    /// <summary>Each state lasts one second of game time (scaled by speed): its normalizedTime reaches 1 then.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, (string name, float start, float offset)> _states = new Dictionary<int, (string, float, float)>();
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
        private float _speed = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed
        {
            get => _speed;
            set
            {
                foreach (var layer in new List<int>(_states.Keys)) { var s = _states[layer]; _states[layer] = (s.name, Time.time, Normalized(layer)); }
                _speed = value;
            }
        }

        private float Normalized(int layer) => _states.TryGetValue(layer, out var s) ? s.offset + (Time.time - s.start) * _speed : 0f;

        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);
        public void Play(string stateName, int layer) => Play(stateName, layer, float.NegativeInfinity);
        /// <summary>With no time given (negative infinity), the state already playing goes on; any other restarts.</summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (layer < 0) layer = 0;
            if (float.IsNegativeInfinity(normalizedTime) && _states.TryGetValue(layer, out var s) && s.name == stateName) return;
            _states[layer] = (stateName, Time.time, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
        }
        /// <summary>
        /// Switches at once; Unity blends over transitionDuration.
        /// </summary>
        public void CrossFade(string stateName, float transitionDuration) => Play(stateName);
        public void CrossFade(string stateName, float transitionDuration, int layer) => Play(stateName, layer);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { name = _states.TryGetValue(layerIndex, out var s) ? s.name : "", normalizedTime = Normalized(layerIndex) };

        public void SetTrigger(string name) => _parameters[name] = true;
        public void SetBool(string name, bool value) => _parameters[name] = value;
        public void SetInteger(string name, int value) => _parameters[name] = value;
        public void SetFloat(string name, float value) => _parameters[name] = value;
    }

    /// <summary>A placeholder system plays once for its duration (one second unless set).</summary>
    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            private readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) { _system = system; }
            public float duration { get => _system._duration; set => _system._duration = value; }
            public bool loop { get => _system._loop; set => _system._loop = value; }
        }

        private float _duration = 1f, _start, _pausedAt = -1f;
        private bool _loop, _playing;
        public MainModule main => new MainModule(this);
        public float time => !_playing ? 0f : (_pausedAt >= 0 ? _pausedAt : Time.time) - _start;
        public bool isPlaying => _playing && _pausedAt < 0 && (_loop || time < _duration);
        public bool isPaused => _playing && _pausedAt >= 0;
        public bool isStopped => !isPlaying && !isPaused;

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            if (isPaused) _start += Time.time - _pausedAt; else if (!isPlaying) _start = Time.time;
            _playing = true; _pausedAt = -1f;
        }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { if (isPlaying) _pausedAt = Time.time; }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { _playing = false; _pausedAt = -1f; }
        /// <summary>
        /// Does nothing here; Unity removes the live particles.
        /// </summary>
        public void Clear() { }
        public bool IsAlive() => IsAlive(true);
        /// <summary>
        /// Unity stays alive while emitted particles remain after Stop; here only while playing or
        /// paused, and withChildren is ignored.
        /// </summary>
        public bool IsAlive(bool withChildren) => isPlaying || isPaused;
    }
}
