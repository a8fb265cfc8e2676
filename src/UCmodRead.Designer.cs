namespace SolneZo
{
    partial class UCmodRead
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.listView1 = new System.Windows.Forms.ListView();
            this.ClearValue = new System.Windows.Forms.LinkLabel();
            this.ValueText = new System.Windows.Forms.RichTextBox();
            this.button2 = new myButton();
            this.button1 = new myButton();
            this.butRead = new myButton();
            this.myButton1 = new myButton();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.listView1.CheckBoxes = true;
            this.listView1.FullRowSelect = true;
            this.listView1.GridLines = true;
            this.listView1.Location = new System.Drawing.Point(13, 21);
            this.listView1.Margin = new System.Windows.Forms.Padding(4);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(332, 367);
            this.listView1.TabIndex = 4;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // ClearValue
            // 
            this.ClearValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ClearValue.AutoSize = true;
            this.ClearValue.Location = new System.Drawing.Point(721, 28);
            this.ClearValue.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.ClearValue.Name = "ClearValue";
            this.ClearValue.Size = new System.Drawing.Size(47, 15);
            this.ClearValue.TabIndex = 3;
            this.ClearValue.TabStop = true;
            this.ClearValue.Text = "Clear";
            this.ClearValue.Click += new System.EventHandler(this.ClearValue_Click);
            // 
            // ValueText
            // 
            this.ValueText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ValueText.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.ValueText.Location = new System.Drawing.Point(356, 58);
            this.ValueText.Margin = new System.Windows.Forms.Padding(4);
            this.ValueText.Name = "ValueText";
            this.ValueText.ReadOnly = true;
            this.ValueText.Size = new System.Drawing.Size(411, 363);
            this.ValueText.TabIndex = 2;
            this.ValueText.Text = "";
            this.ValueText.TextChanged += new System.EventHandler(this.ValueText_TextChanged);
            // 
            // button2
            // 
            this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button2.BackColor = System.Drawing.Color.PowderBlue;
            this.button2.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.button2.Location = new System.Drawing.Point(121, 396);
            this.button2.Margin = new System.Windows.Forms.Padding(4);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(100, 29);
            this.button2.TabIndex = 1;
            this.button2.Text = "反选";
            this.button2.UseVisualStyleBackColor = false;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button1.BackColor = System.Drawing.Color.PowderBlue;
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.button1.Location = new System.Drawing.Point(13, 396);
            this.button1.Margin = new System.Windows.Forms.Padding(4);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(100, 29);
            this.button1.TabIndex = 1;
            this.button1.Text = "全选";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // butRead
            // 
            this.butRead.BackColor = System.Drawing.Color.PowderBlue;
            this.butRead.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.butRead.Location = new System.Drawing.Point(356, 21);
            this.butRead.Margin = new System.Windows.Forms.Padding(4);
            this.butRead.Name = "butRead";
            this.butRead.Size = new System.Drawing.Size(100, 29);
            this.butRead.TabIndex = 1;
            this.butRead.Text = "Read";
            this.butRead.UseVisualStyleBackColor = false;
            this.butRead.Click += new System.EventHandler(this.butRead_Click);
            // 
            // myButton1
            // 
            this.myButton1.BackColor = System.Drawing.Color.PowderBlue;
            this.myButton1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.myButton1.Location = new System.Drawing.Point(475, 21);
            this.myButton1.Margin = new System.Windows.Forms.Padding(4);
            this.myButton1.Name = "myButton1";
            this.myButton1.Size = new System.Drawing.Size(100, 29);
            this.myButton1.TabIndex = 5;
            this.myButton1.Text = "Save";
            this.myButton1.UseVisualStyleBackColor = false;
            this.myButton1.Click += new System.EventHandler(this.myButton1_Click);
            // 
            // UCmodRead
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScroll = true;
            this.Controls.Add(this.myButton1);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.ClearValue);
            this.Controls.Add(this.ValueText);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.butRead);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MinimumSize = new System.Drawing.Size(777, 464);
            this.Name = "UCmodRead";
            this.Size = new System.Drawing.Size(777, 464);
            this.Load += new System.EventHandler(this.UCRead_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private myButton butRead;
        private System.Windows.Forms.RichTextBox ValueText;
        private System.Windows.Forms.LinkLabel ClearValue;
        private System.Windows.Forms.ListView listView1;
        private myButton button1;
        private myButton button2;
        private myButton myButton1;
    }
}
