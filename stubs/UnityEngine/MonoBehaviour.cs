// Stand-in for the Unity engine: MonoBehaviour, coroutines and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator _routine)
        {
            if (destroyed || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, _routine);
            co.Step();
            if (!co.done)
                Engine.coroutines.Add(co);
            return co;
        }

        public void StopCoroutine(Coroutine _routine)
        {
            if (_routine != null)
                _routine.done = true;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float _seconds)
        {
            seconds = _seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        internal int doneFrame;

        public virtual bool isDone { get { return Engine.frame >= doneFrame; } }
        /// <summary>
        /// Progress is either 0 or 1 here, whereas Unity reports fractional values while the
        /// operation runs.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal bool done;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingOn;
        private double resumeAt;
        private int yieldFrame;

        internal Coroutine(MonoBehaviour _owner, IEnumerator _routine)
        {
            owner = _owner;
            stack.Push(_routine);
        }

        internal bool Ready(bool _end_of_frame)
        {
            object w = waitingOn;
            if (w is WaitForEndOfFrame)
                return _end_of_frame;
            if (_end_of_frame || Engine.frame <= yieldFrame)
                return false;
            if (w is WaitForSeconds)
                return Time.now >= resumeAt - 1e-6;
            if (w is CustomYieldInstruction cy)
                return !cy.keepWaiting;
            if (w is AsyncOperation ao)
                return ao.isDone;
            if (w is Coroutine co)
                return co.done;
            return true;
        }

        internal void Step()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                        done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator ie && !(y is CustomYieldInstruction))
                {
                    stack.Push(ie);
                    continue;
                }
                waitingOn = y;
                yieldFrame = Engine.frame;
                if (y is WaitForSeconds ws)
                    resumeAt = Time.now + ws.seconds;
                return;
            }
        }
    }
}
