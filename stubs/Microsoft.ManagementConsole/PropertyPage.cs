// Stand-in for the MMC host (Microsoft.ManagementConsole.dll), which exists only inside Windows' MMC 3.0.
// It holds only what the product's code uses: PropertyPage (the members the pages set, read and
// override; no host shows a page here, so none is initialized or destroyed) and
// Advanced.MessageBoxParameters.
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

        public bool Initialized { get; }

        public bool Destroyed { get; }

        public PropertyPage()
        {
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
