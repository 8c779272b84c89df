/*
 * Builds a heading item for a settings tab. ParseItem reads the item's names and layout sizes from
 * the attributes of an XML node. GetControl turns them into a one-row panel holding a bold,
 * enlarged label in the main form's colour, and stores that panel in ItemPanel. HideLabel and
 * SetGeofenceCount both expect TrackerVarLabel to be set, which in this class happens only in
 * GetControl when GetName returns non-empty text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace GarvaBex
{
    public class FCarticle : FCtabItem
    {

        public FCarticle()
            : base()
        {
            this.Type = TypeEnums.ItemType.Article;
        }
        public override void ParseItem(XmlNode item)
        {
            // Attributes with empty values are skipped, so earlier values stay, and unknown names
            // are ignored. The three panel sizes go through Convert.ToInt32, so a non-numeric
            // value throws out of ParseItem.
            for (int i = 0; i < item.Attributes.Count; i++)
            {
                if (!String.IsNullOrEmpty(item.Attributes[i].Value))
                {
                    switch (item.Attributes[i].Name)
                    {
                        case "ru_name":
                            this.RuName = item.Attributes[i].Value;
                            break;
                        case "en_name":
                            this.EnName = item.Attributes[i].Value;
                            break;
                        case "panel_t_width":
                            this.ItemPanelTextWidth = Convert.ToInt32(item.Attributes[i].Value);
                            break;
                        case "panel_offset":
                            this.ItemPanelOffset = Convert.ToInt32(item.Attributes[i].Value);
                            break;
                        case "panel_offset_top":
                            this.ItemPanelOffsetTop = Convert.ToInt32(item.Attributes[i].Value);
                            break;
                    }
                }
            }
        }

        public override TableLayoutPanel GetControl(bool hideReadWriteButtons)
        {
            TableLayoutPanel containerPanel = null;
            try
            {
                // No control is built when the item is hidden, or when it is flagged for an
                // internal build whose matching option is off in the current interaction; null is
                // returned, as on failure.
                if (!this.IsVisible ||
                   (ForInternalBuild && !mainForm.CurrentInterraction.ShowInternalParamEra) ||
                   (ForInternalBuild114m && !mainForm.CurrentInterraction.ShowInternalParam114m) ||
                   (ForInternalBuild114plus && !mainForm.CurrentInterraction.ShowInternalParam114plus))
                {
                    return containerPanel;
                }
                //контейнер для тры
                containerPanel = new TableLayoutPanel();
                containerPanel.RowCount = 1;
                containerPanel.ColumnCount = 2;
                containerPanel.AutoSize = true;
                containerPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                containerPanel.ColumnStyles.Clear();
                // Only the first column gets a fixed width; no style is added for the second.
                containerPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, ItemPanelTextWidth));

                //текст трэки
                string name = GetName();
                // With an empty name the panel is still returned, only without a label.
                if (!String.IsNullOrEmpty(name))
                {
                    // The label name comes from the id, so id 12 gives label12.
                    this.TrackerVarLabel = new Label
                    {
                        Margin = new Padding(this.ItemPanelOffset, 7, 0, 0),
                        Width = ItemPanelTextWidth,
                        Name = "label" + this.TrackerVarId,
                        Text = name,
                        Dock = DockStyle.Left,
                        AutoSize = true,
                        TextAlign = System.Drawing.ContentAlignment.BottomCenter
                    };
                    // Keeps the font family but makes it bold and 2 points larger, so 8.25 becomes
                    // 10.25.
                    this.TrackerVarLabel.Font = new Font(this.TrackerVarLabel.Font.FontFamily, this.TrackerVarLabel.Font.Size + 2, FontStyle.Bold);
                    this.TrackerVarLabel.ForeColor = mainForm.FortMonitorColor;
                    this.TrackerVarLabel.Width = ItemPanelTextWidth;
                    containerPanel.Controls.Add(this.TrackerVarLabel);
                }
                ItemPanel = containerPanel;
            }
            catch (Exception e)
            {
                // Any exception is logged with the item id and gives null, so callers must handle
                // null.
                mainForm.AddToLog(String.Format("Произошла ошибка при формировании контролла с id={0}: {1}", this.TrackerVarId, e));
                return null;
            }
            return containerPanel;
        }

        public void HideLabel()
        {
            TrackerVarLabel.Visible = false;
        }

        public void SetGeofenceCount(Int32 count)
        {
            // Keeps the text before the first colon and puts the count after it, so "Zones: 3"
            // with count 5 becomes "Zones: 5". A text without a colon gets ": 5" appended.
            String[] names = TrackerVarLabel.Text.Split(':');
            TrackerVarLabel.Text = String.Format("{0}: {1}", names[0], count);
        }
    }


}
