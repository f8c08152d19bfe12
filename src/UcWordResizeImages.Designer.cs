namespace SeldaRen
{
    partial class UcWordResizeImages
    {
        private System.Windows.Forms.Label lblDesc;
        private System.Windows.Forms.Panel pnlFile;
        private System.Windows.Forms.Label lblFileCaption;
        private System.Windows.Forms.TextBox txtPath;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.GroupBox gbMode;
        private System.Windows.Forms.RadioButton rbByWidth;
        private System.Windows.Forms.RadioButton rbByHeight;
        private System.Windows.Forms.RadioButton rbCustom;
        private System.Windows.Forms.Label lblWidth;
        private System.Windows.Forms.NumericUpDown numWidth;
        private System.Windows.Forms.Label lblWidthUnit;
        private System.Windows.Forms.Label lblHeight;
        private System.Windows.Forms.NumericUpDown numHeight;
        private System.Windows.Forms.Label lblHeightUnit;
        private System.Windows.Forms.GroupBox gbType;
        private System.Windows.Forms.CheckBox chkInline;
        private System.Windows.Forms.CheckBox chkFloating;
        private System.Windows.Forms.Button btnExecute;
        private System.Windows.Forms.Label lblInfo;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label lblLoading;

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
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
