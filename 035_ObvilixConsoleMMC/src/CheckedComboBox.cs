using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// A combo box whose drop-down is a list of check boxes over its Items. The ticked items are
    /// CheckedItems; the text shows them joined by ValueSeparator.
    /// </summary>
    public class CheckedComboBox : ComboBox
    {
        private CheckedListBox m_list;
        private ToolStripDropDown m_dropDown;
        private string m_valueSeparator = ", ";

        public CheckedComboBox()
        {
            m_list = new CheckedListBox();
            m_list.BorderStyle = BorderStyle.None;
            m_list.ItemCheck += new ItemCheckEventHandler(List_ItemCheck);
            ToolStripControlHost host = new ToolStripControlHost(m_list);
            host.Padding = Padding.Empty;
            host.AutoSize = false;
            m_dropDown = new ToolStripDropDown();
            m_dropDown.Padding = Padding.Empty;
            m_dropDown.Items.Add(host);
        }

        public bool CheckOnClick
        {
            get { return m_list.CheckOnClick; }
            set { m_list.CheckOnClick = value; }
        }

        public string ValueSeparator
        {
            get { return m_valueSeparator; }
            set { m_valueSeparator = value; }
        }

        public CheckedListBox.CheckedItemCollection CheckedItems
        {
            get { return m_list.CheckedItems; }
        }

        protected override void OnDropDown(EventArgs e)
        {
            base.OnDropDown(e);
            // The list is filled from Items each time, keeping the ticks of items still present.
            List<object> ticked = new List<object>();
            foreach (object item in m_list.CheckedItems)
                ticked.Add(item);
            m_list.Items.Clear();
            foreach (object item in Items)
                m_list.Items.Add(item, ticked.Contains(item));

            int height = Math.Min(Math.Max(Items.Count, 1), 10) * m_list.ItemHeight + 4;
            m_list.Size = new Size(Width, height);
            m_dropDown.Items[0].Size = m_list.Size;
            m_dropDown.Show(this, new Point(0, Height));
        }

        private void List_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // CheckedItems does not yet hold the new state while this event runs.
            List<string> names = new List<string>();
            for (int i = 0; i < m_list.Items.Count; i++)
            {
                bool isChecked = (i == e.Index) ? e.NewValue == CheckState.Checked : m_list.GetItemChecked(i);
                if (isChecked)
                    names.Add(m_list.Items[i].ToString());
            }
            Text = string.Join(m_valueSeparator, names.ToArray());
        }
    }
}
