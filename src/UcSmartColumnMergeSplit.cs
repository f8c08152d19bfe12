/*
 * A user control with no child controls: the constructor only creates its component container and
 * sets font-based auto scaling, and Dispose releases that container before the base class cleans
 * up.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace SeldaRen
{
    public class UcSmartColumnMergeSplit : UserControl
    {
        private IContainer components = null;

        public UcSmartColumnMergeSplit()
        {
            InitializeComponent();
        }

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
            components = new Container();
            AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
