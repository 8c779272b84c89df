using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace GarvaBex
{
    /// <summary>
    /// Группа элементов вкладки (тег constantPG): рамка с заголовком и элементами внутри
    /// </summary>
    public class FCgroupBox
    {
        public List<FCtabItem> Items = new List<FCtabItem>();
        public bool Changeable;
        public TypeEnums.GroupBoxType Type = TypeEnums.GroupBoxType.Unknown;
        public string RuName = string.Empty;
        public string EnName = string.Empty;
        public Point Location = new Point(0, 0);
        GroupBox groupBox;

        public bool Visible
        {
            get { return Items.Exists(x => x.ShowPanel && x.IsVisible); }
        }

        /// <summary> Разбор тега constantPG: атрибуты ru_name, en_name, type, changeable, location_x, location_y и элементы внутри </summary>
        public static FCgroupBox ParseGroupBox(XmlNode node, string tabId)
        {
            try
            {
                FCgroupBox result = new FCgroupBox();
                foreach (XmlAttribute attr in node.Attributes)
                {
                    switch (attr.Name)
                    {
                        case "ru_name": result.RuName = attr.Value; break;
                        case "en_name": result.EnName = attr.Value; break;
                        case "type": Enum.TryParse(attr.Value, true, out result.Type); break;
                        case "changeable": result.Changeable = attr.Value.ToLower() == "true"; break;
                        case "location_x": result.Location.X = Convert.ToInt32(attr.Value); break;
                        case "location_y": result.Location.Y = Convert.ToInt32(attr.Value); break;
                    }
                }
                foreach (XmlNode child in node.ChildNodes)
                {
                    FCtabItem item = FCtabItem.CreateAndParseItem(child);
                    if (item != null)
                        result.Items.Add(item);
                }
                return result;
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("Ошибка в разборе группы элементов: " + ex.ToString());
                return null;
            }
        }

        public string GetName()
        {
            return mainForm.Config.Language == CurrentLanguage.Ru ? RuName : EnName;
        }

        public void SetName()
        {
            if (groupBox != null)
                groupBox.Text = GetName();
            foreach (FCtabItem item in Items)
                item.SetName();
        }

        public GroupBox GetGroupBox()
        {
            if (!Visible)
                return null;
            groupBox = new GroupBox { Text = GetName(), Location = Location, AutoSize = true, BackColor = Color.White };
            int y = 20;
            foreach (FCtabItem item in Items)
            {
                TableLayoutPanel control = item.GetControl(!Changeable);
                item.SetVisibility();
                if (control != null && item.ShowPanel)
                {
                    control.Location = new Point(6, y);
                    groupBox.Controls.Add(control);
                    y += control.Size.Height;
                }
            }
            return groupBox;
        }
    }
}
