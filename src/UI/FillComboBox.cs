/*
 * Fills WinForms combo boxes from Act framework data: process stages, pick list entries, users and
 * companies. Overloads that take a name look up the process or pick list and pass it to the
 * sibling overload that does the filling. The three pick list fillers clear the box and add a
 * blank entry on request, add the entries, and select the one whose value text equals the selected
 * value. If none matches, they fall back to a prefix search or free text. Users and companies are
 * bound through DataSource instead of being added as items.
 */
using System.Windows.Forms;
using Act.Framework;
using Act.Framework.Companies;
using Act.Framework.Opportunities;
using Act.Framework.PickLists;
using Act.Framework.Users;
using Act.UI;

namespace IxviVex.UI
{
    class FillComboBox
    {
        ActUI ac;
        ActFramework actfwk;
        Act.UI.ActApplication actapp = null;

        /// <summary>
        /// The framework and application handles are copied once here, so they must be set on the
        /// ActUI before construction; the process-and-stage filler reads ac.actfwk again on each
        /// call instead.
        /// </summary>
        public FillComboBox(ActUI actLibrary)
        {
            ac = actLibrary;
            actfwk = ac.actfwk;
            actapp = ac.actapp;
        }

        /// <summary>
        /// Lists every stage of every process in one box, with the stage object as each entry's
        /// value; when clearCurrentValues is false the entries are appended after the existing
        /// ones.
        /// </summary>
        public void FillWith_OpportunityProcessAndStages(ref ComboBox cmb, bool clearCurrentValues = true, string selectedValue = null)
        {
            if (clearCurrentValues)
                cmb.Items.Clear();

            //Fill with Process and Stages
            foreach (var proc in ac.actfwk.StageManager.Processes)
            {
                foreach (var stage in proc.Stages)
                {
                    // For process "Service" and stage "Closed" the entry text is "Service-Closed",
                    // which is the form selectedValue must take to match.
                    string stageName = proc.Name + "-" + stage.Name;
                    int i = cmb.Items.Add(new ListItem(stageName, stage));
                }
            }
            cmb.DisplayMember = "Name";
            cmb.ValueMember = "Val";

            // The items are ListItem objects, equal when their text matches, so this selects the
            // item shown as selectedValue, e.g. "Sales-Won".
            if (selectedValue != null)
                cmb.SelectedItem = new ListItem(selectedValue, null);
        }

        public void FillWith_OpportunityStages(string _ProcessName, ref ComboBox _Cmb, bool _ClearCurrentValues, string _SelectedValue)
        {
            Process _Process = ac.Opportunities.GetProcess(_ProcessName);
            fillComboBoxWith_OpportunityStages(_Process, ref _Cmb, _ClearCurrentValues, _SelectedValue);
        }

        /// <summary>
        /// Adds the Stage objects themselves, shown through their Name property, so SelectedItem
        /// returns a Stage.
        /// </summary>
        public void fillComboBoxWith_OpportunityStages(Process _Process, ref ComboBox _Cmb, bool _ClearCurrentValues, string _SelectedValue)
        {
            if (_ClearCurrentValues)
                _Cmb.Items.Clear();
            _Cmb.DisplayMember = $"Name";

            foreach (Stage _Stage in _Process.Stages)
                _Cmb.Items.Add(_Stage);

            // FindString picks the first entry whose text starts with the value, ignoring case,
            // e.g. "qual" selects "Qualify"; with no match it returns -1, which clears the
            // selection.
            if (!string.IsNullOrEmpty(_SelectedValue))
                _Cmb.SelectedIndex = _Cmb.FindString(_SelectedValue);
        }


        public void fillComboBoxWith_PickListText(string _PickListName, ref ComboBox _Cmb, bool _ClearCurrentValues, bool _AddBlankEntry, string _SelectedValue)
        {
            fillComboBoxWith_PickListText(actfwk.PickLists.GetPickList(_PickListName), ref _Cmb, _ClearCurrentValues, _AddBlankEntry, _SelectedValue);
        }

        /// <summary>
        /// A null pick list changes nothing, not even clearing; otherwise the raw item values are
        /// added as entries.
        /// </summary>
        public void fillComboBoxWith_PickListText(PickList _PickList, ref ComboBox _Cmb, bool _ClearCurrentValues, bool _AddBlankEntry, string _SelectedValue)
        {
            if (_PickList != null)
            {
                if (_ClearCurrentValues)
                    _Cmb.Items.Clear();
                if (_AddBlankEntry)
                    _Cmb.Items.Add("");

                if (_PickList != null)
                {
                    foreach (PickListItem _Item in _PickList.Items)
                    {
                        int i = _Cmb.Items.Add(_Item.Value);

                        // Compares the exact value text; if several items match, the last one
                        // stays selected.
                        if (_Item.Value.ToString() == _SelectedValue)
                            _Cmb.SelectedIndex = i;
                    }
                }
                // A DropDownList cannot show text that is not an entry, so it falls back to the
                // first prefix match; an editable box shows selectedValue as typed instead. This
                // is skipped if an entry was already selected in a box that was not cleared.
                if (_Cmb.SelectedIndex == -1)
                    if (_Cmb.DropDownStyle == ComboBoxStyle.DropDownList)
                        _Cmb.SelectedIndex = _Cmb.FindString(_SelectedValue);
                    else
                        _Cmb.Text = _SelectedValue;
            }
        }


        public void fillComboBoxWith_PickListTextAndDescription(string _PickListName, ref ComboBox _Cmb, bool _ClearCurrentValues, bool _AddBlankEntry, string _SelectedValue)
        {
            fillComboBoxWith_PickListTextAndDescription(actfwk.PickLists.GetPickList(_PickListName), ref _Cmb, _ClearCurrentValues, _AddBlankEntry, _SelectedValue);
        }

        /// <summary>
        /// Entries read "Value - Description", e.g. "NY - New York", with the PickListItem as
        /// value, but the exact match below compares only the Value, so "NY" selects that entry.
        /// </summary>
        public void fillComboBoxWith_PickListTextAndDescription(PickList _PickList, ref ComboBox _Cmb, bool _ClearCurrentValues, bool _AddBlankEntry, string _SelectedValue)
        {
            if (_PickList != null)
            {
                if (_ClearCurrentValues)
                    _Cmb.Items.Clear();
                if (_AddBlankEntry)
                    _Cmb.Items.Add("");
                _Cmb.DisplayMember = "Name"; 
                _Cmb.ValueMember = "Value";

                if (_PickList != null)
                {
                    foreach (PickListItem _Item in _PickList.Items)
                    {
                        int i = _Cmb.Items.Add(new ListItem($"{_Item.Value} - {_Item.Description}", _Item));

                        if (_Item.Value.ToString() == _SelectedValue)
                            _Cmb.SelectedIndex = i;
                    }
                }
                // The prefix fallback searches the combined text, so a selectedValue such as "N"
                // picks the first entry starting with it.
                if (_Cmb.SelectedIndex == -1)
                    if (_Cmb.DropDownStyle == ComboBoxStyle.DropDownList)
                        _Cmb.SelectedIndex = _Cmb.FindString(_SelectedValue);
                    else
                        _Cmb.Text = _SelectedValue;
            }
        }

        public void fillComboBoxWith_PickListItems(string _PickListName, ref ComboBox _Cmb, bool _ClearCurrentValues, bool _AddBlankEntry, string _SelectedValue)
        {
            fillComboBoxWith_PickListItems(actfwk.PickLists.GetPickList(_PickListName), ref _Cmb, _ClearCurrentValues, _AddBlankEntry, _SelectedValue);
        }

        /// <summary>
        /// Each entry shows only the value but still carries the PickListItem as its value.
        /// </summary>
        public void fillComboBoxWith_PickListItems(PickList _PickList, ref ComboBox _Cmb, bool _ClearCurrentValues, bool _AddBlankEntry, string _SelectedValue)
        {
            if (_PickList != null)
            {
                if (_ClearCurrentValues)
                    _Cmb.Items.Clear();
                if (_AddBlankEntry)
                    _Cmb.Items.Add("");
                _Cmb.DisplayMember = "Name";
                _Cmb.ValueMember = "Value";

                if (_PickList != null)
                {
                    foreach (PickListItem _Item in _PickList.Items)
                    {
                        int i = _Cmb.Items.Add(new ListItem($"{_Item.Value}", _Item));

                        if (_Item.Value.ToString() == _SelectedValue)
                            _Cmb.SelectedIndex = i;
                    }
                }
                if (_Cmb.SelectedIndex == -1)
                    if (_Cmb.DropDownStyle == ComboBoxStyle.DropDownList)
                        _Cmb.SelectedIndex = _Cmb.FindString(_SelectedValue);
                    else
                        _Cmb.Text = _SelectedValue;
            }
        }

        /// <summary>
        /// Binding through DataSource replaces the item list; while it is set, the other fillers'
        /// Items.Clear and Items.Add on the same box throw ArgumentException.
        /// </summary>
        public void fillComboBoxWith_UserRecords(ref ComboBox _Cmb, User _SelectedUser)
        {
            var users = ac.actfwk.Users.Users;
            _Cmb.DataSource = users;
            _Cmb.DisplayMember = "DisplayName";

            if (_SelectedUser != null)
            {
                _Cmb.SelectedItem = _SelectedUser;
            }
        }

        public void fillComboBoxWith_CompanyRecords(ref ComboBox CMB, Company SELECTEDCOMPANY)
        {
            // Companies come sorted by name; a null or empty result leaves the box's contents and
            // data source as they were.
            Act.Framework.Companies.CompanyList companies = ac.actfwk.Companies.GetCompanies(ac.Companies.SortBy_CompanyName);

            if (companies != null && companies.Count > 0)
            {
                CMB.DataSource = companies;
                CMB.DisplayMember = "Name";

                if (SELECTEDCOMPANY != null)
                    CMB.SelectedItem = SELECTEDCOMPANY;
            }
        }

    }
}
