/*
 * Asks for a start block and a block count in hex. On OK it writes a read multi-block command
 * string into the Buffer property of the open form named Form1, so block 10 with count 3 gives
 * 83231003. Cancel or Escape closes the dialog without touching Buffer.
 */
using System;
using System.Windows.Forms;


namespace USB_HID_1
{
    public class DlgRdMul : System.Windows.Forms.Form
    {
        private Label labelBlock;
        private TextBox textBoxBlock;
        private Label labelCount;
        private TextBox textBoxCount;
        private Button buttonOK;
        private Button buttonCancel;

        public DlgRdMul()
        {
            InitializeComponent();
        }

        /*---------------------------------------------------------------------/
        / function:   buttonOK_Click
        / Description: hand the read multi-block command "8323BBNN" to Form1's
        /             Buffer
        / input:      void
        / output:     void
        /---------------------------------------------------------------------*/
        private void buttonOK_Click(object sender, EventArgs e)
        {
            String command = "83";
            String flag = "23";
            // An empty field leaves Buffer empty, so Form1 sends nothing.
            if (textBoxBlock.Text.Length != 0 && textBoxCount.Text.Length != 0)
            {
                // OpenForms is indexed by each form's Name property, so this needs the main form
                // to be open under the name Form1.
                Form1 form1 = (Form1)Application.OpenForms["Form1"];
                form1.Buffer = command + flag + textBoxBlock.Text.PadLeft(2, '0') + textBoxCount.Text.PadLeft(2, '0');
            }
            Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void InitializeComponent()
        {
            this.labelBlock = new System.Windows.Forms.Label();
            this.textBoxBlock = new System.Windows.Forms.TextBox();
            this.labelCount = new System.Windows.Forms.Label();
            this.textBoxCount = new System.Windows.Forms.TextBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelBlock
            // 
            this.labelBlock.AutoSize = true;
            this.labelBlock.Location = new System.Drawing.Point(12, 15);
            this.labelBlock.Name = "labelBlock";
            this.labelBlock.Size = new System.Drawing.Size(80, 13);
            this.labelBlock.TabIndex = 0;
            this.labelBlock.Text = "Block (hex)";
            // 
            // textBoxBlock
            // 
            this.textBoxBlock.Location = new System.Drawing.Point(130, 12);
            this.textBoxBlock.MaxLength = 2;
            this.textBoxBlock.Name = "textBoxBlock";
            this.textBoxBlock.Size = new System.Drawing.Size(40, 20);
            this.textBoxBlock.TabIndex = 1;
            // 
            // labelCount
            // 
            this.labelCount.AutoSize = true;
            this.labelCount.Location = new System.Drawing.Point(12, 41);
            this.labelCount.Name = "labelCount";
            this.labelCount.Size = new System.Drawing.Size(110, 13);
            this.labelCount.TabIndex = 2;
            this.labelCount.Text = "Number of blocks (hex)";
            // 
            // textBoxCount
            // 
            this.textBoxCount.Location = new System.Drawing.Point(130, 38);
            this.textBoxCount.MaxLength = 2;
            this.textBoxCount.Name = "textBoxCount";
            this.textBoxCount.Size = new System.Drawing.Size(40, 20);
            this.textBoxCount.TabIndex = 3;
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(12, 71);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 4;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(95, 71);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // DlgRdMul
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(184, 106);
            this.Controls.Add(this.labelBlock);
            this.Controls.Add(this.textBoxBlock);
            this.Controls.Add(this.labelCount);
            this.Controls.Add(this.textBoxCount);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgRdMul";
            this.Text = "Read Multi-Block";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
