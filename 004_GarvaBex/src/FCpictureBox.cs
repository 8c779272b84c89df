using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace GarvaBex
{
    /// <summary>
    /// Картинка (type="picturebox"): изображение из ресурсов по атрибуту icon
    /// </summary>
    public class FCpictureBox : FCtabItem
    {
        string icon;
        PictureBox pictureBox = new PictureBox();

        public FCpictureBox()
        {
            this.Type = TypeEnums.ItemType.PictureBox;
        }

        public override void ParseItem(XmlNode item)
        {
            foreach (XmlAttribute attr in item.Attributes)
            {
                if (attr.Name == "icon") icon = attr.Value;
            }
        }

        public override TableLayoutPanel GetControl(bool hideReadWriteButtons)
        {
            TableLayoutPanel retPan = base.GetControl(true);
            if (retPan == null)
                return null;
            pictureBox = new PictureBox { SizeMode = PictureBoxSizeMode.AutoSize };
            if (!string.IsNullOrEmpty(icon))
                pictureBox.Image = (Image)Properties.Resources.ResourceManager.GetObject(icon);
            if (TrackerVarLabel != null)
                retPan.Controls.Add(TrackerVarLabel);
            retPan.Controls.Add(pictureBox);
            ItemPanel = retPan;
            return retPan;
        }

        public override Control GetVarDataControl()
        {
            return pictureBox;
        }
    }
}
