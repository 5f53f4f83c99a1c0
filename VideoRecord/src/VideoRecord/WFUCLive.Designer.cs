namespace VideoRecord
{
    partial class WFUCLive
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

        private void InitializeComponent()
        {
            this.bRecord = new System.Windows.Forms.Button();
            this.pMonitor = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // bRecord
            // 
            this.bRecord.Location = new System.Drawing.Point(-6, 66);
            this.bRecord.Name = "bRecord";
            this.bRecord.Size = new System.Drawing.Size(75, 23);
            this.bRecord.TabIndex = 0;
            this.bRecord.Text = "button1";
            this.bRecord.UseVisualStyleBackColor = true;
            // 
            // pMonitor
            // 
            this.pMonitor.Location = new System.Drawing.Point(0, 0);
            this.pMonitor.Name = "pMonitor";
            this.pMonitor.Size = new System.Drawing.Size(75, 50);
            this.pMonitor.TabIndex = 1;
            // 
            // WFUCLive
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Red;
            this.Controls.Add(this.bRecord);
            this.Controls.Add(this.pMonitor);
            this.Name = "WFUCLive";
            this.SizeChanged += new System.EventHandler(this.WFUCLive_SizeChanged);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button bRecord;
        private System.Windows.Forms.Panel pMonitor;
    }
}
