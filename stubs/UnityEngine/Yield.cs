// Stand-in for Unity's yield instructions: WaitForSeconds, WaitForEndOfFrame, Coroutine and
// AsyncOperation. Engine's scheduler interprets them.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();
        internal object m_Wait;
        internal int m_ResumeFrame;
        internal double m_ResumeTime;
        internal bool m_Done;

        internal Coroutine()
        {
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal AsyncOperation()
        {
        }

        public bool isDone { get; private set; }

        /// <summary>
        /// Only sets isDone, unlike Unity's AsyncOperation, which also has progress,
        /// allowSceneActivation and a completed event.
        /// </summary>
        internal void Complete()
        {
            if (isDone) return;
            isDone = true;
        }
    }
}
