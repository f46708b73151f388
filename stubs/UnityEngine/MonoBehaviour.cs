// Stand-in for the Unity engine (UnityEngine): MonoBehaviour, coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }
    public class CustomYieldInstruction : IEnumerator
    {
        public virtual bool keepWaiting => false;
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public class WaitForEndOfFrame : YieldInstruction { }
    public class WaitUntil : CustomYieldInstruction { readonly Func<bool> p; public WaitUntil(Func<bool> predicate) { p = predicate; } public override bool keepWaiting => !p(); }
    public class AsyncOperation : YieldInstruction { public virtual bool isDone { get; internal set; } = true; }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal object waitFor;
        internal float waitUntilTime;
        internal bool done;

        // Runs the routine until its next yield that must wait.
        internal void Step()
        {
            while (!done)
            {
                if (!Ready()) return;
                waitFor = null;
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { done = true; Debug.LogException(e); return; }
                if (!more) { stack.Pop(); if (stack.Count == 0) done = true; continue; }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { stack.Push(nested); continue; }
                waitFor = y ?? (object)Engine.NextFrame;
                if (y is WaitForSeconds w) waitUntilTime = Time.time + w.seconds;
                yieldFrame = Time.frameCount;
                return;
            }
        }

        bool Ready()
        {
            switch (waitFor)
            {
                case null: return true;
                case object o when ReferenceEquals(o, Engine.NextFrame): return Time.frameCount > yieldFrame;
                case WaitForSeconds _: return Time.time >= waitUntilTime - 1e-4f;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case Coroutine c: return c.done;
                case AsyncOperation a: return a.isDone;
                // Any other yielded object, WaitForEndOfFrame included, counts as ready as soon as
                // it is checked, rather than waiting for the end of the frame as in Unity.
                default: return true;
            }
        }
        int yieldFrame = -1;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> routines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this };
            c.stack.Push(routine);
            routines.Add(c);
            c.Step();
            return c;
        }
        public void StopCoroutine(Coroutine c) { if (c != null) { c.done = true; routines.Remove(c); } }
        public void StopAllCoroutines() { foreach (var c in routines) c.done = true; routines.Clear(); }

        public void Invoke(string methodName, float time) => Engine.invokes.Add(new Engine.PendingInvoke { target = this, method = methodName, at = Time.time + time });
    }
}
