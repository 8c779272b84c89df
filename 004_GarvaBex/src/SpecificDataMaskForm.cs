using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VelteVik;

namespace GarvaBex
{
    /// <summary>
    /// Выбор строковых параметров конфигурации, индивидуальных для каждого терминала: в бинарный файл они не пишутся,
    /// а отмечаются маской (бит на параметр, не более 32)
    /// </summary>
    public class SpecificDataMaskForm : Form
    {
        private const int MaxSpecificParams = 32;
        private readonly CheckedListBox paramsList = new CheckedListBox();
        private readonly List<UniqueParam> candidates;

        public List<SpecificParam> SpecificParams = new List<SpecificParam>();

        public bool SpecificParamsExistInConfig
        {
            get { return candidates.Count > 0; }
        }

        /// <summary>
        /// 4 байта маски: бит i - i-й выбранный параметр
        /// </summary>
        public IEnumerable<byte> SpecificDataMask
        {
            get
            {
                uint mask = SpecificParams.Count >= MaxSpecificParams ? uint.MaxValue : (1u << SpecificParams.Count) - 1;
                return BitConverter.GetBytes(mask);
            }
        }

        public SpecificDataMaskForm(Dictionary<string, UniqueParam> uniqueParams)
        {
            candidates = uniqueParams.Values
                .Where(x => x.Type.StartsWith("s", StringComparison.OrdinalIgnoreCase))
                .OrderBy(x => x.IdForSort).ToList();

            Text = "Индивидуальные параметры терминала";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(420, 330);

            var label = new Label
            {
                Text = "Отметьте параметры, значения которых индивидуальны для каждого терминала (не более " + MaxSpecificParams + "):",
                Location = new Point(12, 9),
                Size = new Size(396, 32)
            };
            paramsList.Location = new Point(12, 44);
            paramsList.Size = new Size(396, 240);
            paramsList.CheckOnClick = true;
            foreach (UniqueParam p in candidates)
            {
                paramsList.Items.Add(string.Format("{0} {1}", p.Id, string.IsNullOrEmpty(p.Name) ? ((VarId)p.IdForSort).ToString() : p.Name));
            }
            paramsList.ItemCheck += ParamsList_ItemCheck;

            var ok = new Button { Text = "OK", Location = new Point(252, 295) };
            ok.Click += Ok_Click;
            var cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(333, 295) };
            Controls.AddRange(new Control[] { label, paramsList, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private void ParamsList_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (e.NewValue == CheckState.Checked && paramsList.CheckedIndices.Count >= MaxSpecificParams)
            {
                e.NewValue = CheckState.Unchecked;
            }
        }

        private void Ok_Click(object sender, EventArgs e)
        {
            SpecificParams.Clear();
            foreach (int index in paramsList.CheckedIndices)
            {
                SpecificParams.Add(new SpecificParam(candidates[index].SumValue.Id));
            }
            DialogResult = DialogResult.OK;
        }
    }
}
