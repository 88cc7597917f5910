/*
 * Edits a copy of the server list taken from ServerList.Servers and redraws the list view from
 * that copy after each add, change or remove. ShowServers rebuilds every row in list order, so a
 * selected row's index is also that server's position in _servers. Only OK writes the copy back
 * and saves it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using belsaVia.Configuration;

namespace belsaVia
{
    /// <summary>
    /// Setup dialog: lists the configured servers and lets the user add, change and remove them.
    /// The changes are kept apart until OK saves them to ispyconfig.xml; Cancel drops them.
    /// </summary>
    public partial class Configure : Form
    {
        private readonly List<configTalrania> _servers;

        public Configure()
        {
            InitializeComponent();
            // ToList makes a new list, so adding or removing here leaves ServerList's array
            // untouched until OK.
            _servers = ServerList.Servers.talrania.ToList();
            ShowServers();
        }

        private void ShowServers()
        {
            lvServers.Items.Clear();
            foreach (var server in _servers)
            {
                lvServers.Items.Add(new ListViewItem(new[] { server.ipaddress, server.port.ToString() }));
            }
        }

        /// <summary>
        /// An empty address, or a port that is not a number, leaves add and change disabled.
        /// </summary>
        private void Fields_TextChanged(object sender, EventArgs e)
        {
            int port;
            btnAdd.Enabled = btnEdit.Enabled = txtAddress.Text.Trim() != "" && int.TryParse(txtPort.Text, out port);
        }

        private configTalrania ServerFromFields()
        {
            // int.Parse does not fail here, because Fields_TextChanged enables add and change only
            // when TryParse accepts the same port text.
            return new configTalrania { ipaddress = txtAddress.Text.Trim(), port = int.Parse(txtPort.Text) };
        }

        private void lvServers_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With no row or several rows selected, the fields keep what the user typed.
            if (lvServers.SelectedIndices.Count == 1)
            {
                var server = _servers[lvServers.SelectedIndices[0]];
                txtAddress.Text = server.ipaddress;
                txtPort.Text = server.port.ToString();
            }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            _servers.Add(ServerFromFields());
            ShowServers();
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            if (lvServers.SelectedIndices.Count == 1)
            {
                // A new object replaces the entry instead of changing the old one, which
                // ServerList's array still holds until OK.
                _servers[lvServers.SelectedIndices[0]] = ServerFromFields();
                ShowServers();
            }
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            if (lvServers.SelectedIndices.Count == 1)
            {
                _servers.RemoveAt(lvServers.SelectedIndices[0]);
                ShowServers();
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // A new array built from the copy replaces the shared one before SaveConfig is called.
            ServerList.Servers.talrania = _servers.ToArray();
            ServerList.SaveConfig();
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
