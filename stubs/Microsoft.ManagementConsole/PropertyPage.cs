// Stand-in for the MMC host (Microsoft.ManagementConsole.dll), which exists only inside Windows' MMC 3.0.
// It holds only what the product's code uses: PropertyPage (a page whose Control the host shows and
// whose Dirty flag drives Apply/OK) and Advanced.MessageBoxParameters. With no MMC host here, the
// page's overridables are called by whoever shows the page: Initialize, Apply, OK, Cancel, Destroy.
using System.Windows.Forms;

namespace Microsoft.ManagementConsole
{
    public class PropertyPage
    {
        private bool m_dirty;

        public string Title { get; set; }

        public Control Control { get; set; }

        public bool Dirty
        {
            get { return m_dirty; }
            set { m_dirty = value; }
        }

        public bool Initialized { get; private set; }

        public bool Destroyed { get; private set; }

        public PropertyPage()
        {
        }

        // ---- called as the host would ----

        public void Initialize()
        {
            OnInitialize();
            Initialized = true;
        }

        public bool Apply()
        {
            bool ok = OnApply();
            if (ok)
                Dirty = false;
            return ok;
        }

        public bool OK()
        {
            bool ok = OnOK();
            if (ok)
                Dirty = false;
            return ok;
        }

        public bool Cancel()
        {
            if (!QueryCancel())
                return false;
            OnCancel();
            return true;
        }

        public void Destroy()
        {
            OnDestroy();
            Destroyed = true;
        }

        // ---- overridables ----

        protected virtual void OnInitialize()
        {
        }

        protected virtual bool OnApply()
        {
            return true;
        }

        protected virtual bool OnOK()
        {
            return OnApply();
        }

        protected virtual bool QueryCancel()
        {
            return true;
        }

        protected virtual void OnCancel()
        {
        }

        protected virtual void OnDestroy()
        {
        }
    }
}

namespace Microsoft.ManagementConsole.Advanced
{
    /// <summary>Parameters of a message box shown by the MMC host.</summary>
    public class MessageBoxParameters
    {
        public string Text { get; set; }
        public string Caption { get; set; }
        public MessageBoxButtons Buttons { get; set; }
        public MessageBoxIcon Icon { get; set; }

        public MessageBoxParameters()
        {
        }
    }
}

// Named by a using alias only (ApplyEnergyConsumptionProfileDlg.cs); no type of that name is used.
namespace Microsoft.ManagementConsole.MessageBox
{
}
