namespace SetToScheduler
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button BT_Add;
        private System.Windows.Forms.Button BT_Delete;
        private System.Windows.Forms.Button BT_FIN;
        private System.Windows.Forms.Label LB_Message;
        private System.Windows.Forms.TextBox textBox1;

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
            BT_Add = new System.Windows.Forms.Button();
            BT_Delete = new System.Windows.Forms.Button();
            BT_FIN = new System.Windows.Forms.Button();
            LB_Message = new System.Windows.Forms.Label();
            textBox1 = new System.Windows.Forms.TextBox();
            SuspendLayout();
            // 
            // BT_Add
            // 
            BT_Add.Location = new System.Drawing.Point(94, 163);
            BT_Add.Name = "BT_Add";
            BT_Add.Size = new System.Drawing.Size(240, 74);
            BT_Add.TabIndex = 0;
            BT_Add.Text = "スケジュールに登録";
            BT_Add.UseVisualStyleBackColor = true;
            BT_Add.Click += BT_Add_Click;
            // 
            // BT_Delete
            // 
            BT_Delete.Location = new System.Drawing.Point(94, 257);
            BT_Delete.Name = "BT_Delete";
            BT_Delete.Size = new System.Drawing.Size(240, 74);
            BT_Delete.TabIndex = 1;
            BT_Delete.Text = "スケジュールから削除";
            BT_Delete.UseVisualStyleBackColor = true;
            BT_Delete.Click += BT_Delete_Click;
            // 
            // BT_FIN
            // 
            BT_FIN.Location = new System.Drawing.Point(94, 360);
            BT_FIN.Name = "BT_FIN";
            BT_FIN.Size = new System.Drawing.Size(240, 74);
            BT_FIN.TabIndex = 2;
            BT_FIN.Text = "終了";
            BT_FIN.UseVisualStyleBackColor = true;
            BT_FIN.Click += BT_FIN_Click;
            // 
            // LB_Message
            // 
            LB_Message.AutoSize = true;
            LB_Message.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            LB_Message.Location = new System.Drawing.Point(24, 140);
            LB_Message.Name = "LB_Message";
            LB_Message.Size = new System.Drawing.Size(46, 16);
            LB_Message.TabIndex = 3;
            LB_Message.Text = "label1";
            // 
            // textBox1
            // 
            textBox1.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            textBox1.Location = new System.Drawing.Point(27, 19);
            textBox1.Multiline = true;
            textBox1.Name = "textBox1";
            textBox1.ReadOnly = true;
            textBox1.Size = new System.Drawing.Size(390, 118);
            textBox1.TabIndex = 4;
            textBox1.Text = "HeartyEmMouseを起動しておくと、AldeZoやHeartyLadderでTobiiのオプション画面やマイクロソフトのスクリーンキーボードを操作できるようになります。\r\nただし、手動で起動する" +
    "と管理者権限の確認が要求され、自分で操作できない場合があります。\r\nこのツールでスケジューラに登録しておけばログイン時に自動で起動されます。\r\n";
            // 
            // MainForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(429, 450);
            Controls.Add(textBox1);
            Controls.Add(LB_Message);
            Controls.Add(BT_FIN);
            Controls.Add(BT_Delete);
            Controls.Add(BT_Add);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "MainForm";
            Text = "HeartyEmMouseをタスクスケジューラに登録";
            Shown += MainForm_Shown;
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
