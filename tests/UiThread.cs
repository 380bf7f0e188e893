using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// ModbusPortManager keeps one static port and master, and each form runs on its own UI thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ehPtSetting.Tests
{
    /// <summary>
    /// Shows a form on a UI thread of its own, so that the test's thread is a worker to it.
    /// </summary>
    sealed class UiThread<T> : IDisposable where T : Form
    {
        private readonly Thread thread;
        public T Form;

        public UiThread(Func<T> create)
        {
            ManualResetEvent shown = new ManualResetEvent(false);
            thread = new Thread(() =>
            {
                Form = create();
                Form.Shown += (sender, e) => shown.Set();
                Application.Run(Form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(shown.WaitOne(10000), "the form was not shown");
        }

        public void Invoke(Action action)
        {
            Form.Invoke(action);
        }

        public void Dispose()
        {
            Form.Invoke(new Action(Form.Close));
            thread.Join();
        }
    }
}
