// Stand-in for PlayMaker's FSM (HutongGames.PlayMaker): states of actions entered in turn, moved by event names.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public abstract class FsmStateAction
    {
        public Fsm Fsm { get; internal set; }
        public GameObject Owner => Fsm?.GameObject;
        public bool Finished { get; internal set; }
        internal bool Entered;

        public virtual void Reset() { }
        public virtual void OnEnter() { }
        public virtual void OnUpdate() { }
        public virtual void OnExit() { }

        public void Finish()
        {
            Finished = true;
            Fsm?.CheckFinished();
        }

        public Coroutine StartCoroutine(IEnumerator routine) => Fsm.Owner.StartCoroutine(routine);
        public void StopCoroutine(Coroutine routine) => Fsm.Owner.StopCoroutine(routine);
        public void Log(string text) => Debug.Log(text);
    }

    public class FsmTransition
    {
        public string EventName;
        public string ToState;
        public FsmTransition(string eventName, string toState) { EventName = eventName; ToState = toState; }
    }

    public class FsmState
    {
        public string Name;
        public List<FsmStateAction> Actions = new List<FsmStateAction>();
        public List<FsmTransition> Transitions = new List<FsmTransition>();
        public FsmState(string name, params FsmStateAction[] actions) { Name = name; Actions.AddRange(actions); }
    }

    public class Fsm
    {
        public string Name = "FSM";
        public List<FsmState> States = new List<FsmState>();
        public string StartState;
        public FsmVariables Variables { get; set; } = new FsmVariables();
        public MonoBehaviour Owner { get; internal set; }
        public GameObject GameObject => Owner != null ? Owner.gameObject : null;
        public FsmState ActiveState { get; private set; }
        public string ActiveStateName => ActiveState?.Name;

        public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
        {
            if (ownerDefault == null) return null;
            return ownerDefault.OwnerOption == OwnerDefaultOption.UseOwner ? GameObject : ownerDefault.GameObject?.Value;
        }

        public void Event(FsmEvent fsmEvent)
        {
            if (fsmEvent != null) Event(fsmEvent.Name);
        }

        /// <summary>Moves to the state that the active state's transition for this event names.</summary>
        public void Event(string eventName)
        {
            // Only the active state's own transitions are searched here, while PlayMaker also
            // matches the FSM's global transitions, which this stub does not have.
            var t = ActiveState?.Transitions.FirstOrDefault(x => x.EventName == eventName);
            if (t == null) return;
            var next = States.FirstOrDefault(s => s.Name == t.ToState);
            if (next == null) { Debug.LogError("FSM " + Name + ": no state " + t.ToState); return; }
            var old = ActiveState;
            ActiveState = null;
            foreach (var a in old.Actions) if (a.Entered) a.OnExit();
            EnterState(next);
        }

        internal void Start() => EnterState(States.FirstOrDefault(s => s.Name == StartState) ?? States.FirstOrDefault());

        private void EnterState(FsmState state)
        {
            ActiveState = state;
            if (state == null) return;
            foreach (var a in state.Actions) { a.Fsm = this; a.Finished = a.Entered = false; }
            _entering++;
            try
            {
                foreach (var a in state.Actions)
                {
                    a.Entered = true;
                    a.OnEnter();
                    if (ActiveState != state) break;
                }
            }
            finally { _entering--; }
            CheckFinished();
        }

        internal void Update()
        {
            var state = ActiveState;
            if (state == null) return;
            foreach (var a in state.Actions)
            {
                if (!a.Finished) a.OnUpdate();
                if (ActiveState != state) return;
            }
        }

        internal void CheckFinished()
        {
            if (_entering == 0 && ActiveState != null && ActiveState.Actions.All(a => a.Finished)) Event(FsmEvent.Finished);
        }
        private int _entering;
    }
}

/// <summary>The component that runs one FSM: its start state on Start, then OnUpdate each frame.</summary>
public class PlayMakerFSM : MonoBehaviour
{
    private HutongGames.PlayMaker.Fsm _fsm = new HutongGames.PlayMaker.Fsm();
    public HutongGames.PlayMaker.Fsm Fsm { get { _fsm.Owner = this; return _fsm; } }
    public string FsmName { get => _fsm.Name; set => _fsm.Name = value; }
    public string ActiveStateName => _fsm.ActiveStateName;

    private void Start() => Fsm.Start();
    private void Update() => _fsm.Update();
    public void SendEvent(string eventName) => Fsm.Event(eventName);
}
