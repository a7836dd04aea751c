using System;
using System.Threading;
using System.Windows.Forms;

namespace EasyShare
{
    /// <summary>
    /// Modal dialog shown while an asynchronous operation runs. It closes itself as soon as the
    /// operation has completed, also when it completed before the dialog showed, so the caller
    /// can call EndInvoke once ShowDialog returns.
    /// </summary>
    public class WaitForm : System.Windows.Forms.Form
    {
        private IAsyncResult m_asyncResult;
        private RegisteredWaitHandle m_completionWait;
        private System.Windows.Forms.Label MessageLabel;

        public WaitForm(IAsyncResult asyncResult, string title, string message)
        {
            InitializeComponent();
            m_asyncResult = asyncResult;
            this.Text = title;
            MessageLabel.Text = message;
        }

        private void WaitForm_Load(object sender, EventArgs e)
        {
            // The handle exists from here on, so the callback can post Close to this thread. A
            // wait handle that is already signalled calls back at once.
            m_completionWait = ThreadPool.RegisterWaitForSingleObject(m_asyncResult.AsyncWaitHandle,
                new WaitOrTimerCallback(OperationCompleted), null, Timeout.Infinite, true);
        }

        private void OperationCompleted(object state, bool timedOut)
        {
            this.BeginInvoke(new MethodInvoker(this.Close));
        }

        private void WaitForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            m_completionWait.Unregister(null);
        }

        private void InitializeComponent()
        {
            this.MessageLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // MessageLabel
            // 
            this.MessageLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MessageLabel.Name = "MessageLabel";
            this.MessageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // WaitForm
            // 
            this.ClientSize = new System.Drawing.Size(280, 70);
            this.ControlBox = false;
            this.Controls.Add(this.MessageLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "WaitForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Load += new System.EventHandler(this.WaitForm_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.WaitForm_FormClosed);
            this.ResumeLayout(false);
        }
    }
}
