/*
 * Lets an operator search a directory server with LDAP filters and choose which of the users found
 * stay in an in-memory table. On load the form fills the filter choices and the group list. Each
 * change of filter or group, and the preview button, runs LoadUserNames, which builds a filter
 * through BuildFilter, runs the search, rebuilds Dt with one row per result and binds Dt to the
 * checked list. groupDistinguishedNames is filled from the group search and lets BuildFilter turn
 * a picked common name into the distinguished name that memberOf needs. Save then drops the rows
 * whose list items are unchecked.
 */
using AdminCustomInstall.DirectoryServices;
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.Windows.Forms;
using System.Text;
using System.Collections.Specialized;


namespace AdminCustomInstall.Forms
{
    public class FrmImportUsersFromActiveDirectory : Form
    {

        /// <summary>
        /// These two texts also act as the toggle's state: buttonCheckboxListToggle_Click checks
        /// every item when the button shows SelectAllUsers, and SetAllCheckboxItems then swaps the
        /// text.
        /// </summary>
        private const string SelectAllUsers = "check all users";
        private const string UnSelectAllUsers = "Uncheck all users";
        const string AllUsers = "SyleLioID Directory";
        const string AllDomainUsers = "All Domain Users";
        const string UsersInAGroup = "Users In A Group";

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button buttonPreviewUsers;
        private System.Windows.Forms.TextBox textBoxADEndpoint;
        private System.Windows.Forms.Label labelADEndpoint;
        private System.Windows.Forms.TextBox textBoxMsg;
        private System.Windows.Forms.Label labelFilter;
        private System.Windows.Forms.Label label3GroupName;
        private System.Windows.Forms.ComboBox comboBoxFilter;
        private System.Windows.Forms.CheckedListBox checkedListBoxImportUsers;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonCheckboxListToggle;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.ComboBox comboBoxGroups;

        /// <summary>
        /// Ds and Dt are replaced on each successful search. Dt is the table bound to the list and
        /// the one buttonSave_Click prunes.
        /// </summary>
        protected DataSet Ds = new DataSet();
        protected DataTable Dt = new DataTable();
        protected string FilterAdAllUsers = "(&(objectCategory=person)(objectClass=user))";
        /// <summary>
        /// {0} is filled by BuildFilter with the escaped distinguished name of a listed group, or
        /// else with the escaped group text as typed.
        /// </summary>
        protected string FilterAdUsersByGroup = "(&(objectClass=User)(memberOf={0}))";
        protected string FilterAdDomainUsers = "(&(objectCategory=person)(objectClass=user)(primaryGroupID=513))";
        /// <summary>
        /// Maps a group's common name to its full distinguished name. LoadAllGroups fills it and
        /// BuildFilter reads it; when a common name repeats, the last distinguished name seen wins.
        /// </summary>
        private readonly Dictionary<string, string> groupDistinguishedNames = new Dictionary<string, string>();


        public FrmImportUsersFromActiveDirectory()
        {
            InitializeComponent();
        }
    

       
        private void buttonPreviewUsers_Click(object sender, EventArgs e)
        {
            LoadUserNames();
        }

        protected string BuildFilter()
        {
            string theFilter;

            // comboBoxFilter is a drop-down list, so Text is one of its three items. Anything
            // other than the first two, UsersInAGroup included, takes the group branch.
            if(comboBoxFilter.Text.Equals(AllUsers))
                theFilter = FilterAdAllUsers;
            else if (comboBoxFilter.Text.Equals(AllDomainUsers))
                theFilter = FilterAdDomainUsers;
            else 
            {
                // memberOf holds distinguished names, so a listed common name is looked up.
                string group;
                // A group name typed into comboBoxGroups that is not in the map goes into the
                // filter as typed.
                if (!groupDistinguishedNames.TryGetValue(comboBoxGroups.Text, out group))
                    group = comboBoxGroups.Text;
                theFilter = string.Format(FilterAdUsersByGroup, EscapeLdapFilterValue(group));
            }

            return theFilter;
        }

        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            // The backslash is replaced first, so the backslashes added by the later replacements
            // are not escaped again. For example, "R&D (EU)" becomes "R&D \28EU\29".
            return value.Replace("\\", "\\5c")
                        .Replace("*", "\\2a")
                        .Replace("(", "\\28")
                        .Replace(")", "\\29")
                        .Replace("\0", "\\00");
        }

        protected void LoadUserNames()
        {
            string results;
            // The data source is cleared before Items.Clear because WinForms does not allow Items
            // to change while a data source is bound.
            checkedListBoxImportUsers.DataSource = null;
            checkedListBoxImportUsers.Items.Clear();
            using SearchResultCollection adUsers = ActiveDirectoryHelper.GetAdUsers(textBoxADEndpoint.Text, BuildFilter(), out results);
            textBoxMsg.Text = results;

            // When the search fails, only the message is shown. The old Ds and Dt stay in place
            // and the list stays empty.
            if (adUsers == null)
                return;

            Ds.Dispose();
            Ds = new DataSet();

            Dt.Dispose();
            Dt = new DataTable();
            Dt.TableName = "import_data";
            Dt.Columns.Add("username");
            Dt.Columns.Add("givenname");
            Dt.Columns.Add("sn");
            Dt.Columns.Add("mail");
            Dt.Columns.Add("mobile");
            Dt.Columns.Add("display");

            foreach (SearchResult result in adUsers)
            {
                checkedListBoxImportUsers.Items.Clear();
                DataRow dr = Dt.NewRow();
                ResultPropertyCollection rpc = result.Properties;


                // Property names are matched without regard to case, and any other property is
                // ignored. A property with several values writes its last value to the column but
                // appends every value to display, with no separator, e.g.
                // "SamAccountName=jdoeSurName=Doe".
                if (rpc.PropertyNames != null)
                {
                    var sb = new StringBuilder();
                    foreach (String propertyName in rpc.PropertyNames)
                    {
                        foreach (object propertyValue in rpc[propertyName])
                        {
                            if (propertyName.ToLower().Equals("samaccountname"))
                            {
                                dr["username"] = (string)propertyValue;
                                sb.Append(string.Format("SamAccountName={0}", propertyValue));
                            }
                            else if (propertyName.ToLower().Equals("givenname"))
                            {
                                dr["givenname"] = (string)propertyValue;
                                sb.Append(string.Format("GivenName={0}", propertyValue));
                            }
                            else if (propertyName.ToLower().Equals("mail"))
                            {
                                dr["mail"] = (string)propertyValue;
                                sb.Append(string.Format("Email={0}", propertyValue));
                            }
                            else if (propertyName.ToLower().Equals("mobile"))
                            {
                                dr["mobile"] = (string)propertyValue;
                                sb.Append(string.Format("Mobile={0}", propertyValue));
                            }
                            else if (propertyName.ToLower().Equals("sn"))
                            {
                                dr["sn"] = (string)propertyValue;
                                sb.Append(string.Format("SurName={0}", propertyValue));
                            }
                                
                        }
                    }

                    // The display column is both the text the list shows and the key
                    // buttonSave_Click uses to find rows.
                    dr["display"] = sb.ToString();
                    Dt.Rows.Add(dr);
                }
            }

            Ds.Tables.Add(Dt);
            buttonCheckboxListToggle.Enabled = true;
            buttonSave.Enabled = true;
            checkedListBoxImportUsers.DisplayMember = "display";
            checkedListBoxImportUsers.ValueMember = "username";
            // The list is bound to Ds.Tables[0], which is the Dt just built, so Save's edits to Dt
            // show in the list.
            checkedListBoxImportUsers.DataSource = Ds.Tables[0];
            if (Dt.Rows.Count > 0)
                checkedListBoxImportUsers.SelectedIndex = 0;
            // Every new result starts checked, which also sets the toggle to UnSelectAllUsers.
            SetAllCheckboxItems(true);
        }

        private void LoadAllGroups(StringCollection results)
        {
            // Index of the item to select once the list is filled. Trace for Staff,
            // Administrators, Domain Administrators: they get items 0, 1 and 2; Administrators
            // sets the value to 1 because it is still 0, and Domain Administrators then sets it to
            // 2.
            int allDomainUsersItemIndex = 0;
            foreach (string name in results)
            {
                string groupCommonName = Util.GetCommonNameFromDistinguishedName(name);
                // "Domain Users" is left out of both the list and the map.
                if(!groupCommonName.Equals("Domain Users"))
                {
                    groupDistinguishedNames[groupCommonName] = name;
                    if (groupCommonName.Equals("Administrators") && allDomainUsersItemIndex == 0)
                    {
                        allDomainUsersItemIndex = comboBoxGroups.Items.Add(groupCommonName);
                    }
                    else if (groupCommonName.Equals("Domain Administrators"))
                    {
                        allDomainUsersItemIndex = comboBoxGroups.Items.Add(groupCommonName);
                    }
                    else
                    {
                        comboBoxGroups.Items.Add(groupCommonName);
                    }

                }
                

            }
            
            // This raises comboBoxGroups_SelectedIndexChanged, which runs another search for the
            // group worked out above.
            comboBoxGroups.SelectedIndex = allDomainUsersItemIndex;
        }
         private void FrmImportUsersFromActiveDirectory_Load(object sender, EventArgs e)
        {
           
            buttonCheckboxListToggle.Text = SelectAllUsers;
            buttonPreviewUsers.Enabled = true;

             comboBoxFilter.Items.Add(AllUsers);
             comboBoxFilter.Items.Add(AllDomainUsers);
             comboBoxFilter.Items.Add(UsersInAGroup);
             // Setting this index raises comboBoxFilter_SelectedIndexChanged, so a search runs
             // before the groups are loaded. At that point comboBoxGroups is still empty, so
             // BuildFilter formats the group filter with an empty value.
             comboBoxFilter.SelectedIndex = 2;

            string msg; ;
            // A null collection means the group search failed, and msg then holds the text to
            // show.
            StringCollection groupNames = ActiveDirectoryHelper.GetAdGroups(textBoxADEndpoint.Text, "", out msg);
            if (groupNames == null)
                textBoxMsg.Text = msg;
            else
                LoadAllGroups(groupNames);
        }

        private void SetAllCheckboxItems(bool checkItem)
        {
            for (int i = 0; i < checkedListBoxImportUsers.Items.Count; ++i)
            {
                checkedListBoxImportUsers.SetItemChecked(i, checkItem);
            }

            buttonCheckboxListToggle.Text = checkItem ? UnSelectAllUsers : SelectAllUsers;
        }

        private void buttonCheckboxListToggle_Click(object sender, EventArgs e)
        {
            // The text on the button before the click decides whether every item is checked or
            // unchecked.
            SetAllCheckboxItems(buttonCheckboxListToggle.Text.Equals(SelectAllUsers));
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            var uncheckedItems = new List<string>();
            for (int i = 0; i < checkedListBoxImportUsers.Items.Count; ++i)
            {
              
                // Unchecked item texts are gathered before any row is deleted, because deleted
                // rows drop out of the bound list and would shift the indexes being walked.
                if (!checkedListBoxImportUsers.GetItemChecked(i))
                {
                    string delItem = checkedListBoxImportUsers.GetItemText(checkedListBoxImportUsers.Items[i]);
                    uncheckedItems.Add(delItem);
                }
                
            }

            foreach (string delItem in uncheckedItems)
            {
                // Single quotes are doubled for DataTable expression syntax. Every row with the
                // same display text matches, so duplicate entries are deleted together.
                DataRow[] foundRows = Dt.Select("display='" + delItem.Replace("'", "''") + "'");
                foreach (DataRow dr in foundRows)
                   dr.Delete();
            }
            // AcceptChanges takes the rows marked as deleted out of Dt for good.
            Dt.AcceptChanges();
        }

        private void comboBoxFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadUserNames();
        }

        private void comboBoxGroups_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadUserNames();
        }

        protected override void Dispose(bool disposing)
        {
            // Only the designer's components container is released here; the form's controls go
            // through base.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires the click and selection handlers and the Load handler.
        /// Preview, the toggle and Save start disabled. Load enables Preview, and LoadUserNames
        /// enables the other two after a successful search.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmImportUsersFromActiveDirectory));
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.buttonCheckboxListToggle = new System.Windows.Forms.Button();
            this.checkedListBoxImportUsers = new System.Windows.Forms.CheckedListBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.comboBoxGroups = new System.Windows.Forms.ComboBox();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.comboBoxFilter = new System.Windows.Forms.ComboBox();
            this.label3GroupName = new System.Windows.Forms.Label();
            this.labelFilter = new System.Windows.Forms.Label();
            this.buttonPreviewUsers = new System.Windows.Forms.Button();
            this.textBoxADEndpoint = new System.Windows.Forms.TextBox();
            this.labelADEndpoint = new System.Windows.Forms.Label();
            this.textBoxMsg = new System.Windows.Forms.TextBox();
            this.groupBox4.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.buttonCheckboxListToggle);
            this.groupBox4.Controls.Add(this.checkedListBoxImportUsers);
            this.groupBox4.Location = new System.Drawing.Point(32, 271);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(736, 415);
            this.groupBox4.TabIndex = 12;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Users To Import";
            // 
            // buttonCheckboxListToggle
            // 
            this.buttonCheckboxListToggle.Enabled = false;
            this.buttonCheckboxListToggle.Location = new System.Drawing.Point(17, 27);
            this.buttonCheckboxListToggle.Margin = new System.Windows.Forms.Padding(4);
            this.buttonCheckboxListToggle.Name = "buttonCheckboxListToggle";
            this.buttonCheckboxListToggle.Size = new System.Drawing.Size(100, 28);
            this.buttonCheckboxListToggle.TabIndex = 20;
            this.buttonCheckboxListToggle.UseVisualStyleBackColor = true;
            this.buttonCheckboxListToggle.Click += new System.EventHandler(this.buttonCheckboxListToggle_Click);
            // 
            // checkedListBoxImportUsers
            // 
            this.checkedListBoxImportUsers.FormattingEnabled = true;
            this.checkedListBoxImportUsers.Location = new System.Drawing.Point(17, 66);
            this.checkedListBoxImportUsers.Name = "checkedListBoxImportUsers";
            this.checkedListBoxImportUsers.Size = new System.Drawing.Size(697, 310);
            this.checkedListBoxImportUsers.TabIndex = 0;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.comboBoxGroups);
            this.groupBox1.Controls.Add(this.buttonSave);
            this.groupBox1.Controls.Add(this.buttonCancel);
            this.groupBox1.Controls.Add(this.comboBoxFilter);
            this.groupBox1.Controls.Add(this.label3GroupName);
            this.groupBox1.Controls.Add(this.labelFilter);
            this.groupBox1.Controls.Add(this.buttonPreviewUsers);
            this.groupBox1.Controls.Add(this.textBoxADEndpoint);
            this.groupBox1.Controls.Add(this.labelADEndpoint);
            this.groupBox1.Location = new System.Drawing.Point(32, 58);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox1.Size = new System.Drawing.Size(736, 191);
            this.groupBox1.TabIndex = 11;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Active Directory Import Settings";
            // 
            // comboBoxGroups
            // 
            this.comboBoxGroups.FormattingEnabled = true;
            this.comboBoxGroups.Location = new System.Drawing.Point(270, 86);
            this.comboBoxGroups.Name = "comboBoxGroups";
            this.comboBoxGroups.Size = new System.Drawing.Size(444, 24);
            this.comboBoxGroups.TabIndex = 21;
            this.comboBoxGroups.SelectedIndexChanged += new System.EventHandler(this.comboBoxGroups_SelectedIndexChanged);
            // 
            // buttonSave
            // 
            this.buttonSave.Enabled = false;
            this.buttonSave.Location = new System.Drawing.Point(397, 123);
            this.buttonSave.Margin = new System.Windows.Forms.Padding(4);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(64, 28);
            this.buttonSave.TabIndex = 20;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Enabled = false;
            this.buttonCancel.Location = new System.Drawing.Point(480, 123);
            this.buttonCancel.Margin = new System.Windows.Forms.Padding(4);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(64, 28);
            this.buttonCancel.TabIndex = 19;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // comboBoxFilter
            // 
            this.comboBoxFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxFilter.FormattingEnabled = true;
            this.comboBoxFilter.Location = new System.Drawing.Point(269, 54);
            this.comboBoxFilter.Name = "comboBoxFilter";
            this.comboBoxFilter.Size = new System.Drawing.Size(445, 24);
            this.comboBoxFilter.TabIndex = 17;
            this.comboBoxFilter.SelectedIndexChanged += new System.EventHandler(this.comboBoxFilter_SelectedIndexChanged);
            // 
            // label3GroupName
            // 
            this.label3GroupName.AutoSize = true;
            this.label3GroupName.Location = new System.Drawing.Point(20, 89);
            this.label3GroupName.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3GroupName.Name = "label3GroupName";
            this.label3GroupName.Size = new System.Drawing.Size(87, 16);
            this.label3GroupName.TabIndex = 16;
            this.label3GroupName.Text = "Group Name:";
            // 
            // labelFilter
            // 
            this.labelFilter.AutoSize = true;
            this.labelFilter.Location = new System.Drawing.Point(20, 59);
            this.labelFilter.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelFilter.Name = "labelFilter";
            this.labelFilter.Size = new System.Drawing.Size(61, 16);
            this.labelFilter.TabIndex = 14;
            this.labelFilter.Text = "AD Filter:";
            // 
            // buttonPreviewUsers
            // 
            this.buttonPreviewUsers.Enabled = false;
            this.buttonPreviewUsers.Location = new System.Drawing.Point(270, 123);
            this.buttonPreviewUsers.Margin = new System.Windows.Forms.Padding(4);
            this.buttonPreviewUsers.Name = "buttonPreviewUsers";
            this.buttonPreviewUsers.Size = new System.Drawing.Size(110, 28);
            this.buttonPreviewUsers.TabIndex = 13;
            this.buttonPreviewUsers.Text = "Preview Users";
            this.buttonPreviewUsers.UseVisualStyleBackColor = true;
            this.buttonPreviewUsers.Click += new System.EventHandler(this.buttonPreviewUsers_Click);
            // 
            // textBoxADEndpoint
            // 
            this.textBoxADEndpoint.Location = new System.Drawing.Point(270, 24);
            this.textBoxADEndpoint.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxADEndpoint.Name = "textBoxADEndpoint";
            this.textBoxADEndpoint.Size = new System.Drawing.Size(444, 22);
            this.textBoxADEndpoint.TabIndex = 4;
            // 
            // labelADEndpoint
            // 
            this.labelADEndpoint.AutoSize = true;
            this.labelADEndpoint.Location = new System.Drawing.Point(20, 29);
            this.labelADEndpoint.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelADEndpoint.Name = "labelADEndpoint";
            this.labelADEndpoint.Size = new System.Drawing.Size(199, 16);
            this.labelADEndpoint.TabIndex = 12;
            this.labelADEndpoint.Text = "Active Directory Server (FQDN): ";
            // 
            // textBoxMsg
            // 
            this.textBoxMsg.BackColor = System.Drawing.Color.White;
            this.textBoxMsg.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxMsg.Location = new System.Drawing.Point(35, 26);
            this.textBoxMsg.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxMsg.Name = "textBoxMsg";
            this.textBoxMsg.ReadOnly = true;
            this.textBoxMsg.Size = new System.Drawing.Size(733, 22);
            this.textBoxMsg.TabIndex = 10;
            // 
            // FrmImportUsersFromActiveDirectory
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(800, 711);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.textBoxMsg);
            this.Controls.Add(this.groupBox4);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmImportUsersFromActiveDirectory";
            this.Text = "Import Users From Active Directory";
            this.Load += new System.EventHandler(this.FrmImportUsersFromActiveDirectory_Load);
            this.groupBox4.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
