using System.ComponentModel;
using System.Threading;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// A BackgroundWorker whose worker thread carries the given name while its work runs.
    /// </summary>
    class NamedBackgroundWorker : BackgroundWorker
    {
        string Name;

        public NamedBackgroundWorker(string name)
        {
            Name = name;
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            // A thread's name can be set only once, so a pool thread that has one keeps it.
            if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = Name;
            base.OnDoWork(e);
        }
    }
}
