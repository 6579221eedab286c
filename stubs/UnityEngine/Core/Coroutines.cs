// Stand-in for Unity's yield instructions: YieldInstruction, WaitForSeconds, WaitForEndOfFrame, WaitForFixedUpdate,
// CustomYieldInstruction, AsyncOperation and Coroutine.
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        bool m_IsDone;
        public bool isDone { get { return m_IsDone; } }
        internal void Complete() { m_IsDone = true; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal bool m_Done;
        // what it waits for
        internal int m_Kind;          // see EngineLoop.Wait*
        internal int m_ResumeFrame;
        internal float m_ResumeTime;
        internal object m_WaitOn;     // CustomYieldInstruction / AsyncOperation / Coroutine
        internal Coroutine m_Waiter;  // a coroutine waiting for this one to finish
        internal Coroutine() { }
    }
}
