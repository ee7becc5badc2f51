namespace Obvilix.Console.MMC
{
    partial class SendToDialog
    {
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
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SendToDialog));
            this.lbMessage = new System.Windows.Forms.Label();
            this.lbName = new System.Windows.Forms.Label();
            this.lbEmailAddress = new System.Windows.Forms.Label();
            this.lbTkNumber = new System.Windows.Forms.Label();
            this.lbPhoneNumber = new System.Windows.Forms.Label();
            this.txtName = new System.Windows.Forms.TextBox();
            this.txtEmailAddress = new System.Windows.Forms.TextBox();
            this.txtTkNumber = new System.Windows.Forms.TextBox();
            this.txtPhoneNumber = new System.Windows.Forms.TextBox();
            this.lbComments = new System.Windows.Forms.Label();
            this.txtComments = new System.Windows.Forms.TextBox();
            this.btnSend = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbMessage
            // 
            this.lbMessage.Location = new System.Drawing.Point(14, 11);
            this.lbMessage.Name = "lbMessage";
            this.lbMessage.Size = new System.Drawing.Size(286, 30);
            this.lbMessage.TabIndex = 0;
            this.lbMessage.Text = "Provide the below information to Melvezo Technical Support";
            // 
            // lbName
            // 
            this.lbName.AutoSize = true;
            this.lbName.Location = new System.Drawing.Point(14, 41);
            this.lbName.Name = "lbName";
            this.lbName.Size = new System.Drawing.Size(83, 13);
            this.lbName.TabIndex = 1;
            this.lbName.Text = "Name (Optional)";
            // 
            // lbEmailAddress
            // 
            this.lbEmailAddress.AutoSize = true;
            this.lbEmailAddress.Location = new System.Drawing.Point(14, 83);
            this.lbEmailAddress.Name = "lbEmailAddress";
            this.lbEmailAddress.Size = new System.Drawing.Size(120, 13);
            this.lbEmailAddress.TabIndex = 2;
            this.lbEmailAddress.Text = "Email address (Optional)";
            // 
            // lbTkNumber
            // 
            this.lbTkNumber.AutoSize = true;
            this.lbTkNumber.Location = new System.Drawing.Point(14, 123);
            this.lbTkNumber.Name = "lbTkNumber";
            this.lbTkNumber.Size = new System.Drawing.Size(189, 13);
            this.lbTkNumber.TabIndex = 3;
            this.lbTkNumber.Text = "Ticket Number (Optional and if known)";
            // 
            // lbPhoneNumber
            // 
            this.lbPhoneNumber.AutoSize = true;
            this.lbPhoneNumber.Location = new System.Drawing.Point(14, 165);
            this.lbPhoneNumber.Name = "lbPhoneNumber";
            this.lbPhoneNumber.Size = new System.Drawing.Size(126, 13);
            this.lbPhoneNumber.TabIndex = 4;
            this.lbPhoneNumber.Text = "Phone Number (Optional)";
            // 
            // txtName
            // 
            this.txtName.Location = new System.Drawing.Point(31, 60);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(269, 20);
            this.txtName.TabIndex = 5;
            // 
            // txtEmailAddress
            // 
            this.txtEmailAddress.Location = new System.Drawing.Point(31, 100);
            this.txtEmailAddress.Name = "txtEmailAddress";
            this.txtEmailAddress.Size = new System.Drawing.Size(269, 20);
            this.txtEmailAddress.TabIndex = 6;
            // 
            // txtTkNumber
            // 
            this.txtTkNumber.Location = new System.Drawing.Point(31, 142);
            this.txtTkNumber.Name = "txtTkNumber";
            this.txtTkNumber.Size = new System.Drawing.Size(269, 20);
            this.txtTkNumber.TabIndex = 7;
            // 
            // txtPhoneNumber
            // 
            this.txtPhoneNumber.Location = new System.Drawing.Point(31, 181);
            this.txtPhoneNumber.Name = "txtPhoneNumber";
            this.txtPhoneNumber.Size = new System.Drawing.Size(269, 20);
            this.txtPhoneNumber.TabIndex = 8;
            // 
            // lbComments
            // 
            this.lbComments.AutoSize = true;
            this.lbComments.Location = new System.Drawing.Point(14, 208);
            this.lbComments.Name = "lbComments";
            this.lbComments.Size = new System.Drawing.Size(104, 13);
            this.lbComments.TabIndex = 9;
            this.lbComments.Text = "Comments (Optional)";
            // 
            // txtComments
            // 
            this.txtComments.Location = new System.Drawing.Point(30, 230);
            this.txtComments.Multiline = true;
            this.txtComments.Name = "txtComments";
            this.txtComments.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtComments.Size = new System.Drawing.Size(270, 103);
            this.txtComments.TabIndex = 10;
            // 
            // btnSend
            // 
            this.btnSend.Location = new System.Drawing.Point(140, 347);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new System.Drawing.Size(75, 23);
            this.btnSend.TabIndex = 13;
            this.btnSend.Text = "&Send";
            this.btnSend.UseVisualStyleBackColor = true;
            this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(225, 347);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 14;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // SendToDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(312, 381);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSend);
            this.Controls.Add(this.txtComments);
            this.Controls.Add(this.lbComments);
            this.Controls.Add(this.txtPhoneNumber);
            this.Controls.Add(this.txtTkNumber);
            this.Controls.Add(this.txtEmailAddress);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.lbPhoneNumber);
            this.Controls.Add(this.lbTkNumber);
            this.Controls.Add(this.lbEmailAddress);
            this.Controls.Add(this.lbName);
            this.Controls.Add(this.lbMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SendToDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Send To Obvilix";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lbMessage;
        private System.Windows.Forms.Label lbName;
        private System.Windows.Forms.Label lbEmailAddress;
        private System.Windows.Forms.Label lbTkNumber;
        private System.Windows.Forms.Label lbPhoneNumber;
        private System.Windows.Forms.TextBox txtName;
        private System.Windows.Forms.TextBox txtEmailAddress;
        private System.Windows.Forms.TextBox txtTkNumber;
        private System.Windows.Forms.TextBox txtPhoneNumber;
        private System.Windows.Forms.Label lbComments;
        private System.Windows.Forms.TextBox txtComments;
        private System.Windows.Forms.Button btnSend;
        private System.Windows.Forms.Button btnCancel;

    }
}
