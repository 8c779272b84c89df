/*
 * Shows an orientation value as one of 24 pictures and exchanges it with the terminal as a 16-bit
 * word variable. The constructor fills a static image list whose set depends on the terminal type,
 * and the PictureOrientationIndex setter is the single point that picks an image, falling back to
 * DefaultValue for out-of-range indices. ParseItem reads the default and icon name from XML;
 * GetControl builds the panel and a fresh picture box. SetValue shows read bytes and ignores them
 * until GetControl has set ItemPanel, while GetValue and WriteButtonClick pack the index for
 * writing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using VelteVik;

namespace GarvaBex
{
    public class FCorientationPicture : FCtabItem
    {
        /// <summary>
        /// Static, so every instance shares one list; each constructor replaces it, and the most
        /// recently constructed item's terminal type decides the images and OrientationImagesCount
        /// for all items.
        /// </summary>
        private static List<Image> orientationImages = new List<Image>();
        /// <summary>
        /// Starts at 0 and changes only through the PictureOrientationIndex setter, so it stays in
        /// step with the displayed image.
        /// </summary>
        private ushort pictureOrientationIndex;
        /// <summary>
        /// GetControl replaces this box, so references taken earlier through GetVarDataControl go
        /// stale.
        /// </summary>
        PictureBox pictureboxForOrient = new PictureBox();
        public string IconName = string.Empty;
        /// <summary>
        /// Fallback index for out-of-range values; it must itself be below the image count, or the
        /// setter's indexing throws ArgumentOutOfRangeException.
        /// </summary>
        public ushort DefaultValue;

        public FCorientationPicture()
        {
            // Assigning a new list to the static field also changes what existing instances index
            // into.
            orientationImages = new List<Image>();

            // Reads mainForm.CurrentInterraction at construction, so that interaction must already
            // exist when items are created.
            if (mainForm.CurrentInterraction.IsEraGlonassTerminal)
            {
                orientationImages.Add(Properties.Resources._0_2);
                orientationImages.Add(Properties.Resources._1_2);
                orientationImages.Add(Properties.Resources._2_2);
                orientationImages.Add(Properties.Resources._3_2);
                orientationImages.Add(Properties.Resources._4_2);
                orientationImages.Add(Properties.Resources._5_2);
                orientationImages.Add(Properties.Resources._6_2);
                orientationImages.Add(Properties.Resources._7_2);
                orientationImages.Add(Properties.Resources._8_2);
                orientationImages.Add(Properties.Resources._9_2);
                orientationImages.Add(Properties.Resources._10_2);
                orientationImages.Add(Properties.Resources._11_2);
                orientationImages.Add(Properties.Resources._12_2);
                orientationImages.Add(Properties.Resources._13_2);
                orientationImages.Add(Properties.Resources._14_2);
                orientationImages.Add(Properties.Resources._15_2);
                orientationImages.Add(Properties.Resources._16_2);
                orientationImages.Add(Properties.Resources._17_2);
                orientationImages.Add(Properties.Resources._18_2);
                orientationImages.Add(Properties.Resources._19_2);
                orientationImages.Add(Properties.Resources._20_2);
                orientationImages.Add(Properties.Resources._21_2);
                orientationImages.Add(Properties.Resources._22_2);
                orientationImages.Add(Properties.Resources._23_2);
            }
            else
            {
                orientationImages.Add(Properties.Resources._112_114_0);
                orientationImages.Add(Properties.Resources._112_114_1);
                orientationImages.Add(Properties.Resources._112_114_2);
                orientationImages.Add(Properties.Resources._112_114_3);
                orientationImages.Add(Properties.Resources._112_114_4);
                orientationImages.Add(Properties.Resources._112_114_5);
                orientationImages.Add(Properties.Resources._112_114_6);
                orientationImages.Add(Properties.Resources._112_114_7);
                orientationImages.Add(Properties.Resources._112_114_8);
                orientationImages.Add(Properties.Resources._112_114_9);
                orientationImages.Add(Properties.Resources._112_114_10);
                orientationImages.Add(Properties.Resources._112_114_11);
                orientationImages.Add(Properties.Resources._112_114_12);
                orientationImages.Add(Properties.Resources._112_114_13);
                orientationImages.Add(Properties.Resources._112_114_14);
                orientationImages.Add(Properties.Resources._112_114_15);
                orientationImages.Add(Properties.Resources._112_114_16);
                orientationImages.Add(Properties.Resources._112_114_17);
                orientationImages.Add(Properties.Resources._112_114_18);
                orientationImages.Add(Properties.Resources._112_114_19);
                orientationImages.Add(Properties.Resources._112_114_20);
                orientationImages.Add(Properties.Resources._112_114_21);
                orientationImages.Add(Properties.Resources._112_114_22);
                orientationImages.Add(Properties.Resources._112_114_23);
            }
        }

        public ushort PictureOrientationIndex
        {
            get
            {
                return pictureOrientationIndex;
            }
            set
            {
                // With the 24 images, a value of 30 takes the else branch and is stored and shown
                // as DefaultValue instead.
                if (value >= 0 && value < orientationImages.Count)
                {
                    pictureOrientationIndex = value;
                    pictureboxForOrient.Image = orientationImages[pictureOrientationIndex];
                }
                else
                {
                    pictureOrientationIndex = DefaultValue;
                    pictureboxForOrient.Image = orientationImages[DefaultValue];
                }

                // Both branches set an image, so the box is always resized to the chosen picture.
                pictureboxForOrient.Size = pictureboxForOrient.Image.Size;
            }
        }

        public static int OrientationImagesCount
        {
            get
            {
                return orientationImages.Count;
            }
        }

        public override void ParseItem(XmlNode item)
        {
            // Only non-empty attributes are used and unknown names are skipped; a non-numeric
            // defval or one above 65535 makes Convert.ToUInt16 throw, and nothing here catches it.
            for (int j = 0; j < item.Attributes.Count; j++)
            {
                if (!string.IsNullOrEmpty(item.Attributes[j].Value))
                {
                    switch (item.Attributes[j].Name)
                    {
                        case "defval":
                            this.DefaultValue = System.Convert.ToUInt16(item.Attributes[j].Value);
                            break;
                        case "icon":
                            IconName = item.Attributes[j].Value;
                            break;
                    }
                }
            }
        }

        public override void SetValue(List<byte> val, string trmVarId)
        {
            // Values addressed to other variables are ignored, so one byte list can be offered to
            // every item.
            if (this.TrackerVarId != trmVarId)
            {
                return;
            }
            // Without a panel from GetControl the value is dropped, not stored.
            if (this.ItemPanel == null)
            {
                return;
            }
            try
            {
                // Any type other than "word" resets to the default, marks the item as incorrectly
                // read and logs the error.
                if (this.TvarDataType != "word")
                {
                    this.PictureOrientationIndex = this.DefaultValue;
                    this.SetBackColor(FCtabItem.IncorrectReadedColor);
                    mainForm.AddToLog(string.Concat(new string[]
					{
						"Ошибка при присвоении значения переменной id=",
						this.TrackerVarId,
						": неверный тип данных"
					}));
                    return;
                }
                // Decodes a ushort starting at byte offset 0; the setter then clamps it, so a
                // decoded 30 is displayed as DefaultValue. A list too short for the read throws
                // and is handled by the catch below.
                this.PictureOrientationIndex = FM.Digy.ByteConverter.getUshortFromLI(val.ToArray(), 0);
                if (this.PictureOrientationIndex >= 0 && this.PictureOrientationIndex < OrientationImagesCount)
                {
                    this.SetBackColor(FCtabItem.CorrectReadedColor);
                }
                else
                {
                    this.SetBackColor(FCtabItem.IncorrectReadedColor);
                }
            }
            catch (Exception ex)
            {
                // Any failure during decoding or display is logged with the variable id and marks
                // the item as incorrectly read.
                mainForm.AddToLog(string.Concat(new string[]
				{
					"Ошибка при присвоении значения переменной id=",
					this.TrackerVarId,
					": ",
					ex.ToString()
				}));
                this.SetBackColor(FCtabItem.IncorrectReadedColor);
            }
        }

        public override VarIdClass GetValue()
        {
            try
            {
                // A new VarIdClass is built on each call; if building or filling it throws, the
                // VarIdObject held at that point is returned after logging.
                this.VarIdObject = new VarIdClass(this.TrackerVarId);
                this.VarIdObject.SetUShortData(this.PictureOrientationIndex);
                return this.VarIdObject;
            }
            catch (Exception ex)
            {
                mainForm.AddToLog(string.Concat(new string[]
				{
					"Произошла ошибка при формировании переменной id=",
					this.TrackerVarId,
					" типа ",
					this.TvarDataType,
					" для записи: ",
					ex.ToString()
				}));
            }
            return this.VarIdObject;
        }

        public override void WriteButtonClick()
        {
            try
            {
                // Failures while sending are logged, not rethrown, so the write button never
                // raises an exception.
                mainForm.CurrentInterraction.SetParamValue(this.GetValue(), true);
            }
            catch (Exception ex)
            {
                mainForm.AddToLog(string.Concat(new string[]
				{
					"При записи в терминал единичной переменной ",
					this.TrackerVarId,
					" произошла ошибка: ",
					ex.ToString()
				}));
            }
        }

        public override TableLayoutPanel GetControl(bool hideReadWriteButtons)
        {
            TableLayoutPanel rootPanel = null;
            try
            {
                // The base class builds the common panel; a null result means no control for this
                // item.
                rootPanel = base.GetControl(hideReadWriteButtons);

                if (rootPanel == null)
                {
                    return null;
                }

                // The current index is saved before the box is replaced, because the new box
                // starts without an image.
                ushort currentOrientation = PictureOrientationIndex;

                pictureboxForOrient = new PictureBox();

                // Setting the index again puts an image on the new box and sizes it; the second
                // assignment restores the saved index when it differs from the default.
                PictureOrientationIndex = DefaultValue;
                if (currentOrientation != DefaultValue)
                    PictureOrientationIndex = currentOrientation;

                rootPanel.Controls.Add(pictureboxForOrient);


                // Read and write buttons are added only for items bound to a variable and only
                // when buttons are not hidden.
                if (!string.IsNullOrEmpty(TrackerVarId) && !hideReadWriteButtons)
                {
                    rootPanel.Controls.Add(ReadButton);
                    rootPanel.Controls.Add(WriteButton);
                }

                // Storing the panel is what lets SetValue start showing values.
                ItemPanel = rootPanel;

                // A PanelState is attached to the panel only when the buttons are shown.
                if (!hideReadWriteButtons)
                    rootPanel.Tag = new PanelState(rootPanel);
            }
            catch (Exception ex)
            {
                // On failure the error is logged and null returned; ItemPanel keeps its earlier
                // value if the exception came before it was set.
                var itemInfo = "id=" + TrackerVarId;
                mainForm.AddToLog("Произошла ошибка при формировании контролла с " + itemInfo + ": " + ex.ToString());
                return null;
            }

            return rootPanel;
        }

        public override void ClearParam()
        {
            // Resets the picture to the default before the base class clears its own state.
            PictureOrientationIndex = DefaultValue;

            base.ClearParam();
        }

        public override Control GetVarDataControl()
        {
            // Returns whichever picture box GetControl created last.
            return pictureboxForOrient;
        }
    }
}
