using System.Drawing;
using System.Windows.Forms;

namespace GarvaBex
{
    /// <summary>
    /// Комментарий (тег comment): строка пояснения обычным шрифтом
    /// </summary>
    public class FCcomment : FCarticle
    {
        public FCcomment()
        {
            this.Type = TypeEnums.ItemType.Comment;
        }

        public override TableLayoutPanel GetControl(bool hideReadWriteButtons)
        {
            TableLayoutPanel panel = base.GetControl(hideReadWriteButtons);
            if (TrackerVarLabel != null)
            {
                TrackerVarLabel.Font = Control.DefaultFont;
                TrackerVarLabel.ForeColor = SystemColors.ControlText;
                TrackerVarLabel.TextAlign = ContentAlignment.MiddleLeft;
            }
            return panel;
        }
    }
}
