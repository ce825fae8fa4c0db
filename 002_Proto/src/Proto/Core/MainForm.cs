/*
 * Builds the main form and gates its visibility until the first activation.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Proto.Core.Sys;
using Proto.Core.Utilities;

namespace Proto.Core {
    public partial class MainForm : Form {
        private Point mouseLocationOnDown;

        public MainForm() {
            InitializeComponent();
            DoubleBuffered = true;
            tooltip = new ToolTip();

            Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        protected override void SetVisibleCore(bool value) {
            // Every show request is turned into a hide until canChangeVisibility is set, and the
            // result is mirrored into GuiManager.
            bool visible = canChangeVisibility? value : false;
            GuiManager._isProtoVisible = visible;
            base.SetVisibleCore(visible);
        }
    }
}
