using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using GarvaBex;
using Xunit;

namespace Tests
{
    /// <summary>The main window: interface built from the embedded XML, dependences between items.</summary>
    public class MainFormTests
    {
        static XmlDocument EmbeddedInterface()
        {
            var doc = new XmlDocument();
            doc.Load(typeof(mainForm).Assembly.GetManifestResourceStream("GarvaBex.Resources.new_user_vars.xml"));
            return doc;
        }

        /// <summary>Creates the window as Program.Main does and runs its interface build (FillInterface).</summary>
        static mainForm BuiltForm()
        {
            Directory.CreateDirectory(mainForm.LogsDirectory);
            var form = new mainForm(new string[0]);
            typeof(mainForm).GetMethod("FillInterface", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, null);
            return form;
        }

        /// <summary>Items parsed into a page: its own, its group boxes' and its subtabs'.</summary>
        static IEnumerable<FCtabItem> AllItems(FCtabPage page)
        {
            var sub = page.subTabControl?.TabPages.SelectMany(AllItems) ?? Enumerable.Empty<FCtabItem>();
            return page.Items.Concat(page.GroupBoxes.SelectMany(g => g.Items)).Concat(sub);
        }

        [Fact]
        public void StartBuildsTheTabsAndItemsTheXmlDeclares()
        {
            var doc = EmbeddedInterface();
            using (var form = BuiltForm())
            {
                var tabIds = doc.GetElementsByTagName("tab").Cast<XmlElement>().Select(t => int.Parse(t.GetAttribute("id")));
                Assert.Equal(tabIds.OrderBy(x => x), mainForm.MainTabControl.TabPages.Select(p => p.Id).OrderBy(x => x));
                Assert.Equal(((XmlElement)doc.GetElementsByTagName("root_tab")[0]).GetAttribute("supportedHWversions"), mainForm.SupportedHWversions);

                var built = mainForm.MainTabControl.TabPages.SelectMany(AllItems).Select(i => i.TrackerVarId).ToList();
                Assert.NotEmpty(mainForm.MainTabControl.GetProperTabsList());   // items shown for the default HW have their panels
                var declared = doc.SelectNodes("//var[@tvar_id]").Cast<XmlElement>().Select(v => v.GetAttribute("tvar_id")).Distinct().ToList();
                Assert.NotEmpty(declared);
                Assert.All(declared, id => Assert.Contains(id, built));
            }
        }

        [Fact]
        public void DominantCheckboxEnablesAndDisablesItsDependent()
        {
            // first dependence of the form "id,Checked,value,Enabled,newValue" in the embedded interface
            var rule = EmbeddedInterface().SelectNodes("//var[@dependsOn]").Cast<XmlElement>()
                .SelectMany(v => v.GetAttribute("dependsOn").Split(';').Select(d => new { Recessive = v.GetAttribute("tvar_id"), Parts = d.Split(',') }))
                .First(d => d.Parts.Length == 5 && d.Parts[1] == "Checked" && d.Parts[3] == "Enabled");
            using (var form = BuiltForm())
            {
                var items = mainForm.MainTabControl.GetProperTabsList();
                var dominant = (CheckBox)items.First(i => i.TrackerVarId == rule.Parts[0]).GetVarDataControl();
                var recessive = items.First(i => i.TrackerVarId == rule.Recessive).GetVarDataControl();
                bool whenChecked = bool.Parse(rule.Parts[2]);

                dominant.Checked = !whenChecked;
                dominant.Checked = whenChecked;
                Assert.Equal(bool.Parse(rule.Parts[4]), recessive.Enabled);
                dominant.Checked = !whenChecked;                    // and back
                Assert.Equal(!bool.Parse(rule.Parts[4]), recessive.Enabled);
            }
        }
    }
}
