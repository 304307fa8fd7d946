// Stand-in for the Unity engine (UnityEngine): coroutines and the yield instructions they wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int frame;
        internal float until;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        internal void Finish()
        {
            done = true;
            stack.Clear();
            owner.cos.Remove(this);
        }

        internal bool Ready(bool endOfFrame)
        {
            if ((wait is WaitForEndOfFrame) != endOfFrame) return false;
            switch (wait)
            {
                case WaitForEndOfFrame _: return true;
                case WaitForSeconds _: return Time.time >= until;
                case Coroutine c: return c.done;
                default: return Time.frameCount > frame;
            }
        }

        /// <summary>Runs the routine to its next yield; a yielded IEnumerator runs nested inside it.</summary>
        internal void Advance()
        {
            while (!done)
            {
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(); return; }
                if (done) return;
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Finish(); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator ie) { stack.Push(ie); continue; }
                wait = y;
                frame = EngineHost.inStep ? Time.frameCount : Time.frameCount - 1;
                if (y is WaitForSeconds w) until = Time.time + w.seconds;
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
}
