using System.Collections;

namespace Utils
{
    // A coroutine that can be paused, resumed and stopped; it runs on the TimeController.
    public class Task
    {
        private readonly IEnumerator m_routine;
        private bool m_running;
        private bool m_paused;
        // the Run started last; an older one still waiting for its next frame ends there
        private int m_runId;

        public Task(IEnumerator routine, bool autoStart = true)
        {
            m_routine = routine;
            if (autoStart)
                Start();
        }

        public bool paused
        {
            get { return m_paused; }
        }

        public void Start()
        {
            if (m_running)
                return;
            m_running = true;
            TimeController.StartNow(Run(++m_runId));
        }

        public void Stop()
        {
            m_running = false;
        }

        public void Pause()
        {
            m_paused = true;
        }

        public void Unpause()
        {
            m_paused = false;
        }

        private IEnumerator Run(int runId)
        {
            while (m_running && runId == m_runId)
            {
                if (m_paused)
                {
                    yield return null;
                    continue;
                }
                if (m_routine != null && m_routine.MoveNext())
                    yield return m_routine.Current;
                else
                    m_running = false;
            }
        }
    }
}
