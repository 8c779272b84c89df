using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using VelteVik;

namespace GarvaBex
{
    public enum ComponentType { TerminalCAN }

    /// <summary>
    /// Составной элемент (тег component): настройка CAN-интерфейса (CanCfg) и список CAN-фильтров терминала
    /// </summary>
    public class FCcomponent : FCtabItem
    {
        public ComponentType ComponentType = ComponentType.TerminalCAN;
        List<byte> config = new List<byte>();
        List<CANFilter> filters = new List<CANFilter>();
        ListBox filtersList;

        public int ReadParamsCount { get { return 1 + mainForm.CurrentInterraction.MaxCANFilters; } }
        public int WriteParamsCount { get { return 1 + filters.Count; } }

        public override TableLayoutPanel GetControl(bool hideReadWriteButtons)
        {
            TableLayoutPanel retPan = base.GetControl(true);
            if (retPan == null)
                return null;
            filtersList = new ListBox { Width = ItemPanelDataWidth, Height = 100 };
            if (TrackerVarLabel != null)
                retPan.Controls.Add(TrackerVarLabel);
            retPan.Controls.Add(filtersList);
            ShowFilters();
            ItemPanel = retPan;
            return retPan;
        }

        void ShowFilters()
        {
            if (filtersList == null)
                return;
            if (filtersList.InvokeRequired)
            {
                filtersList.Invoke((MethodInvoker)ShowFilters);
                return;
            }
            filtersList.Items.Clear();
            foreach (CANFilter filter in filters)
                filtersList.Items.Add(filter);
        }

        static VarId FilterId(int index)
        {
            return (VarId)((int)VarId.CANFilter1 + index);
        }

        /// <summary> Читает с терминала CanCfg и заданное в нём число фильтров </summary>
        public bool ReadAll(CancellationToken token)
        {
            VarIdClass cfg = mainForm.CurrentInterraction.RequestParamValue(VarId.CanCfg, true, true);
            if (cfg == null)
                return false;
            List<byte> newConfig = cfg.GetBytes().ToList();
            int count = Math.Min(new CANConfig(newConfig).TotalFiltersCount, mainForm.CurrentInterraction.MaxCANFilters);
            List<CANFilter> newFilters = new List<CANFilter>();
            for (int i = 0; i < count; i++)
            {
                if (token.IsCancellationRequested)
                    return false;
                VarIdClass filter = mainForm.CurrentInterraction.RequestParamValue(FilterId(i), true, true);
                if (filter == null)
                    return false;
                newFilters.Add(new CANFilter(filter.GetBytes()));
            }
            config = newConfig;
            filters = newFilters;
            ShowFilters();
            return true;
        }

        /// <summary> Записывает в терминал CanCfg и фильтры </summary>
        public bool WriteAll(CancellationToken token)
        {
            if (config.Count == 0)
                return true;
            VarIdClass cfg = new VarIdClass(VarId.CanCfg);
            cfg.SetByteArrayData(config);
            if (!mainForm.CurrentInterraction.SetParamValue(cfg, true))
                return false;
            for (int i = 0; i < filters.Count; i++)
            {
                if (token.IsCancellationRequested)
                    return false;
                VarIdClass filter = new VarIdClass(FilterId(i));
                filter.SetByteArrayData(filters[i].Bytes);
                if (!mainForm.CurrentInterraction.SetParamValue(filter, true))
                    return false;
            }
            return true;
        }

        public void FillConfig(List<byte> newConfig)
        {
            config = new List<byte>(newConfig);
        }

        public void FillList(List<object> newFilters)
        {
            filters = newFilters.OfType<CANFilter>().ToList();
            ShowFilters();
        }

        /// <summary> Добавляет CanCfg и фильтры в файл конфигурации (формат param, тип b) </summary>
        public void WriteAllToFile(BackgroundWorker worker, XmlDocument doc)
        {
            if (config.Count == 0)
                return;
            AppendParam(doc, VarId.CanCfg, config);
            for (int i = 0; i < filters.Count && !worker.CancellationPending; i++)
                AppendParam(doc, FilterId(i), filters[i].Bytes);
        }

        static void AppendParam(XmlDocument doc, VarId id, List<byte> bytes)
        {
            XmlElement node = doc.CreateElement("param");
            node.SetAttribute("Id", ((int)id).ToString());
            node.SetAttribute("Name", id.ToString());
            node.SetAttribute("Type", "b");
            node.SetAttribute("Length", bytes.Count.ToString());
            node.SetAttribute("Value", new string(bytes.Select(b => (char)b).ToArray()));
            doc.DocumentElement.AppendChild(node);
        }
    }
}
