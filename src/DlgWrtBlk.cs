/*
 * Asks for a block number and four data bytes in hex. On OK it writes a write block command string
 * into the Buffer property of the open form named Form1, so block 3 with data A1B2C3D4 gives
 * 832103A1B2C3D4. Cancel or Escape closes the dialog without touching Buffer.
 */
using System;
using System.Windows.Forms;


namespace USB_HID_1
{
    public class DlgWrtBlk : System.Windows.Forms.Form
    {
        private Label labelBlock;
        private TextBox textBoxBlock;
        private Label labelData;
        private TextBox textBoxData;
        private Button buttonOK;
        private Button buttonCancel;

        public DlgWrtBlk()
        {
            InitializeComponent();
        }

        /*---------------------------------------------------------------------/
        / function:   buttonOK_Click
        / Description: hand the write block command "8321BBDDDDDDDD" to Form1's
        /             Buffer
        / input:      void
        / output:     void
        /---------------------------------------------------------------------*/
        private void buttonOK_Click(object sender, EventArgs e)
        {
            String command = "83";
            String flag = "21";
            // An empty field leaves Buffer empty, so Form1 sends nothing.
            if (textBoxBlock.Text.Length != 0 && textBoxData.Text.Length != 0)
            {
                Form1 form1 = (Form1)Application.OpenForms["Form1"];
                // Only the block is padded; the data goes in as typed, up to the eight characters
                // that MaxLength allows.
                form1.Buffer = command + flag + textBoxBlock.Text.PadLeft(2, '0') + textBoxData.Text;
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
            this.labelData = new System.Windows.Forms.Label();
            this.textBoxData = new System.Windows.Forms.TextBox();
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
            // labelData
            // 
            this.labelData.AutoSize = true;
            this.labelData.Location = new System.Drawing.Point(12, 41);
            this.labelData.Name = "labelData";
            this.labelData.Size = new System.Drawing.Size(110, 13);
            this.labelData.TabIndex = 2;
            this.labelData.Text = "Data (4 bytes, hex)";
            // 
            // textBoxData
            // 
            this.textBoxData.Location = new System.Drawing.Point(130, 38);
            this.textBoxData.MaxLength = 8;
            this.textBoxData.Name = "textBoxData";
            this.textBoxData.Size = new System.Drawing.Size(80, 20);
            this.textBoxData.TabIndex = 3;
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
            // DlgWrtBlk
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(224, 106);
            this.Controls.Add(this.labelBlock);
            this.Controls.Add(this.textBoxBlock);
            this.Controls.Add(this.labelData);
            this.Controls.Add(this.textBoxData);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgWrtBlk";
            this.Text = "Write Block";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
