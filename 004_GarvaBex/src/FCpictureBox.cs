using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace GarvaBex
{
    /// <summary>
    /// Картинка (type="picturebox"): изображения из ресурсов по атрибуту icon ("a;b;c"), сменяются раз в interval мс
    /// </summary>
    public class FCpictureBox : FCtabItem
    {
        string[] images = new string[0];
        int interval = 1000;
        int current;
        PictureBox pictureBox = new PictureBox();
        Timer timer;

        public FCpictureBox()
        {
            this.Type = TypeEnums.ItemType.PictureBox;
        }

        public override void ParseItem(XmlNode item)
        {
            foreach (XmlAttribute attr in item.Attributes)
            {
                if (attr.Name == "icon") images = attr.Value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (attr.Name == "interval") interval = Convert.ToInt32(attr.Value);
            }
        }

        public override TableLayoutPanel GetControl(bool hideReadWriteButtons)
        {
            TableLayoutPanel retPan = base.GetControl(true);
            if (retPan == null)
                return null;
            pictureBox = new PictureBox { SizeMode = PictureBoxSizeMode.AutoSize };
            ShowImage();
            if (TrackerVarLabel != null)
                retPan.Controls.Add(TrackerVarLabel);
            retPan.Controls.Add(pictureBox);
            if (images.Length > 1 && timer == null)
            {
                timer = new Timer { Interval = interval };
                timer.Tick += (s, e) => { current = (current + 1) % images.Length; ShowImage(); };
                timer.Start();
            }
            ItemPanel = retPan;
            return retPan;
        }

        void ShowImage()
        {
            if (images.Length > 0)
                pictureBox.Image = (Image)Properties.Resources.ResourceManager.GetObject(images[current]);
        }

        public override Control GetVarDataControl()
        {
            return pictureBox;
        }
    }
}
