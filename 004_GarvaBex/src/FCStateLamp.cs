/*
 * Wraps a 16×16 picture box that shows one of five coloured circle images, plus a hover tooltip,
 * so a status row can switch a lamp by calling ChangeLampState with a colour and a text. The lamp
 * remembers the last colour it was given and skips the update when both the colour and the tooltip
 * already match.
 */
using System.Drawing;
using System.Windows.Forms;
using GarvaBex.Properties;

namespace GarvaBex
{
    public class FCStateLamp
    {
        public PictureBox Lamp;
        private LampColor CurrentColor;
        private ToolTip toolTip;

        /// <summary>
        /// The lamp starts grey with no tooltip. GetToolTip returns an empty string for a control
        /// that has none, so a first call of ChangeLampState("", Grey) changes nothing.
        /// </summary>
        public FCStateLamp()
        {
            Lamp = new PictureBox
            {
                Image = Resources.circle_grey,
                Width = 16,
                Height = 16,
                Anchor = AnchorStyles.Left,
                SizeMode = PictureBoxSizeMode.CenterImage,
                Margin = new Padding(0)
            };
            CurrentColor = LampColor.Grey;
            toolTip = new ToolTip
            {
                AutoPopDelay = 3000,
                InitialDelay = 300,
                ReshowDelay = 500
            };
        }

        public void ChangeLampState(string tooltipText, LampColor color)
        {
            // Re-setting the same image and tooltip is skipped, so callers may pass the same state
            // on every poll.
            if (CurrentColor == color && toolTip.GetToolTip(Lamp) == tooltipText)
            {
                return;
            }

            switch (color)
            {
                case LampColor.Grey:
                    Lamp.Image = Resources.circle_grey;
                    break;
                case LampColor.Green:
                    Lamp.Image = Resources.circle_green;
                    break;
                case LampColor.Red:
                    Lamp.Image = Resources.circle_red;
                    break;
                case LampColor.Yellow:
                    Lamp.Image = Resources.circle_yellow;
                    break;
                case LampColor.GreyDark:
                    Lamp.Image = Resources.circle_grey_dark;
                    break;
            }

            CurrentColor = color;
            toolTip.SetToolTip(Lamp, tooltipText);
        }
    }
}
