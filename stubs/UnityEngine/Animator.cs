// Stands in for UnityEngine.Animator: a small state machine the host configures in code (states
// with a length, an optional next state and timed animation events; trigger transitions).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        class State
        {
            public string name, next;
            public float length;
            public (float time, string method)[] events;
        }

        List<State> states = new List<State>();
        List<(string from, string trigger, string to)> transitions = new List<(string, string, string)>();
        [NonSerialized] HashSet<string> triggers = new HashSet<string>();
        [NonSerialized] State current;
        [NonSerialized] float stateTime;
        [NonSerialized] int firedEvents;

        public float speed = 1f;

        /// <summary>Name of the state playing, or null before the first update.</summary>
        public string currentState { get { return current?.name; } }

        /// <summary>
        /// Host side: adds a state lasting length seconds (at speed 1), then moving to next (null: it
        /// holds its last frame; its own name: it loops). Each event calls the method on the
        /// GameObject's scripts when the state's time reaches it. The first state added is the default.
        /// </summary>
        public void AddState(string name, float length, string next = null, params (float time, string method)[] events)
        {
            states.Add(new State { name = name, length = length, next = next, events = events.OrderBy(e => e.time).ToArray() });
        }

        /// <summary>Host side: the trigger moves from state from ("Any" for every state) to state to.</summary>
        public void AddTransition(string from, string trigger, string to) { transitions.Add((from, trigger, to)); }

        public void SetTrigger(string name) { triggers.Add(name); }
        public void ResetTrigger(string name) { triggers.Remove(name); }

        void Enter(string name)
        {
            current = states.First(s => s.name == name);
            stateTime = 0f;
            firedEvents = 0;
        }

        internal void Tick(float dt)
        {
            if (states.Count == 0) return;
            if (current == null) Enter(states[0].name);
            foreach (var t in transitions)
            {
                if ((t.from == current.name || t.from == "Any") && triggers.Remove(t.trigger)) { Enter(t.to); break; }
            }
            var state = current;
            stateTime += dt * speed;
            while (firedEvents < state.events.Length && state.events[firedEvents].time <= stateTime)
            {
                string method = state.events[firedEvents++].method;
                bool found = false;
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed) found |= Engine.Send(mb, method);
                if (!found) Debug.LogError("AnimationEvent '" + method + "' on state '" + state.name + "' has no receiver!");
                if (destroyed || current != state || !isActiveAndEnabled) return;
            }
            if (stateTime >= state.length && state.next != null) Enter(state.next);
        }

        internal override void EngineDisable()
        {
            current = null;
            triggers.Clear();
        }
    }
}
