using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Com.HP.EVRARIA.EWSLauncherUI
{
    /// <summary>
    /// One printer of the list that InstanceFinderUI shows.
    /// </summary>
    public class CListRow
    {
        public CListRow(string friendlyName, string driverName, bool supportsLocalConnection)
        {
            FriendlyName = friendlyName;
            DriverName = driverName;
            SupportsLocalConnection = supportsLocalConnection;
        }

        public string FriendlyName { get; private set; }

        public string DriverName { get; private set; }

        /// <summary>False for a printer on a USB or DOT4 port.</summary>
        public bool SupportsLocalConnection { get; private set; }
    }

    /// <summary>
    /// Lets the user choose one of several printers that use the same driver. OK leaves the chosen
    /// printer's name in _selection; Cancel returns DialogResult.Cancel.
    /// </summary>
    public class InstanceFinderUI : LauncherDialog
    {
        /// <summary>The printers to choose from; set before the dialog is shown.</summary>
        public List<CListRow> _displayList = new List<CListRow>();

        /// <summary>The name of the chosen printer.</summary>
        public string _selection;

        private readonly ListView m_list;

        public InstanceFinderUI(string culture) : base(culture)
        {
            m_list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
            m_list.Columns.Add("Printer", 190);
            m_list.Columns.Add("Driver", 150);
            m_list.Columns.Add("Network", 80);
            Controls.Add(m_list);
            m_list.BringToFront();
            Controls.Add(new Label { Text = "Several printers use this driver. Choose the printer whose web page to open:", Dock = DockStyle.Top, Height = 30 });

            AcceptButton = AddButton("OK", DialogResult.OK);
            CancelButton = AddButton("Cancel", DialogResult.Cancel);
            ((Button)AcceptButton).Click += delegate
            {
                if (m_list.SelectedItems.Count > 0)
                {
                    _selection = ((CListRow)m_list.SelectedItems[0].Tag).FriendlyName;
                }
            };
            Load += delegate
            {
                foreach (CListRow row in _displayList)
                {
                    ListViewItem item = new ListViewItem(new[] { row.FriendlyName, row.DriverName, row.SupportsLocalConnection ? "Yes" : "No" });
                    item.Tag = row;
                    m_list.Items.Add(item);
                }
                if (m_list.Items.Count > 0)
                {
                    m_list.Items[0].Selected = true;
                }
            };
        }
    }
}
