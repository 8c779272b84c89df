/*
 * Shows the Button children of a TableLayoutPanel only while the mouse is over the panel or one of
 * its children has focus. The constructor wires mouse enter/leave on the panel and on each child,
 * and focus events on each child, and every handler ends in showButtons. Mouse-leave is checked
 * against the cursor's screen position, so moving from the panel onto one of its children does not
 * hide the buttons. While no device is connected or a read or write is running, visibility is left
 * untouched.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace GarvaBex
{
    public class PanelState
    {
        /// <summary>
        /// Set once in the constructor; only controls present at that moment get handlers.
        /// </summary>
        TableLayoutPanel pan;
        private bool mouseInPanel;
        
        private bool oneOfControlsFocused
        {
            get
            {
                // Checks direct children only, not nested controls.
                foreach (Control ctrl in pan.Controls)
                    if (ctrl.Focused)
                        return true;
                return false;
            }
        }

        public bool MouseInPanel
        {
            get { return mouseInPanel; }
            // The setter re-applies visibility even when the value does not change.
            set
            {
                mouseInPanel = value;
                showButtons();
            }
        }
        
        void showButtons()
        {
            if (!mainForm.CurrentInterraction.DeviceConnected ||
                mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromDevice ||
                mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.WriteToDevice)
                return;

            foreach (Control ctrl in pan.Controls)
            {
                var btn = ctrl as Button;
                // This is an exact type match, so Button subclasses and all other controls keep
                // their visibility.
                if (ctrl.GetType().Equals(typeof(Button)))
                    btn.Visible = MouseInPanel || oneOfControlsFocused;
            }
        }
        
        public PanelState(TableLayoutPanel panel)
        {
            try
            {
                pan = panel;
                pan.MouseEnter += mouseEnterPanel;
                pan.MouseLeave += mouseLeavePanel;
                for (int i = 0; i < pan.Controls.Count; i++)
                {
                    pan.Controls[i].LostFocus += lostFocus;
                    pan.Controls[i].GotFocus += gotFocus;
                    pan.Controls[i].MouseEnter += mouseEnterPanel;
                    pan.Controls[i].MouseLeave += mouseLeavePanel;
                }
            }
            catch (Exception e)
            {
                // The error is logged and not rethrown, so handlers wired before the failure stay
                // attached.
                mainForm.AddToLog("При назначении обработчиков статуса панели произошла ошибка: " + e.ToString());
            }
        }

        void gotFocus(object sender, EventArgs e)
        {
            showButtons();
        }

        private void lostFocus(object sender, EventArgs e)
        {
            showButtons();
        }

        private void mouseEnterPanel(object sender, EventArgs e)
        {
            MouseInPanel = true;
        }

        private void mouseLeavePanel(object sender, EventArgs e)
        {
            try
            {
                Point cursorScreenLocation = Cursor.Position;
                Point panelLocationInForm = pan.Location;
                // Location is relative to the parent, so it is converted to screen coordinates
                // through the parent.
                Point panelScreenLocation = pan.Parent.PointToScreen(panelLocationInForm);
                Size panelSize = pan.Size;
                // The cursor counts as inside only when it is more than 2 pixels from each edge.
                // For a panel at screen X 100 with width 200, X must satisfy 102 < X < 298.
                int indent = 2;
                if (!(panelScreenLocation.X + indent < cursorScreenLocation.X
                    && cursorScreenLocation.X < panelScreenLocation.X + panelSize.Width - indent))
                {
                    MouseInPanel = false;
                    return;
                }
                if (panelScreenLocation.Y + indent < cursorScreenLocation.Y
                    && cursorScreenLocation.Y < panelScreenLocation.Y + panelSize.Height - indent)
                    MouseInPanel = true;
                else
                    MouseInPanel = false; 
            }
            catch (Exception exc)
            {
                // Geometry errors, such as a missing parent, are shown to the user and also
                // logged.
                MessageBox.Show("Ошибка: " + exc.ToString(), "Ошибка");
                mainForm.AddToLog("Ошибка при определении выхода курсора за пределы панели: " + exc.ToString());
            }
        }
    }
}
