/*
 * Lists the signed-in account's stores and hands the chosen one back to the caller. Each row keeps
 * its MerchantEntity in Tag, so the choice maps straight back to the entity even when two stores
 * share a name. The Select button reads that entity, sets SelectMerchantItem and closes with OK,
 * while Cancel leaves it null.
 */
using System;
using System.Windows.Forms;

namespace Front.merchant
{
    using Front.utils;
    using Front.utils.entity;

    /// <summary>
    /// Store switch dialog opened by MainForm's button1. It lists UserConfig.merchantList and
    /// closes with OK and SelectMerchantItem set once a store is chosen.
    /// </summary>
    public class SelectMerchant : System.Windows.Forms.Form
    {
        /// <summary>
        /// The chosen store; null until the dialog closes with OK.
        /// </summary>
        public MerchantEntity SelectMerchantItem { get; private set; }

        public SelectMerchant()
        {
            InitializeComponent();
            this.loadLang();
            this.loadMerchantList();
        }

        private void loadLang()
        {
            this.Text = UserConfig.langRes.GetString("SelectMerchant_Form_Title");
            this.label1.Text = UserConfig.langRes.GetString("SelectMerchant_Choose_Switch_Store");
            this.columnHeader1.Text = UserConfig.langRes.GetString("SelectMerchant_List_Name_Header");
            this.button1.Text = UserConfig.langRes.GetString("SelectMerchant_Select_button_Text");
            this.button2.Text = UserConfig.langRes.GetString("SelectMerchant_Cancel_button_Text");
        }

        private void loadMerchantList()
        {
            // Needs UserConfig.merchantList to be set, as LoginForm does on sign-in; rows follow
            // the list's order.
            foreach (MerchantEntity merchantEntity in UserConfig.merchantList)
            {
                ListViewItem item = new ListViewItem(merchantEntity.merchantName);
                item.Tag = merchantEntity;
                this.listView1.Items.Add(item);
            }
        }

        /// <summary>
        /// 切换门店
        /// </summary>
        private void button1_Click(object sender, System.EventArgs e)
        {
            // With nothing chosen, the prompt is shown again and the dialog stays open.
            if (this.listView1.SelectedItems.Count == 0)
            {
                EmicroBobForm.Tip.Alter.Show(UserConfig.langRes.GetString("SelectMerchant_Choose_Switch_Store"), EmicroBobForm.Tip.ShowDock.Center);
                return;
            }
            // MultiSelect is off, so index 0 is the only selected row.
            this.SelectMerchantItem = (MerchantEntity)this.listView1.SelectedItems[0].Tag;
            this.DialogResult = DialogResult.OK;
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// HideSelection false keeps the chosen row highlighted while focus is on the buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(296, 20);
            this.label1.TabIndex = 0;
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.listView1.FullRowSelect = true;
            this.listView1.GridLines = true;
            this.listView1.HideSelection = false;
            this.listView1.Location = new System.Drawing.Point(12, 34);
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(296, 200);
            this.listView1.TabIndex = 1;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Width = 290;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(118, 246);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(90, 28);
            this.button1.TabIndex = 2;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Location = new System.Drawing.Point(218, 246);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(90, 28);
            this.button2.TabIndex = 3;
            // 
            // SelectMerchant
            // 
            this.AcceptButton = this.button1;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button2;
            this.ClientSize = new System.Drawing.Size(320, 286);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.button2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectMerchant";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        #endregion

    }
}
