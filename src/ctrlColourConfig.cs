/*
 * A single row control that edits one colour rule: a field, an operator, a value and a background
 * colour. Picking a field rebuilds the operator choices and the value input for that field's type.
 * Picking an operator then shows or hides the value inputs. The constructor wires both handlers
 * before binding the fields, then restores an existing mapping. GetColourMapping reads the current
 * inputs back into a new ColourMapping. A click on any part of the row makes it the selected row
 * on its hosting form.
 */
using System;
using System.Windows.Forms;
using Act.Framework.MutableEntities;
using Act.Framework.ComponentModel;

namespace IxviVex
{
    internal class ctrlColourConfig : UserControl
    {
        #region variables and properties
        /// <summary>
        /// The setter also repaints the row. Because the constructor always sets this, the
        /// GhostWhite colour from the designer is replaced at once by White or LightSteelBlue.
        /// </summary>
        public bool IsSelected { get { return Selected; } 
                                 set {
            Selected = value;
            this.BackColor = Selected ?  System.Drawing.Color.LightSteelBlue : System.Drawing.Color.White;
        } }
        private bool Selected = false;

        /// <summary>
        /// Used to look up picklists and to fill the value combo from them.
        /// </summary>
        private ActUI ac;
        /// <summary>
        /// Holds the descriptor last chosen in cmbField and is reassigned on every field change.
        /// </summary>
        private MutableEntityFieldDescriptor Field;
        private System.Windows.Forms.Label lblValue;
        private System.Windows.Forms.ComboBox cmbValue;
        private System.Windows.Forms.Label lblColour;
        private System.Windows.Forms.Panel pnlColour;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbOperator;
        private System.Windows.Forms.DateTimePicker dtValue;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cmbField;
        #endregion

        #region constructor
        /// <summary>
        /// MAP is null for a new rule, which keeps the defaults produced by binding FIELDS.
        /// </summary>
        public ctrlColourConfig(ActUI actUI, MutableEntityFieldDescriptor[] FIELDS, ColourMapping MAP, bool SELECTED)
        {
            InitializeComponent();
            ac = actUI;
            IsSelected = SELECTED;

            // Handlers are attached before binding, so binding the data source, which selects the
            // first field, also fills the operator list for that field.
            cmbField.SelectedIndexChanged += new System.EventHandler(cmbField_SelectedIndexChanged);
            cmbOperator.SelectedIndexChanged += new System.EventHandler(cmbOperator_SelectedIndexChanged);
            cmbField.DataSource = FIELDS;
            cmbField.DisplayMember = "DisplayName";

            if (MAP != null)
            {
                // Selecting the field fires its handler, which clears and refills the operator and
                // value lists. That is why the operator and value are restored only after this
                // line.
                cmbField.SelectedItem = MAP.TriggerField;
                // FindString matches the first item that starts with the text, ignoring case, and
                // returns -1 when nothing matches. A setting of -1 leaves no operator selected.
                cmbOperator.SelectedIndex = String.IsNullOrEmpty(MAP.Operator) ? -1 : cmbOperator.FindString(MAP.Operator);
                if (MAP.DateFieldValue != null)  dtValue.Value = MAP.DateFieldValue.Value;
                // A picklist or Yes/No combo only shows a text that is in its items, so a stored
                // value missing from the list is added first. A Simple combo takes any text.
                if(cmbValue.DropDownStyle != System.Windows.Forms.ComboBoxStyle.Simple)
                    if(!cmbValue.Items.Contains(MAP.FieldValue)) cmbValue.Items.Add(MAP.FieldValue);
                cmbValue.Text = MAP.FieldValue;
                // Color.Empty means no colour was stored, so the panel keeps its designer colour,
                // SystemColors.Control.
                if (MAP.Colour != System.Drawing.Color.Empty) pnlColour.BackColor = MAP.Colour;
            }
        }
        #endregion

        /// <summary>
        /// HIDE true hides the label and both inputs. HIDE false shows all three, then
        /// DisplayValueFields hides whichever input does not suit the selected field's type.
        /// </summary>
        private void HideValueFields(bool HIDE)
        {
            lblValue.Visible = cmbValue.Visible = dtValue.Visible = !HIDE;
            if (!HIDE) DisplayValueFields(((MutableEntityFieldDescriptor)cmbField.SelectedItem).ACTFieldType);
        }

        /// <summary>
        /// A type not listed in either group leaves the visibility as it was.
        /// </summary>
        private void DisplayValueFields(Act.Framework.Database.FieldDataType FIELDTYPE)
        {
            switch (FIELDTYPE)
            {
                case Act.Framework.Database.FieldDataType.Date:
                case Act.Framework.Database.FieldDataType.DateTime:
                    cmbValue.Visible = false;
                    dtValue.Visible = true;
                    break;
                case Act.Framework.Database.FieldDataType.Autonumber:
                case Act.Framework.Database.FieldDataType.ID:
                case Act.Framework.Database.FieldDataType.Boolean:
                case Act.Framework.Database.FieldDataType.Text:
                case Act.Framework.Database.FieldDataType.Int:
                case Act.Framework.Database.FieldDataType.Decimal:
                case Act.Framework.Database.FieldDataType.List:
                case Act.Framework.Database.FieldDataType.LongText:
                case Act.Framework.Database.FieldDataType.WebLink:
                case Act.Framework.Database.FieldDataType.MultiValue:
                    cmbValue.Visible = true;
                    dtValue.Visible = false;
                    break;
            }
        }

        private void cmbOperator_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Every operator the field handler offers falls into one of these two groups, so each
            // selection either shows or hides the value inputs.
            switch (cmbOperator.Text)
            {
                case "Contains":
                case "Does Not Contain":
                case "Equal To":
                case "Ends With":
                case "Greater Than":
                case "Less Than":
                case "Not Equal To":
                case "On or After":
                case "On or Before":
                case "Starts With":
                    HideValueFields(false);
                    break;
                // No value input is shown for these operators, but GetColourMapping still reads
                // the hidden combo text and date.
                case "Is Future Date":
                case "Is Past Date":
                case "Today":
                case "Yesterday":
                    HideValueFields(true);
                    break;
            }
        }

        private void cmbField_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Both lists are rebuilt for each field choice, so values from an earlier field's
            // picklist never carry over.
            cmbOperator.Items.Clear();
            cmbValue.Items.Clear();

            // Every item in the bound array must be a MutableEntityFieldDescriptor, since a null
            // here makes the next line throw.
            Field = (cmbField.SelectedItem as MutableEntityFieldDescriptor);

            //if Date or Datetime, hide Value combo and show date picker
            switch (Field.ACTFieldType)
            {
                case Act.Framework.Database.FieldDataType.Date:
                case Act.Framework.Database.FieldDataType.DateTime:
                    cmbValue.Visible = false;
                    dtValue.Visible = true;
                    cmbOperator.Items.AddRange(new string[] { "Equal To", "Is Future Date", "Is Past Date", "Not Equal To", "On or After", "On or Before", "Today", "Yesterday" });
                    // Selecting "Equal To" fires the operator handler. That handler calls
                    // HideValueFields(false), which shows the date picker again.
                    cmbOperator.SelectedItem = "Equal To";
                    break;
                case Act.Framework.Database.FieldDataType.Autonumber:
                case Act.Framework.Database.FieldDataType.ID:
                case Act.Framework.Database.FieldDataType.Int:
                    // Visibility is not set in this case. The selection below fires the operator
                    // handler, which shows cmbValue for these types.
                    cmbValue.DropDownStyle = ComboBoxStyle.Simple;
                    cmbOperator.Items.AddRange(new string[] { "Equal To", "Greater Than", "Less Than", "Not Equal To" });
                    cmbOperator.SelectedItem = "Equal To";
                    break;
                case Act.Framework.Database.FieldDataType.Text:
                case Act.Framework.Database.FieldDataType.Decimal:
                case Act.Framework.Database.FieldDataType.List:
                case Act.Framework.Database.FieldDataType.WebLink:
                case Act.Framework.Database.FieldDataType.MultiValue:
                case Act.Framework.Database.FieldDataType.LongText:
                    //find picklist
                    Act.Framework.PickLists.PickList PL = ac.actfwk.PickLists.GetPickList(Field);
                    //if there is a picklist fill the value combo box with values, else set it to a Simple one so users can enter their own values
                    if (PL != null)
                    {
                        new UI.FillComboBox(ac).fillComboBoxWith_PickListText(PL, ref cmbValue, false, true, "");
                        cmbValue.DropDownStyle = ComboBoxStyle.DropDown;
                    }
                    else
                        cmbValue.DropDownStyle = System.Windows.Forms.ComboBoxStyle.Simple;

                    cmbOperator.Items.AddRange(new string[] { "Contains", "Does Not Contain", "Equal To", "Ends With", "Not Equal To", "Starts With" });
                    cmbOperator.SelectedItem = "Equal To";
                    break;
                case Act.Framework.Database.FieldDataType.Boolean:
                    cmbValue.Items.AddRange(new string[] { "Yes", "No" });
                    // DropDownList limits the value to the two entries Yes and No.
                    cmbValue.DropDownStyle = ComboBoxStyle.DropDownList;
                    cmbOperator.Items.Add("Equal To");
                    // Setting index 0 fires the operator handler, which shows the Yes/No combo.
                    cmbOperator.SelectedIndex = 0;
                    break;
            }
        }

        /// <summary>
        /// The dialog starts at the current colour. Cancelling leaves the panel unchanged.
        /// </summary>
        private void pnlColour_DoubleClick(object sender, EventArgs e)
        {
            ColorDialog cd = new ColorDialog();
            cd.Color = pnlColour.BackColor;
            cd.FullOpen = true;
            if (cd.ShowDialog() == DialogResult.OK)
            {
                pnlColour.BackColor = cd.Color;
            }
        }

        /// <summary>
        /// The labels, combos, colour panel and row all route their clicks here. The row must sit
        /// in a frmConfigure, or the cast throws. Other rows in the parent panel are cleared before
        /// this row is marked selected.
        /// </summary>
        private void ctrlColourConfig_Click(object sender, EventArgs e)
        {
            ((frmConfigure)this.TopLevelControl).ClearSelection(this.Parent as FlowLayoutPanel);
            this.IsSelected = true;
        }

        /// <summary>
        /// A field must be selected, or reading DisplayName throws.
        /// </summary>
        public ColourMapping GetColourMapping()
        {
            ColourMapping ret = new ColourMapping();
            ret.TriggerField = (MutableEntityFieldDescriptor)cmbField.SelectedItem;
            ret.TriggerFieldName = ret.TriggerField.DisplayName;
            ret.Operator = cmbOperator.Text;
            ret.FieldValue = cmbValue.Text;
            // TryParse writes 0 when it fails. So "42" gives 42 for both numbers, "3.5" gives 0
            // and 3.5, and "abc" gives 0 for both. The decimal parse follows the current culture's
            // separator.
            Int32.TryParse(ret.FieldValue, out Int32 intResult);
            ret.IntFieldValue = intResult;
            Decimal.TryParse(ret.FieldValue, out Decimal decResult);
            ret.DecimalFieldValue = decResult;
            // The picker's date, with the time removed, is stored even when the picker is hidden.
            ret.DateFieldValue = dtValue.Value.Date;
            // Visible reads false while the row itself is not shown. In that case FieldValue stays
            // as the combo text.
            if (dtValue.Visible) ret.FieldValue = dtValue.Value.ToShortDateString();
            ret.Colour = pnlColour.BackColor;
            return ret;
        }



        #region designer
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The designer container is disposed above. The child controls in Controls are
            // disposed by the base class.
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblValue = new System.Windows.Forms.Label();
            this.cmbValue = new System.Windows.Forms.ComboBox();
            this.lblColour = new System.Windows.Forms.Label();
            this.pnlColour = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbOperator = new System.Windows.Forms.ComboBox();
            this.dtValue = new System.Windows.Forms.DateTimePicker();
            this.label3 = new System.Windows.Forms.Label();
            this.cmbField = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // lblValue
            // 
            this.lblValue.AutoSize = true;
            this.lblValue.Location = new System.Drawing.Point(505, 11);
            this.lblValue.Name = "lblValue";
            this.lblValue.Size = new System.Drawing.Size(37, 13);
            this.lblValue.TabIndex = 0;
            this.lblValue.Text = "Value:";
            this.lblValue.Click += new System.EventHandler(this.ctrlColourConfig_Click);
            // 
            // cmbValue
            // 
            this.cmbValue.Location = new System.Drawing.Point(546, 7);
            this.cmbValue.Name = "cmbValue";
            this.cmbValue.Size = new System.Drawing.Size(200, 21);
            this.cmbValue.TabIndex = 3;
            this.cmbValue.Click += new System.EventHandler(this.ctrlColourConfig_Click);
            // 
            // lblColour
            // 
            this.lblColour.AutoSize = true;
            this.lblColour.Location = new System.Drawing.Point(753, 11);
            this.lblColour.Name = "lblColour";
            this.lblColour.Size = new System.Drawing.Size(68, 13);
            this.lblColour.TabIndex = 2;
            this.lblColour.Text = "Background:";
            this.lblColour.Click += new System.EventHandler(this.ctrlColourConfig_Click);
            // 
            // pnlColour
            // 
            this.pnlColour.BackColor = System.Drawing.SystemColors.Control;
            this.pnlColour.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pnlColour.Location = new System.Drawing.Point(827, 7);
            this.pnlColour.Name = "pnlColour";
            this.pnlColour.Size = new System.Drawing.Size(21, 21);
            this.pnlColour.TabIndex = 4;
            this.pnlColour.DoubleClick += new System.EventHandler(this.pnlColour_DoubleClick);
            this.pnlColour.Click += new System.EventHandler(this.ctrlColourConfig_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(306, 11);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(51, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Operator:";
            this.label2.Click += new System.EventHandler(this.ctrlColourConfig_Click);
            // 
            // cmbOperator
            // 
            this.cmbOperator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbOperator.FormattingEnabled = true;
            this.cmbOperator.Location = new System.Drawing.Point(362, 7);
            this.cmbOperator.Name = "cmbOperator";
            this.cmbOperator.Size = new System.Drawing.Size(137, 21);
            this.cmbOperator.TabIndex = 1;
            this.cmbOperator.Click += new System.EventHandler(this.ctrlColourConfig_Click);
            // 
            // dtValue
            // 
            this.dtValue.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtValue.Location = new System.Drawing.Point(546, 7);
            this.dtValue.Name = "dtValue";
            this.dtValue.Size = new System.Drawing.Size(103, 20);
            this.dtValue.TabIndex = 2;
            this.dtValue.Visible = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(4, 11);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(32, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "Field:";
            // 
            // cmbField
            // 
            this.cmbField.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.cmbField.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cmbField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbField.FormattingEnabled = true;
            this.cmbField.Location = new System.Drawing.Point(43, 7);
            this.cmbField.Name = "cmbField";
            this.cmbField.Size = new System.Drawing.Size(257, 21);
            this.cmbField.TabIndex = 0;
            // 
            // ctrlColourConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.GhostWhite;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.Controls.Add(this.cmbField);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.dtValue);
            this.Controls.Add(this.cmbOperator);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.pnlColour);
            this.Controls.Add(this.lblColour);
            this.Controls.Add(this.cmbValue);
            this.Controls.Add(this.lblValue);
            this.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.Name = "ctrlColourConfig";
            this.Size = new System.Drawing.Size(857, 37);
            this.Click += new System.EventHandler(this.ctrlColourConfig_Click);
            this.ResumeLayout(false);
            this.PerformLayout();

        }




        #endregion
    }
}
