/*
 * Describes one configurable tracker parameter as read from an XML configuration node and shown as
 * a row of WinForms controls. CreateAndParseItem picks the concrete subclass from the node name
 * and its type attribute, then fills the shared fields from the attributes. GetControl later
 * builds the row panel and stores it in ItemPanel, and SetVisibility hides or shows that panel by
 * comparing the item's version limits and terminal flags with the current session. The R and W
 * buttons act through the shared mainForm.CurrentInterraction state, which also tracks unsaved
 * changes and which variables were read. Subclasses supply value handling through the empty
 * virtual hooks, and SetVisibility does nothing until GetControl has set ItemPanel.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using System.Collections.Generic;
using System.Text;
using VelteVik;

namespace GarvaBex
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Xml;
    
    /// <summary>
    /// Base class for every configurable item. ParseStandartAttributes fills its public fields, and
    /// the layout and visibility code reads them. The four static colors are shared by all
    /// instances, so assigning one changes the color every later SetBackColor call uses for that
    /// state.
    /// </summary>
    public class FCtabItem
    {
        /// <summary> Цвет параметра прочитанного из устройства. </summary>
        public static System.Drawing.Color CorrectReadedColor = System.Drawing.Color.FromArgb(220, 238, 245);

        /// <summary> Цвет параметра не прочитанного из устройства. </summary>
        public static System.Drawing.Color IncorrectReadedColor = System.Drawing.Color.FromArgb(234, 138, 158);

        /// <summary> Цвет параметра изменённого пользователем. </summary>
        public static System.Drawing.Color ChangedColor = System.Drawing.Color.LightGoldenrodYellow;

        /// <summary> Начальный цвет ячейки параметра. </summary>
        public static System.Drawing.Color NotReadedColor = System.Drawing.Color.FromArgb(255, 255, 255);

        /// <summary> Тип переменной. </summary>
        public TypeEnums.ItemType Type;

        /// <summary> ID переменной в трекерной сети. </summary>
        public string TrackerVarId = string.Empty;

        /// <summary> Длина переменной в трекерной сети. </summary>
        public int TvarLength = 0;

        /// <summary> Русское имя переменной. </summary>
        public string RuName = string.Empty;

        /// <summary> Английское имя переменной. </summary>
        public string EnName = string.Empty;

        /// <summary> Минимальная версия ПО, с которого доступен данный параметр. </summary>
        public SWVersion ItemSWversion = new SWVersion();

        /// <summary> Максимальная версия ПО для доступности параметра. </summary>
        public SWVersion ItemMAXSWversion = new SWVersion("0.00b01");

        /// <summary> Список исключённых версий железа в которых параметр недоступен к считыванию с устройства. </summary>
        public string HWversionExcept = string.Empty;

        /// <summary> Вообще отображать переменную или нет. </summary>
        public bool ShowPanel = true;

        /// <summary> Настройк отступа панели. </summary>
        public int ItemPanelOffset = 15;

        /// <summary> Верхний отступ панели. </summary>
        public int ItemPanelOffsetTop = 0;

        /// <summary> Ширина текстовой части панели. </summary>
        public int ItemPanelTextWidth = 300;

        /// <summary> Ширина области данных панели. </summary>
        public int ItemPanelDataWidth = 200;

        /// <summary> Инвертирует местами данные и текст метки на панели. </summary>
        public string ItemPanelInvert = "false";

        /// <summary> Высота панели. </summary>
        public int PanelHeight = 20;

        /// <summary> Единицы измерения на русском. </summary>
        public string RuUnits = string.Empty;

        /// <summary> Единицы измерения на английском. </summary>
        public string EnUnits = string.Empty;

        /// <summary> Ширина поля с единицами измерения. </summary>
        public byte UnitsWidth = 40;

        /// <summary> Имя переменной с трекера </summary>
        public string TvarName = string.Empty;

        /// <summary> Тип переменной. </summary>
        public string TvarDataType = string.Empty;

        /// <summary> Имя датчика </summary>
        public string StateSensorName = string.Empty;

        /// <summary> Имя датчика из сообщения SENSOR для применения в лампочке </summary>
        public string StateSensorName2Lamp = string.Empty;

        /// <summary> Список тэгов - зависимых переменных (теги которых необходимо перечитать). </summary>
        public string Recessives = string.Empty;

        /// <summary> Список объектов зависимых таб-итемов. </summary>
        public List<FCtabItem> RecessiveTabItems = new List<FCtabItem>();

        /// <summary> Список тэгов - доминантных переменных (по состоянию или значению которых определяется доступность текущей переменной для конфигурирования). </summary>
        public List<Dependence> DominantDependences = new List<Dependence>();

        /// <summary> Видна ли панель. </summary>
        public bool IsVisible = true;

        /// <summary>
        /// Rebuilt from the tvar_id attribute each time it is parsed. Lookups on other pages match
        /// items by its Id, and GetValue returns it unless a subclass overrides that.
        /// </summary>
        public VelteVik.VarIdClass VarIdObject = new VarIdClass();

        /// <summary>
        /// When non-empty, PreWrite does not write this item at all and forwards the write to the
        /// item this id names. ReadButtonClick also raises the ReadHelper flag before reading.
        /// </summary>
        public string HelperTo = string.Empty;

        /// <summary>
        /// Only tested for emptiness in this class: when set, ReadButtonClick raises ReadHelper
        /// before the read, just as a non-empty HelperTo does.
        /// </summary>
        public string Helper = string.Empty;

        /// <summary> Контрол-метка с именем переменной. </summary>
        public System.Windows.Forms.Label TrackerVarLabel;

        /// <summary> Контрол, отображающий единицы измерения трекерной переменной. </summary>
        public System.Windows.Forms.Label TrackerVarUnits;

        /// <summary> Кнопка чтения из трекера. </summary>
        public System.Windows.Forms.Button ReadButton;

        /// <summary> Кнопка записи в трекер. </summary>
        public System.Windows.Forms.Button WriteButton;

        /// <summary> Панель для просмотра переменных. </summary>
        public System.Windows.Forms.TableLayoutPanel ItemPanel;
        /// <summary> Панель только на чтение. </summary>
        public bool ReadOnly;

        /// <summary> Переменная не передаётся в КТЭ, относится к другим переменным </summary>
        public bool FakeVar;

        /// <summary> Учитывает значение переменной при отправке как обычный параметр (с данными 65535) или выбирает параметр с учётом данных. </summary>
        public bool SmoothParam;

        /// <summary> Отображать только в случае если выполняется одно из условий (или). </summary>
        public bool DependsOnFakeVar;

        /// <summary> Не считывать чтение записи. </summary>
        public bool IsNotVar;

        /// <summary> Переключать единицы измерения в зависимости от значения переменной. </summary>
        public bool UnitsSwitchable;

        /// <summary> Скрывать на терминалах УВЕОС. </summary>
        public bool HideOnEra = false;

        /// <summary> На терминалах УВЕОС доступно только во внутренней сборке. </summary>
        public bool EraInternal = false;

        /// <summary> Скрывать на терминалах АСН. </summary>
        public bool HideOnAsn = false;

        /// <summary> Закрыто для записи на терминалах УВЕОС. </summary>
        public bool ReadOnlyOnEra = false;

        /// <summary> Параметр для внутренней версии. </summary>
        public bool ForInternalBuild = false;

        /// <summary> Параметр для внутренней версии. </summary>
        public bool ForInternalBuild114m = false;

        /// <summary> Параметр для внутренней версии. </summary>
        public bool ForInternalBuild114plus = false;

        /// <summary> Показывать параметр на ASN и Fort </summary>
        public bool ShowOnAsnAndFort = false;

        /// <summary> Парометр для урезанного мониторинга </summary>
        public bool LimitedMonitoring = false;

        /// <summary> Параметр для пошивки полноценного мониторинга </summary>
        public bool UnlimitedMonitoring = false;

        // Переменные, доступные терминатору EGMT-01
        public bool EGMTOldCan;
        /// <summary>
        /// On terminals where IsFort112EGMTTerminal is true, CheckSWandHWversion hides an
        /// EGMTOldCan item when CANFiltersSupported is set and an EGMTNewCan item when it is not;
        /// an item with neither flag passes this step.
        /// </summary>
        public bool EGMTNewCan;

        /// <summary>
        /// Upper version bound used only on IsFort112EGMTTerminal terminals. When its Main is 0,
        /// IsSWHigherThanMax_EGMT and IsBetaSWHigherThanMax_EGMT never report it as exceeded.
        /// </summary>
        public SWVersion ItemMAXSWversionEGMT = new SWVersion("0.00b01");

        /// <summary> Описание во всплывающем окне. </summary>
        public string ToolTipText = string.Empty;

        /// <summary>
        /// Created in GetControl only when ToolTipText is non-empty and a name label exists.
        /// Otherwise it stays null and SetShowToolTip does nothing.
        /// </summary>
        System.Windows.Forms.ToolTip warningTT = null;

        /// <summary> Отстыкован для обновления по ИИ </summary>
        public bool Deattached = false;

        /// <summary> Конструктор. </summary>
        public FCtabItem()
        {
        }

        /// <summary> Создаёт и парсит объект на основе ноды конфигурации. </summary>
        /// <param name="node"> Нода переменной. </param>
        /// <returns> Объект, создаваемый из данной ноды. </returns>
        public static FCtabItem CreateAndParseItem(XmlNode node)
        {
            // Assigned before the try so the catch block can read TrackerVarId even when the
            // failure happens before a subclass is chosen.
            FCtabItem resultItem = new FCtabItem();

            try
            {
                string nodeName = node.Name; // Имя ноды.
                // The element name picks the family. A var node needs a recognized type attribute,
                // article, comment and component map to fixed classes, and any other element gives
                // null without any parsing.
                switch (nodeName)
                {
                    #region case "var":
                    case "var":
                        // Scans every attribute for type. A var node without one keeps the plain
                        // FCtabItem created above and is still parsed as a bare item.
                        for (int i = 0; i < node.Attributes.Count; i++)
                        {
                            if (node.Attributes[i].Name == "type")
                            {
                                TypeEnums.ItemType type = GetTrackerVarType(node.Attributes[i].Value); // Получение типа ноды.
                                // An unrecognized type string rejects the whole node before any
                                // attribute is parsed, so callers must expect null.
                                if (type == TypeEnums.ItemType.Unknown) return null;
                                else resultItem = GetTrackerVarByType(type);
                            }
                        }
                        break;
                    #endregion

                    #region case "article":
                    // Article and comment items are built from their classes alone; their Type is
                    // not set in this method.
                    case "article": resultItem = new FCarticle(); break;
                    #endregion

                    #region case "comment"
                    case "comment": resultItem = new FCcomment(); break;
                    #endregion

                    #region case "component"
                    // Only component gets its Type set here. For var items Type comes from the
                    // type attribute inside ParseStandartAttributes.
                    case "component": resultItem = new FCcomponent(); resultItem.Type = TypeEnums.ItemType.Component; break;
                    #endregion
                    default: return null;
                }
                // The subclass ParseItem runs before the standard attributes, so if both set the
                // same field, the standard attribute's value is the one kept.
                resultItem.ParseItem(node); // Парсинг переменной.
                resultItem.ParseStandartAttributes(node);
                // Must come after ParseStandartAttributes, because CheckIfNotVar reads
                // TrackerVarId and Type, and both come from the standard attributes.
                resultItem.IsNotVar = resultItem.CheckIfNotVar(resultItem);
                // Passes the id and the lowercased data type to VarFiller for every item created,
                // including items with an empty id or an empty type.
                VarFiller.AddType(resultItem.TrackerVarId, resultItem.TvarDataType);
                return resultItem;
            }
            catch (Exception ex)
            {
                // Any exception, including one from a subclass ParseItem, is logged with whatever
                // id had been parsed so far. The node is dropped by returning null.
                mainForm.AddToLog("Произошла ошибка при разборе переменной id=" + resultItem.TrackerVarId + ": " + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Copies the common attributes into fields. Attributes with empty values are skipped, so
        /// field defaults survive, and unknown names fall to the default case and are ignored.
        /// Attributes are applied in document order, so when two of them write the same field
        /// (visible and visibleOn both write IsVisible) the later one wins. A conversion failure,
        /// such as a non-numeric tvar_len or a units_width above 255, leaves the loop, so every
        /// later attribute stays unparsed and only a log entry remains.
        /// </summary>
        public void ParseStandartAttributes(XmlNode node)
        {
            try
            {
                // Indexing by position walks the attributes in the order they appear in the node.
                for (int i = 0; i < node.Attributes.Count; i++)
                {
                    if (!string.IsNullOrEmpty(node.Attributes[i].Value))
                    {
                        switch (node.Attributes[i].Name)
                        {
                            // Генеральные аттрибуты:
                            #region tracker_id
                            case "tvar_id":
                                // The id string and VarIdObject are kept in step here. Lookups
                                // compare VarIdObject.Id, while the R and W handlers convert
                                // TrackerVarId back into a number.
                                this.TrackerVarId = node.Attributes[i].Value;
                                VarIdObject = new VelteVik.VarIdClass(TrackerVarId);
                                break;
                            #endregion

                            #region ru_name
                            case "ru_name": this.RuName = node.Attributes[i].Value;
                                break;
                            #endregion

                            #region tooltip text 
                            case "tooltip_text": this.ToolTipText = node.Attributes[i].Value;
                                break;
                            #endregion

                            #region en_name
                            case "en_name": this.EnName = node.Attributes[i].Value;
                                break;
                            #endregion

                            #region tvar_len
                            // Convert.ToInt32 throws for non-numeric text, which ends parsing of
                            // this node's remaining attributes.
                            case "tvar_len": this.TvarLength = Convert.ToInt32(node.Attributes[i].Value);
                                break;
                            #endregion

                            #region type
                            // This is what sets Type for var items. GetTrackerVarType ignores case
                            // and turns unknown strings into ItemType.Unknown.
                            case "type":
                                TypeEnums.ItemType type = GetTrackerVarType(node.Attributes[i].Value);
                                this.Type = type;
                                break;
                            #endregion

                            #region ver
                            case "ver":
                                // The keyword last maps to a fixed version 1.08; it is not parsed
                                // as a version string.
                                if (node.Attributes[i].Value == "last")
                                    ItemSWversion = new SWVersion("1.08");
                                else
                                    ItemSWversion = new SWVersion(node.Attributes[i].Value);
                                break;
                            #endregion

                            #region max_ver
                            case "max_ver":
                                // Stored as parsed. The visibility checks treat a Main of 0 as no
                                // upper limit.
                                ItemMAXSWversion = new SWVersion(node.Attributes[i].Value);
                                break;
                            #endregion

                            #region max_ver_egmt
                            case "max_ver_egmt":
                                ItemMAXSWversionEGMT = new SWVersion(node.Attributes[i].Value);
                                break;
                            #endregion

                            #region hw_ver_except
                            case "hw_ver_except":
                                // Stored as raw text. CheckSWandHWversion hides the item when the
                                // device hardware string occurs anywhere inside it, so each
                                // excluded version only needs to appear as a substring.
                                HWversionExcept = node.Attributes[i].Value;
                                break;
                            #endregion

                            #region panel_t_width
                            // The text and data widths become absolute pixel column widths in
                            // GetControl, in an order that depends on panel_invert.
                            case "panel_t_width": this.ItemPanelTextWidth = Convert.ToInt32(node.Attributes[i].Value);
                                break;
                            #endregion

                            #region panel_dt_width
                            case "panel_dt_width": this.ItemPanelDataWidth = Convert.ToInt32(node.Attributes[i].Value);
                                break;
                            #endregion

                            #region panel_invert
                            // Stored as text. GetControl swaps the columns only for the exact
                            // lowercase string true, so True or TRUE leave the normal order.
                            case "panel_invert": this.ItemPanelInvert = node.Attributes[i].Value;
                                break;
                            #endregion

                            #region panel_offset
                            // Becomes the width in pixels of the leading indent column of the row
                            // panel.
                            case "panel_offset": this.ItemPanelOffset = Convert.ToInt32(node.Attributes[i].Value);
                                break;
                            #endregion

                            #region panel_offset_top
                            // Adds a fixed-height top row to the panel when it is not 0.
                            case "panel_offset_top": this.ItemPanelOffsetTop = Convert.ToInt32(node.Attributes[i].Value);
                                break;
                            #endregion

                            #region ru_units
                            case "ru_units": this.RuUnits = node.Attributes[i].Value;
                                break;
                            #endregion

                            #region en_units
                            case "en_units": this.EnUnits = node.Attributes[i].Value;
                                break;
                            #endregion

                            #region units_width
                            // Convert.ToByte throws for values outside 0 to 255, which ends
                            // parsing of this node's remaining attributes.
                            case "units_width": this.UnitsWidth = Convert.ToByte(node.Attributes[i].Value);
                                break;
                            #endregion

                            #region dependents
                            // Comma-separated ids of the items that depend on this one. A
                            // non-empty value alone makes IsItDominant true.
                            case "dependents": this.Recessives = node.Attributes[i].Value;
                                break;
                            #endregion

                            #region dependsOn
                            // Split on semicolons, unlike dependents, which is split on commas.
                            // Each part becomes a Dependence entry.
                            case "dependsOn": this.ParseDependsOn(node.Attributes[i].Value);
                                break;
                            #endregion

                            #region tvar_name
                            case "tvar_name": this.TvarName = node.Attributes[i].Value;
                                break;
                            #endregion

                            #region tvar_type
                            // Lowercased here, so VarFiller.AddType and every later reader of
                            // TvarDataType get lowercase text.
                            case "tvar_type": this.TvarDataType = node.Attributes[i].Value.ToLower();
                                break;
                            #endregion

                            #region sensor_name
                            // Both sensor names are stored lowercased, the same way as the data
                            // type.
                            case "sensor_name": this.StateSensorName = node.Attributes[i].Value.ToLower();
                                break;
                            #endregion

                            #region sensor_name2_lamp
                            case "sensor_name2_lamp": this.StateSensorName2Lamp = node.Attributes[i].Value.ToLower();
                                break;
                            #endregion

                            #region visibleOn
                            // Evaluated once while parsing, against the connection state and GNSS
                            // module of that moment. Nothing in this class recomputes IsVisible
                            // when the connection changes.
                            case "visibleOn": this.IsVisible = this.IsControlVisible(node.Attributes[i].Value);
                                break;
                            #endregion

                            #region visible
                            // Convert.ToBoolean accepts true or false in any letter case. Any
                            // other text throws and stops the attribute loop.
                            case "visible": this.IsVisible = Convert.ToBoolean(node.Attributes[i].Value);
                                break;
                            #endregion

                            #region hide_on_era
                            // Read in CheckSWandHWversion. HideOnEra and ReadOnlyOnEra only matter
                            // together with IsUveosTerminal, and EraInternal also needs
                            // mainForm.InternalBuild to be off before it hides.
                            case "hide_on_era": HideOnEra = Convert.ToBoolean(node.Attributes[i].Value);
                                break;
                            #endregion

                            #region era_internal
                            case "era_internal": EraInternal = Convert.ToBoolean(node.Attributes[i].Value);
                                break;
                            #endregion

                            #region readonly_on_era
                            case "readonly_on_era": ReadOnlyOnEra = Convert.ToBoolean(node.Attributes[i].Value);
                                break;
                            #endregion

                            #region helper_to
                            // Any non-empty value makes PreWrite forward the write. Only the
                            // values listed in PreWrite's switch have a target; any other value
                            // makes the W button do nothing.
                            case "helper_to": HelperTo = node.Attributes[i].Value;
                                break;
                            #endregion

                            #region helper
                            case "helper": Helper = node.Attributes[i].Value;
                                break;
                            #endregion

                            #region internal_build
                            // Each of the three internal-build flags is checked in GetControl
                            // against its own ShowInternalParam switch. A flagged item gets no
                            // panel at all while its switch is off.
                            case "internal_build": ForInternalBuild = Convert.ToBoolean(node.Attributes[i].Value);
                                break;
                            #endregion

                            case "internal_build114m": ForInternalBuild114m = Convert.ToBoolean(node.Attributes[i].Value);
                                break;
                            case "internal_build114plus": ForInternalBuild114plus = Convert.ToBoolean(node.Attributes[i].Value);
                                break;

                            #region hide_on_asn
                            // Combined with IsAsnTerminal in CheckSWandHWversion, where it hides
                            // the item before any version check runs.
                            case "hide_on_asn": HideOnAsn = Convert.ToBoolean(node.Attributes[i].Value);
                                break;
                            #endregion

                            #region show_on_asn_and_fort
                            case "show_on_asn_and_fort": ShowOnAsnAndFort = Convert.ToBoolean(node.Attributes[i].Value);
                                break;
                            #endregion

                            #region limited_monitoring
                            // Checked in CheckSWandHWversion: a LimitedMonitoring item is hidden
                            // unless the firmware is the limited-monitoring one, and an
                            // UnlimitedMonitoring item is hidden when it is.
                            case "limited_monitoring": LimitedMonitoring = Convert.ToBoolean(node.Attributes[i].Value);
                                break;
                            #endregion

                            #region unlimited_monitoring
                            case "unlimited_monitoring": UnlimitedMonitoring = Convert.ToBoolean(node.Attributes[i].Value);
                                break;
                            #endregion

                            // Аттрибуты, видимые только на EGMT: ---------------------
                            #region old_can
                            case "old_can": EGMTOldCan = Convert.ToBoolean(node.Attributes[i].Value);
                                break;
                            #endregion

                            #region new_can
                            // Both CAN flags are read only when IsFort112EGMTTerminal is true.
                            case "new_can": EGMTNewCan = Convert.ToBoolean(node.Attributes[i].Value);
                                break;
                            #endregion

                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged here. CreateAndParseItem still returns the partly filled
                // item, because the exception does not reach its catch.
                mainForm.AddToLog("При разборе стандартной части переменной " + this.TrackerVarId.ToString() + " произошла ошибка: " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns true whenever no device is connected, so every item parsed offline stays
        /// visible. Otherwise the comma-separated list must contain the connected GNSS module name,
        /// lowercased. Entries are compared exactly: for visibleOn "a,b" and a module whose
        /// lowercase name is b the result is true, while "a, b" gives false because of the space.
        /// </summary>
        public bool IsControlVisible(string visibleOn)
        {
            if (!mainForm.CurrentInterraction.DeviceConnected) return true;
            string[] contr = visibleOn.Split(',');
            foreach (string strConr in contr)
                if (strConr == mainForm.CurrentInterraction.GNSSModule.ToString().ToLower()) return true;
            return false;
        }

        #region public static Type GetTrackerVarByType(Type type) - Вернуть новую переменную по типу.
        /// <summary> Получить новую переменную по заданному типу. </summary>
        /// <param name="type"> Тип переменной. </param>
        /// <returns> Новая переменная. </returns>
        public static FCtabItem GetTrackerVarByType(TypeEnums.ItemType type)
        {
            // Types without a case here, such as Article, Comment, Component or Unknown, fall
            // through and return a plain FCtabItem.
            FCtabItem result = new FCtabItem();
            switch (type)
            {
                case TypeEnums.ItemType.TextEdit: result = new FCtextEdit(); break;
                case TypeEnums.ItemType.RichTextBox: result = new FCrichTextBox(); break;
                case TypeEnums.ItemType.CheckBox: result = new FCcheckBox(); break;
                case TypeEnums.ItemType.ComboBox: result = new FCcomboBox(); break;
                case TypeEnums.ItemType.NumericUpDown: result = new FCnumericUpDown(); break;
                case TypeEnums.ItemType.CheckedListBox: result = new FCcheckedListBox(); break;
                case TypeEnums.ItemType.LPN: result = new FClistOfPrefferedNetworks(); break;
                // Button items also skip label creation in GetControl and get their caption from
                // SetName.
                case TypeEnums.ItemType.Button: result = new FCbutton(); break;
                case TypeEnums.ItemType.Picture: result = new FCorientationPicture(); break;
                case TypeEnums.ItemType.ListBox: result = new FClistBox(); break;
                case TypeEnums.ItemType.Lamp: result = new FClamp(); break;
                case TypeEnums.ItemType.LampTextEdit: result = new FClampTextEdit(); break;
                case TypeEnums.ItemType.BleMACaddress: result = new FCbluetoothString(); break;
                case TypeEnums.ItemType.StateRequest: result = new FCrequestStateButton(); break;
                case TypeEnums.ItemType.PictureBox: result = new FCpictureBox(); break;
                case TypeEnums.ItemType.TimeAndState: result = new FCTimeAndState(); break;
            }
            return result;
        }
        #endregion

        #region public static Type GetTrackerVarType(string tp) - Возвращает тип переменной по описанию с конфигурации.
        /// <summary> Получить тип переменной по текстовому значению. </summary>
        /// <param name="tp"> Текстовое значение типа. </param>
        /// <returns> Тип переменной. </returns>
        public static TypeEnums.ItemType GetTrackerVarType(string tp)
        {
            // The input is lowercased first, so configuration files may use any letter case.
            // orientpict maps to Picture, while picturebox maps to PictureBox.
            TypeEnums.ItemType result = TypeEnums.ItemType.Unknown;
            switch (tp.ToLower())
            {
                case "textedit": result = TypeEnums.ItemType.TextEdit; break;
                case "richtextbox": result = TypeEnums.ItemType.RichTextBox; break;
                case "checkbox": result = TypeEnums.ItemType.CheckBox; break;
                case "checkedlistbox": result = TypeEnums.ItemType.CheckedListBox; break;
                case "combobox": result = TypeEnums.ItemType.ComboBox; break;
                case "numericupdown": result = TypeEnums.ItemType.NumericUpDown; break;
                case "orientpict": result = TypeEnums.ItemType.Picture; break;
                case "lpn": result = TypeEnums.ItemType.LPN; break;
                case "button": result = TypeEnums.ItemType.Button; break;
                case "listbox": result = TypeEnums.ItemType.ListBox; break;
                case "lamp": result = TypeEnums.ItemType.Lamp; break;
                case "lamptextedit": result = TypeEnums.ItemType.LampTextEdit; break;
                case "blemacaddr": result = TypeEnums.ItemType.BleMACaddress; break;
                case "staterequest": result = TypeEnums.ItemType.StateRequest; break;
                case "picturebox": result = TypeEnums.ItemType.PictureBox; break;
                case "timeandstate": result = TypeEnums.ItemType.TimeAndState; break;
                default: result = TypeEnums.ItemType.Unknown; break;
            }
            return result;
        }
        #endregion

        /// <summary> Получить имя переменной в зависимости от выбранного языка. </summary>
        public string GetName()
        {
            // English is the fallback for every language other than Ru.
            string result = this.EnName;
            if (mainForm.Config.Language == CurrentLanguage.Ru)
            {
                result = this.RuName;
            }
            return result;
        }

        /// <summary> Получить единицы измерения в зависимости от выбранного языка. </summary>
        /// <returns> Единицы измерения переменной. </returns>
        public string GetUnits()
        {
            // Same language rule as GetName: Ru units only for the Ru language, English otherwise.
            string result = this.EnUnits;
            if (mainForm.Config.Language == CurrentLanguage.Ru)
            {
                result = this.RuUnits;
            }
            return result;
        }

        /// <summary> Установить текст имени в зависимости от выбранного языка. </summary>
        public virtual void SetName()
        {
            // Text is replaced only with non-empty values, so an item with no name or units in the
            // chosen language keeps the text it already showed.
            if (this.TrackerVarLabel != null)
            {
                string name = GetName();
                if (!String.IsNullOrEmpty(name)) this.TrackerVarLabel.Text = name;
            }
            if (this.TrackerVarUnits != null)
            {
                string units = GetUnits();
                if (!String.IsNullOrEmpty(units)) this.TrackerVarUnits.Text = units;
            }
            // Button items carry their caption on the button itself. GetControl creates no
            // TrackerVarLabel for them.
            var but = this as FCbutton;
            if (but != null) but.button.Text = but.GetName();
        }

        /// <summary> Парсит переменную из переданой ноды. </summary>
        /// <param name="item"> Нода переменной. </param>
        public virtual void ParseItem(XmlNode item)
        {
        }

        #region Получить строку из массива байтов с учётом кодировки.
        /// <summary> Получить строку из массива байтов в кодировке ASCII. </summary>
        /// <param name="bytes"> Массив байтов. </param>
        /// <returns> Сформированная строка. </returns>
        public static string GetASCIIStringFromBytes(List<byte> bytes)
        {
            // Decodes as ASCII after cutting at the first 0 or 255 byte.
            byte[] byteArr = TrimByteArray(bytes, false);
            return System.Text.Encoding.ASCII.GetString(byteArr);
        }

        /// <summary>
        /// Decodes as Windows-1251. Here 255 is kept because it is a letter in that code page, and
        /// only a 0 byte ends the string.
        /// </summary>
        public static string GetWin1251StringFromBytes(List<byte> bytes)
        {
            byte[] byteArr = TrimByteArray(bytes, true);
            return System.Text.Encoding.GetEncoding("windows-1251").GetString(byteArr);
        }

        #endregion

        #region private byte[] TrimByteArray(List<byte> bytes) - Очистка List<byte> до первого нуля.
        /// <summary> Очистить массив байт до первого нуля и перевести из List'а в обычный массив. </summary>
        /// <param name="bytes"> Исходный массив. </param>
        /// <returns> Очищенный массив. </returns>.
        private static byte[] TrimByteArray(List<byte> bytes, bool isWin1251)
        {
            // Copies bytes up to, but not including, the terminator. Example: {65, 66, 255, 67, 0,
            // 68} gives {65, 66} for ASCII and {65, 66, 255, 67} for Win1251. A list with no
            // terminator is copied whole, and an empty list gives an empty array.
            List<byte> quotedByteList = new List<byte>();
            for (int x = 0; x < bytes.Count; x++)
            {
                if (bytes[x] == 0 || (bytes[x] == 255 && !isWin1251)) break;
                quotedByteList.Add(bytes[x]);
            }
            return quotedByteList.ToArray();
        }
        #endregion

        #region public void SetBackColor(System.Drawing.Color color) - Задать фоновый цвет.
        /// <summary> Задать фоновый цвет. </summary>
        /// <param name="color"> Цвет.</param>
        public void SetBackColor(System.Drawing.Color color)
        {
            // Painting with ChangedColor marks the session as dirty only while the form is ready
            // and idle, so colors applied during reads, file loads or setup do not count as user
            // edits. This method only sets the flag and never clears it.
            if (!mainForm.CurrentInterraction.UnsavedChangesExists && mainForm.CurrentInterraction.FormReady && color == ChangedColor && mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.DoingNothing)
            {
                mainForm.CurrentInterraction.UnsavedChangesExists = true;
            }
            // The dirty-flag check above runs even when no panel has been built; only the painting
            // needs ItemPanel.
            if (this.ItemPanel == null) return;
            try
            {
                this.ItemPanel.BackColor = color;
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При задании фонового цвета произошла ошибка: " + ex.ToString());
            }
        }
        #endregion

        #region public Color GetBackColor() - Получить фоновый цвет.
        /// <summary> Получить фоновый цвет. </summary>
        /// <returns> Цвет. </returns>
        public Color GetBackColor()
        {
            // Returns white when GetControl has not built a panel.
            if (this.ItemPanel == null) return Color.White;
            try
            {
                return this.ItemPanel.BackColor;
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При получении фонового цвета произошла ошибка: " + ex.ToString());
                return Color.White;
            }
        }
        #endregion

        /// <summary> Установить значения элемента. </summary>
        /// <param name="val"> Полученный массив байтов. </param>
        /// <param name="trmVarId"> ID переменной трекера. </param>
        public virtual void SetValue(List<byte> val, string trmVarId)
        {
        }

        /// <summary> Получить значение. </summary>
        /// <returns> Значение. </returns>
        public virtual VarIdClass GetValue()
        {
            // The base class returns only the id object. The method is virtual so value-bearing
            // subclasses can return their own value.
            return VarIdObject;
        }

        #region private void PanelClick(object sender, EventArgs e)
        /// <summary> Обработка нажатия мыши мыши на панели. </summary>
        /// <param name="sender"> Объект, сгенеривший сообщение. </param>
        /// <param name="e"> Содержит данные события. </param>
        private void PanelClick(object sender, System.EventArgs e)
        {
            ((TableLayoutPanel)sender).Focus();
        }
        #endregion

        #region protected void LabelClick(object sender, EventArgs e) - Обработка клика мыши на контрол-метке.
        /// <summary> Обработка клика мыши на контрол-метке. </summary>
        /// <param name="sender"> Объект, сгенеривший сообщение. </param>
        /// <param name="e"> Содержит данные события. </param>
        protected void LabelClick(object sender, System.EventArgs e)
        {
            ((Label)sender).Focus();
        }
        #endregion

        #region private void ReadButtonClick(object sender, EventArgs e) - Обработка клика мыши на кнопке "Чтение".
        /// <summary> Обработка клика мыши на кнопке "Чтение". </summary>
        /// <param name="sender"> Объект, сгенеривший сообщение. </param>
        /// <param name="e"> Содержит данные события. </param>
        private void ReadButtonClick(object sender, System.EventArgs e)
        {
            try
            {
                // Reading needs a connected device and an idle configurator. Each refusal returns
                // before any state changes.
                if (!mainForm.CurrentInterraction.DeviceConnected)
                {
                    mainForm.CurrentInterraction.ShowNotConnected();
                    return;
                }

                if (mainForm.CurrentInterraction.ConfiguratorActivity != FCinterractionType.DoingNothing)
                {
                    System.Windows.Forms.MessageBox.Show("Программа занята, повторите попытку позже.",
                        "Ошибка!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    return;
                }

                // When authorization is needed, the dialog is shown, the status is requested
                // again, and the read goes ahead only if the second check passes. Closing the
                // dialog without authorizing cancels the read with no message.
                if (mainForm.CurrentInterraction.AuthRequired(AuthState.RnoW))
                {
                    AuthRequest auth = new AuthRequest();
                    auth.ShowDialog();
                    mainForm.CurrentInterraction.RequestAuthStatus(true);
                    if (mainForm.CurrentInterraction.AuthRequired(AuthState.RnoW))
                    {
                        return;
                    }
                }

                // The read below may repaint panels. The dirty flag is put back afterwards, on
                // success, so a read never counts as an unsaved edit.
                bool saveUnsavedChangesStatus = mainForm.CurrentInterraction.UnsavedChangesExists;

                // These are the pages used by the composite cases below. GetProperTabItems(false)
                // lists their items for Find.
                FCtabPage servers = mainForm.GetSubtabPage(TabPages.TransportMonitoring, SubtabPages.Servers);
                FCtabPage gsm = mainForm.GetSubtabPage(TabPages.Networks, SubtabPages.GSM);
                mainForm.GetSubtabPage(TabPages.DrivingStyle, SubtabPages.TeachMode);

                // TrackerVarId must be numeric. A non-numeric id throws here and ends the click
                // with only a log entry.
                var varID = (VelteVik.VarId)Convert.ToInt32(this.TrackerVarId);
                // Either helper field raises ReadHelper before the request. It stays raised after
                // the read.
                if (Helper != string.Empty || HelperTo != string.Empty) mainForm.CurrentInterraction.ReadHelper = true;

                // Some parameters are shown through several device variables. For those, the parts
                // are fetched first and then the combined control rebuilds its display; every
                // other id is a single request.
                switch (varID)
                {
                    // The home address is read as two parts, then SetServer on the matching
                    // visible server combo box on the Servers page combines them.
                    case VelteVik.VarId.GSM_HOME_IP:
                        mainForm.RequestAndShowParam(VelteVik.VarId.GSM_HOME_IP1, true);
                        mainForm.RequestAndShowParam(VelteVik.VarId.GSM_HOME_IP2, true);
                        ((FCcomboBox)servers?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VelteVik.VarId.GSM_HOME_IP && x.ShowPanel)).SetServer(varID);
                        break;
                    case VelteVik.VarId.NAV_CUT_SERVER_TYPE:
                        // Reading the protocol type also reads its port, and then the visible
                        // combo box for this id refreshes itself through SetProtocolCombobox.
                        mainForm.RequestAndShowParam(VelteVik.VarId.NAV_CUT_SERVER_PORT, true);
                        ((FCcomboBox)servers?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VelteVik.VarId.NAV_CUT_SERVER_TYPE && x.ShowPanel))?.SetProtocolCombobox(varID);
                        break;
                    case VelteVik.VarId.GSM_ROAM_IP:
                        mainForm.RequestAndShowParam(VelteVik.VarId.GSM_ROAM_IP1, true);
                        mainForm.RequestAndShowParam(VelteVik.VarId.GSM_ROAM_IP2, true);
                        ((FCcomboBox)servers?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VelteVik.VarId.GSM_ROAM_IP && x.ShowPanel)).SetServer(varID);
                        break;
                    // The record count is shown together with its extended counterpart, and only
                    // the extended variable is requested.
                    case VelteVik.VarId.PBTEACH_RECORDS_CNT:
                        mainForm.RequestAndShowParam(VelteVik.VarId.PBTEACH_RECORDS_CNT_EXT, true);
                        break;
                    case VelteVik.VarId.ENDLESS_ZUM_0:
                    case VelteVik.VarId.ENDLESS_ZUM_1:
                    case VelteVik.VarId.ENDLESS_ZUM_2:
                    case VelteVik.VarId.ENDLESS_ZUM_3:
                    case VelteVik.VarId.ENDLESS_ZUM_4:
                        // The profile digit comes from the variable name: ENDLESS_ZUM_3 gives 3,
                        // so the Buzzer page item named ZUM_P3_PULSE_CNT is read by its own id.
                        string profileNum = TvarName.Replace("ENDLESS_ZUM_", "");
                        mainForm.RequestAndShowParam(((FCnumericUpDown)mainForm.GetSubtabPage(TabPages.InOuts, SubtabPages.Buzzer)?.GetProperTabItems(false).Find(x => x.TvarName == "ZUM_P" + profileNum + "_PULSE_CNT")).VarIdObject.Id, true);
                        break;
                    case VarId.PASS_AUTH:
                        // Two raw values are requested directly and turned into one combo box
                        // index; neither has a control of its own here.
                        uint val = mainForm.CurrentInterraction.RequestParamValue(VarId.PASS_AUTH0, true, true).GetUIntData();
                        uint net = mainForm.CurrentInterraction.RequestParamValue(VarId.PASS_AUTH1, true, true).GetUIntData();
                        // Mapping: val 0 gives 0, val 11235 with net 37042 gives 1, val 11235 with
                        // net 0 gives 2, and anything else gives 3. For example, val 11235 with
                        // net 5 gives 3.
                        int combVal = val == 0 ? 0 : val == 11235 && net == 37042 ? 1 : (val == 11235 && net == 0) ? 2 : 3;
                        FCcomboBox pass = (FCcomboBox)mainForm.GetTabPage(TabPages.Common)?.GetProperTabItems(false).Find(x => x.TvarName == "PASS_AUTH");
                        pass.SetSelectedVal(combVal.ToString());
                        // Painted by hand because this combo box is filled directly rather than
                        // through RequestAndShowParam.
                        pass.SetBackColor(CorrectReadedColor);
                        break;
                    // Each APN slot reads its login, password and _2 companion variable, then
                    // SetApn rebuilds the combined selection in the GSM page's combo box for that
                    // slot.
                    case VelteVik.VarId.GRPS_APN:
                        mainForm.RequestAndShowParam(VelteVik.VarId.GPRS_APN_LOGIN, true);
                        mainForm.RequestAndShowParam(VelteVik.VarId.GRPS_APN_PASSW, true);
                        mainForm.RequestAndShowParam(VelteVik.VarId.GRPS_APN_1_2, true);
                        ((FCcomboBox)gsm?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VelteVik.VarId.GRPS_APN && x.ShowPanel)).SetApn(varID);
                        break;
                    case VelteVik.VarId.GRPS_APN_2:
                        mainForm.RequestAndShowParam(VelteVik.VarId.GPRS_APN_LOGIN2, true);
                        mainForm.RequestAndShowParam(VelteVik.VarId.GRPS_APN_PASSW2, true);
                        mainForm.RequestAndShowParam(VelteVik.VarId.GRPS_APN_2_2, true);
                        ((FCcomboBox)gsm?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VelteVik.VarId.GRPS_APN_2 && x.ShowPanel)).SetApn(varID);
                        break;
                    case VelteVik.VarId.GRPS_APN_3:
                        mainForm.RequestAndShowParam(VelteVik.VarId.GPRS_APN_LOGIN3, true);
                        mainForm.RequestAndShowParam(VelteVik.VarId.GRPS_APN_PASSW3, true);
                        mainForm.RequestAndShowParam(VelteVik.VarId.GRPS_APN_3_2, true);
                        ((FCcomboBox)gsm?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VelteVik.VarId.GRPS_APN_3 && x.ShowPanel)).SetApn(varID);
                        break;
                    case VelteVik.VarId.GRPS_APN_4:
                        mainForm.RequestAndShowParam(VelteVik.VarId.GPRS_APN_LOGIN4, true);
                        mainForm.RequestAndShowParam(VelteVik.VarId.GRPS_APN_PASSW4, true);
                        mainForm.RequestAndShowParam(VelteVik.VarId.GRPS_APN_4_2, true);
                        ((FCcomboBox)gsm?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VelteVik.VarId.GRPS_APN_4 && x.ShowPanel)).SetApn(varID);
                        break;
                    // Each helper id reads the real period variable it stands for, not itself.
                    case VelteVik.VarId.GSM_HOME_UPDATE_PERIOD_HELPER:
                        mainForm.RequestAndShowParam(VelteVik.VarId.GSM_HOME_UPDATE_PERIOD, true);
                        break;
                    case VelteVik.VarId.GSM_HOME_REREG_PERIOD_HELPER:
                        mainForm.RequestAndShowParam(VelteVik.VarId.GSM_HOME_REREG_PERIOD, true);
                        break;
                    case VelteVik.VarId.GSM_ROAM_UPDATE_PERIOD_HELPER:
                        mainForm.RequestAndShowParam(VelteVik.VarId.GSM_ROAM_UPDATE_PERIOD, true);
                        break;
                    case VelteVik.VarId.GSM_ROAM_REREG_PERIOD_HELPER:
                        mainForm.RequestAndShowParam(VelteVik.VarId.GSM_ROAM_REREG_PERIOD, true);
                        break;
                    case VelteVik.VarId.GSM_ALT_UPDATE_PERIOD_HELPER:
                        mainForm.RequestAndShowParam(VelteVik.VarId.GSM_ALT_UPDATE_PERIOD, true);
                        break;
                    case VelteVik.VarId.GSM_ALT_REREG_PERIOD_HELPER:
                        mainForm.RequestAndShowParam(VelteVik.VarId.GSM_ALT_REREG_PERIOD, true);
                        break;
                    default:
                        // Default path: one request for this id, shown through mainForm.
                        mainForm.RequestAndShowParam(varID, true);
                        break;
                }
                // Records the read for this session, and PreWrite skips its confirmation prompt
                // for ids marked here. In the composite cases the clicked id is marked, not its
                // parts.
                mainForm.CurrentInterraction.ReadedVars[varID] = true;
                mainForm.CurrentInterraction.UnsavedChangesExists = saveUnsavedChangesStatus;
            }
            catch (Exception ex)
            {
                // Any failure, whether a bad id, a lookup or a device request, ends in this log
                // entry. The dirty flag is then left as the read set it.
                mainForm.AddToLog("При чтении параметра id=" + this.TrackerVarId.ToString() + " произошла ошибка: " + ex.ToString());
            }
        }
        #endregion

        #region public void PreWrite(object sender, EventArgs e)
        /// <summary> Обработка клика мыши на кнопке "Запись". </summary>
        /// <param name="e"> Аргумент. </param>
        public void PreWrite(object sender, System.EventArgs e)
        {
            if (!mainForm.CurrentInterraction.DeviceConnected)
            {
                mainForm.CurrentInterraction.ShowNotConnected();
                return;
            }

            if (mainForm.CurrentInterraction.ConfiguratorActivity != FCinterractionType.DoingNothing)
            {
                System.Windows.Forms.MessageBox.Show("Программа занята, повторите попытку позже.",
                    "Ошибка!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }

            // Writing needs the RW authorization state, while reading only needs RnoW.
            if (mainForm.CurrentInterraction.AuthRequired(AuthState.RW))
            {
                AuthRequest auth = new AuthRequest();
                auth.ShowDialog();
                mainForm.CurrentInterraction.RequestAuthStatus(true);
                if (mainForm.CurrentInterraction.AuthRequired(AuthState.RW))
                {
                    return;
                }
            }

            // Pages holding the targets of the period helpers handled below.
            FCtabPage HomeGsm = mainForm.GetSubtabPage(TabPages.TransportMonitoring, SubtabPages.HomeNetwork);
            FCtabPage Roamnig = mainForm.GetSubtabPage(TabPages.TransportMonitoring, SubtabPages.Roaming);
            FCtabPage AltParams = mainForm.GetSubtabPage(TabPages.TransportMonitoring, SubtabPages.AltParams);

            // A helper item never writes itself. It finds its target item and calls that item's
            // PreWrite, which runs every check again, and then returns whether or not a case
            // matched.
            if(! string.IsNullOrEmpty(HelperTo))
            {
                switch (HelperTo)
                {
                    // These five ids are resolved generically: HelperTo is turned into a
                    // VarIdClass and its Id is matched on the Buzzer page.
                    case "1200":
                    case "1203":
                    case "1206":
                    case "1209":
                    case "1212":
                        ((FCnumericUpDown)mainForm.GetSubtabPage(TabPages.InOuts, SubtabPages.Buzzer)?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == new VarIdClass(HelperTo).Id)).PreWrite(null, EventArgs.Empty);
                        break;
                    // The remaining cases use fixed target ids on fixed pages, so the HelperTo
                    // text must match a case exactly.
                    case "1231":
                        ((FCnumericUpDown)mainForm.GetSubtabPage(TabPages.DrivingStyle, SubtabPages.TeachMode)?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.PBTEACH_RECORDS_CNT_EXT)).PreWrite(null, EventArgs.Empty);
                        break;
                    case "14":
                        ((FCnumericUpDown)HomeGsm?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.GSM_HOME_UPDATE_PERIOD)).PreWrite(null, EventArgs.Empty);
                        break;
                    case "15":
                        ((FCnumericUpDown)HomeGsm?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.GSM_HOME_REREG_PERIOD)).PreWrite(null, EventArgs.Empty);
                        break;
                    case "24":
                        ((FCnumericUpDown)Roamnig?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.GSM_ROAM_UPDATE_PERIOD)).PreWrite(null, EventArgs.Empty);
                        break;
                    case "25":
                        ((FCnumericUpDown)Roamnig?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.GSM_ROAM_REREG_PERIOD)).PreWrite(null, EventArgs.Empty);
                        break;
                    case "1215":
                        ((FCnumericUpDown)AltParams?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.GSM_ALT_UPDATE_PERIOD)).PreWrite(null, EventArgs.Empty);
                        break;
                    case "1216":
                        ((FCnumericUpDown)AltParams?.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.GSM_ALT_REREG_PERIOD)).PreWrite(null, EventArgs.Empty);
                        break;
                }
                return;
            }

            // Unlike the read handler, this conversion has no catch around it.
            var varID = (VelteVik.VarId)Convert.ToInt32(this.TrackerVarId);
            bool isVarRead;
            // TryGetValue leaves isVarRead false for ids that were never read.
            mainForm.CurrentInterraction.ReadedVars.TryGetValue(varID, out isVarRead);
            // The prompt appears only when nothing in this session could have filled the field:
            // the id was not read on its own, no configuration file was loaded and no full
            // parameter read was done. The default button is No, so pressing Enter cancels the
            // write.
            if (!isVarRead && !mainForm.CurrentInterraction.ConfigurationFromFileWasLoaded && !mainForm.CurrentInterraction.DeviceParametersWereReaded)
                if (MessageBox.Show("Чтение данной переменной в текущей сессии не производилось. Вы уверены, что хотите записать в устройство введённое значение?", "Внимание!", MessageBoxButtons.YesNo,
                    MessageBoxIcon.Information, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
            // The actual write is left to the subclass override, which is empty in the base class.
            this.WriteButtonClick();
        }
        #endregion

        /// <summary> Обработка клика мыши на кнопке "Запись". </summary>
        public virtual void WriteButtonClick()
        {
        }

        /// <summary> Получить контрол лэйбл + поле данных. </summary>
        /// <param name="hideReadWriteButtons"> Нужно ли отображать кнопки чтения и записи. </param>
        public virtual TableLayoutPanel GetControl(bool hideReadWriteButtons)
        {
            // Null is returned when the item is hidden by configuration or when building fails.
            TableLayoutPanel resultPanel = null;
            try
            {
                // Если видимость контрола выключена исходя из конфигурации - контрол не добавляется.

                if (!this.IsVisible || (ForInternalBuild && !mainForm.CurrentInterraction.ShowInternalParamEra)
                || (ForInternalBuild114m && !mainForm.CurrentInterraction.ShowInternalParam114m)
                || (ForInternalBuild114plus && !mainForm.CurrentInterraction.ShowInternalParam114plus)) return resultPanel;

                // Reached only for visible items allowed by the internal-build switches. Otherwise
                // null is returned and ItemPanel is not updated.
                resultPanel = new TableLayoutPanel()
                {
                    RowCount = 1,
                    ColumnCount = 3,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink
                };

                // Column 0 is the left indent, ItemPanelOffset pixels wide. The spacer label added
                // next takes this column.
                resultPanel.ColumnStyles.Clear();
                resultPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, this.ItemPanelOffset));

                // A top-offset row is added only when that offset is not 0.
                if(ItemPanelOffsetTop != 0) resultPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, this.ItemPanelOffsetTop));

                Label lblLabel = new Label();
                // This unnamed label is the only control this method puts into resultPanel. The
                // name label, units label and buttons are stored in fields and not added here.
                resultPanel.Controls.Add(lblLabel);

                #region if (this.ItemPanelInvert) - Инверсия местоположения текстовой части относительно данных.
                // Only the lowercase string true swaps the data and text widths. Picture items get
                // one auto-sized column and a count of 4, and all others use the text width, then
                // the data width. With the defaults (offset 15, text 300, data 200) the row has 3
                // columns and is 515 pixels wide before any units or buttons.
                if (this.ItemPanelInvert == "true")
                {
                    resultPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, this.ItemPanelDataWidth));
                    resultPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, this.ItemPanelTextWidth));
                }
                else if (this.Type == TypeEnums.ItemType.Picture)
                {
                    resultPanel.ColumnCount = 4;
                    resultPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                }
                else
                {
                    resultPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, this.ItemPanelTextWidth));
                    resultPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, this.ItemPanelDataWidth));
                }
                #endregion

                // Clicking the panel background moves focus to the panel.
                resultPanel.Click += new EventHandler(this.PanelClick);
                // A units column UnitsWidth pixels wide is added when both unit strings are real
                // text (neither empty nor a single space), and always for the two focus threshold
                // ids. Example: both unit strings set and UnitsWidth 40 give 4 columns, the last
                // one 40 pixels wide.
                if (VarIdObject.Id == VarId.FOCUS_COM_LEV_THR || // Если это поле Уровень фокусирования
                    VarIdObject.Id == VarId.FOCUS_COM_ACC_THR || // Если это поле Уровень по акселерометру для фокусирования
                    !String.IsNullOrEmpty(this.RuUnits) && !String.IsNullOrEmpty(this.EnUnits) && this.RuUnits != " " && this.EnUnits != " ")
                {
                    resultPanel.ColumnCount = 4;
                    resultPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, this.UnitsWidth));
                }

                // With an id and buttons allowed, two 30-pixel columns are added for R and W.
                // ColumnCount becomes 6 with units and 5 without them; for a Picture item without
                // units it stays at the 4 set earlier.
                if (!String.IsNullOrEmpty(this.TrackerVarId) && !hideReadWriteButtons)
                {
                    if (!String.IsNullOrEmpty(this.RuUnits) && !String.IsNullOrEmpty(this.EnUnits) && this.RuUnits != " " && this.EnUnits != " ")
                    {
                        resultPanel.ColumnCount = 6;
                    }
                    else if (this.Type != TypeEnums.ItemType.Picture)
                    {
                        resultPanel.ColumnCount = 5;
                    }
                    resultPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 30));
                    resultPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 30));
                }

                #region Определение метки контрола.
                // No label is made for Button items, whose caption SetName puts on the button, or
                // when the name in the current language is empty. In those cases TrackerVarLabel
                // keeps any earlier value.
                string name = this.GetName();
                if (!String.IsNullOrEmpty(name) && this.Type != TypeEnums.ItemType.Button)
                {
                    this.TrackerVarLabel = new Label()
                    {
                        AutoSize = true,
                        Width = ItemPanelTextWidth,
                        Name = "label" + TrackerVarId
                    };

                    this.TrackerVarLabel.Click += new EventHandler(this.LabelClick);
                    // Configuration text writes line breaks as a backslash followed by n, and this
                    // turns them into real newlines.
                    name = name.Replace("\\n", Environment.NewLine);
                    if (!String.IsNullOrEmpty(name)) this.TrackerVarLabel.Text = name;
                    this.TrackerVarLabel.Dock = DockStyle.Left;
                    this.TrackerVarLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                }
                #endregion

                #region Подсказка при наведении
                // The tooltip is attached to the name label, so an item without a label gets no
                // tooltip even when ToolTipText is set. It appears after 300 ms and hides after 3
                // s.
                if (ToolTipText != string.Empty && this.TrackerVarLabel != null)
                {
                    warningTT = new System.Windows.Forms.ToolTip()
                    {
                        AutoPopDelay = 3000,
                        InitialDelay = 300,
                        ReshowDelay = 500
                    };
                    warningTT.SetToolTip(this.TrackerVarLabel, ToolTipText);
                    warningTT.Active = true;
                }
                #endregion

                #region Определение единиц измерения контрола.
                // Unlike the column check above, a single space counts as units here, so a units
                // label can exist without its own units column.
                if (!String.IsNullOrEmpty(this.RuUnits) && !String.IsNullOrEmpty(this.EnUnits))
                {
                    this.TrackerVarUnits = new Label()
                    {
                        AutoSize = true,
                        Name = "uns" + TrackerVarId,
                        Text = this.GetUnits(),
                        Dock = DockStyle.Left,
                        TextAlign = System.Drawing.ContentAlignment.MiddleLeft
                    };
                }
                #endregion

                #region Определение кнопки чтения.
                // Both buttons start hidden and take their height from PanelHeight. R calls
                // ReadButtonClick and W calls PreWrite.
                if (!String.IsNullOrEmpty(this.TrackerVarId) && !hideReadWriteButtons && this.Type != TypeEnums.ItemType.Button)
                {
                    this.ReadButton = new Button()
                    {
                        Text = "R",
                        Width = 24,
                        Height = this.PanelHeight,
                        Visible = false
                    };
                    this.ReadButton.Click += new EventHandler(this.ReadButtonClick);
                    this.WriteButton = new Button()
                    {
                        Text = "W",
                        Width = 24,
                        Height = this.PanelHeight,
                        Visible = false
                    };
                    this.WriteButton.Click += new EventHandler(this.PreWrite);
                }
                #endregion

                // Stored only after every control has been built. On failure the catch returns
                // null and ItemPanel keeps its earlier value.
                this.ItemPanel = resultPanel;
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("Произошла ошибка при формировании контролла с id=" + this.TrackerVarId + ": " + ex.ToString());
                return null;
            }

            // Reached only on success, when resultPanel is not null.
            resultPanel.Refresh();
            return resultPanel;
        }
        #region public void SetVisibility()
        /// <summary> Задать видимость для окна модели терминала. </summary>
        public void SetVisibility()
        {
            // Picks which software and hardware versions to test against, then hands them to
            // CheckSWandHWversion. A file read uses the session software version and the file's
            // hardware number. A new configuration uses the default software version unless the
            // file hardware number contains 09.30. Otherwise a connected device supplies its own
            // versions, and a disconnected one falls back to the default version and hardware
            // 05.20.
            switch (mainForm.CurrentInterraction.ConfiguratorActivity)
            {
                case GarvaBex.FCinterractionType.ReadFromFile:
                    CheckSWandHWversion(mainForm.CurrentInterraction.SoftWareVersion.Main, mainForm.CurrentInterraction.SoftWareVersion.Beta, mainForm.CurrentInterraction.HardWareVersion.FileHWNumber);
                    break;
                case GarvaBex.FCinterractionType.CreateConfiguration:
                    if (!mainForm.CurrentInterraction.HardWareVersion.FileHWNumber.Contains("09.30"))
                        CheckSWandHWversion(mainForm.DefaultSWver.Main, mainForm.DefaultSWver.Beta, mainForm.CurrentInterraction.HardWareVersion.FileHWNumber);
                    else CheckSWandHWversion(mainForm.CurrentInterraction.SoftWareVersion.Main, mainForm.CurrentInterraction.SoftWareVersion.Beta, mainForm.CurrentInterraction.HardWareVersion.FileHWNumber);
                    break;
                default:
                    // Without a device the fixed hardware string 05.20 is tested against
                    // HWversionExcept, so items excluding 05.20 stay hidden offline.
                    if (mainForm.CurrentInterraction.DeviceConnected)
                    {
                        CheckSWandHWversion(mainForm.CurrentInterraction.SoftWareVersion.Main, mainForm.CurrentInterraction.SoftWareVersion.Beta, mainForm.CurrentInterraction.HardWareVersion.TrackerHWNumber);
                    }
                    else
                    {
                        CheckSWandHWversion(mainForm.DefaultSWver.Main, mainForm.DefaultSWver.Beta, "05.20");
                    }
                    break;
            }
        }

        /// <summary> Задать видимость для окна модели терминала. </summary>
        /// <param name="deviceSwVersion"> Версия ПО. </param>
        /// <param name="deviceHwVersion"> Версия железа. </param>
        private void CheckSWandHWversion(double deviceSwVersion, uint deviceBetaSwVersion, string deviceHwVersion)
        {
            // Starts from visible and applies the hiding rules in order; the first rule that
            // matches returns. ShowPanel is kept equal to ItemPanel.Visible, and the lookups in
            // ReadButtonClick only find items whose ShowPanel is true.
            if (ItemPanel == null) return;
            ItemPanel.Visible = true;
            ShowPanel = true;
            try
            {
                // The terminal-family rules come first: HideOnEra on Uveos terminals, HideOnAsn on
                // Asn terminals, and EraInternal on Uveos terminals when mainForm.InternalBuild is
                // off.
                if (mainForm.CurrentInterraction.IsUveosTerminal && HideOnEra || mainForm.CurrentInterraction.IsAsnTerminal && HideOnAsn
                    || (mainForm.CurrentInterraction.IsUveosTerminal && EraInternal && !mainForm.InternalBuild))
                {
                    ItemPanel.Visible = false;
                    ShowPanel = false;
                    return;
                }
                // Проверка на лимитированный мониторинг
                if ((LimitedMonitoring && !mainForm.CurrentInterraction.IsLimitedMonitoringFirmware) || (UnlimitedMonitoring && mainForm.CurrentInterraction.IsLimitedMonitoringFirmware))
                {
                    ItemPanel.Visible = false;
                    ShowPanel = false;
                    return;
                }

                // An item whose minimum version has a Main of 0 is hidden, except DR_REPORT_STATE,
                // articles and comments, which are exempt from this test.
                if (ItemSWversion.Main == 0 && VarIdObject.Id != VarId.DR_REPORT_STATE && Type != TypeEnums.ItemType.Article && Type != TypeEnums.ItemType.Comment)
                {
                    ItemPanel.Visible = false;
                    ShowPanel = false;
                    return;
                }

                // On IsFort112EGMTTerminal terminals an extra window applies. The item is hidden
                // when the device is below its minimum Main or above the EGMT maximum, or when the
                // device Main equals ItemMAXSWversion.Main and its beta is above the EGMT maximum
                // beta. The general checks below still run afterwards.
                if (mainForm.CurrentInterraction.IsFort112EGMTTerminal())
                {
                    if (deviceSwVersion < ItemSWversion.Main || IsSWHigherThanMax_EGMT(deviceSwVersion)) // Параметр не для этого софта
                    {
                        ItemPanel.Visible = false;
                        ShowPanel = false;
                        return;
                    }
                    else if (deviceSwVersion == ItemMAXSWversion.Main && IsBetaSWHigherThanMax_EGMT(deviceBetaSwVersion))
                    {
                        ItemPanel.Visible = false;
                        ShowPanel = false;
                        return;
                    }
                }

                if (mainForm.CurrentInterraction.IsFort112EGMTTerminal())
                {
                    // The two CAN flags split EGMT items by whether CANFiltersSupported is set.
                    if (mainForm.CurrentInterraction.CANFiltersSupported && EGMTOldCan)
                    {
                        ItemPanel.Visible = false;
                        ShowPanel = false;
                        return;
                    }
                    else if (!mainForm.CurrentInterraction.CANFiltersSupported && EGMTNewCan)
                    {
                        ItemPanel.Visible = false;
                        ShowPanel = false;
                        return;
                    }
                }

                // General window: Main is compared first, and beta only when Main ties. With a
                // minimum of 1.05 beta 3 and no maximum, device 1.04 is hidden, 1.05 beta 2 is
                // hidden, and both 1.05 beta 3 and 1.06 beta 0 are shown. When the device Main
                // equals the maximum Main, a beta above the maximum beta hides the item too.
                if (deviceSwVersion < ItemSWversion.Main || IsSWHigherThanMax(deviceSwVersion)) //Параметр не для этого софта
                {
                    ItemPanel.Visible = false;
                    ShowPanel = false;
                    return;
                }
                else if (deviceSwVersion == ItemSWversion.Main && deviceBetaSwVersion < ItemSWversion.Beta)
                {
                    ItemPanel.Visible = false;
                    ShowPanel = false;
                    return;
                }
                else if (deviceSwVersion == ItemMAXSWversion.Main && IsBetaSWHigherThanMax(deviceBetaSwVersion))
                {
                    ItemPanel.Visible = false;
                    ShowPanel = false;
                    return;
                }
                // Substring test on the raw exclusion list: with HWversionExcept containing 09.30
                // and hardware 09.30 the item is hidden. An empty hardware string matches at index
                // 0 and hides every item. This branch does not return, so FilterByInternalSW still
                // runs.
                if (HWversionExcept.IndexOf(deviceHwVersion) != -1) // Параметра нет в данной версии железа
                {
                    ItemPanel.Visible = false;
                    ShowPanel = false;
                }
                // Last step, where a subclass can hide more by internal software version. The base
                // version does nothing.
                FilterByInternalSW();
            }
            catch (Exception exSortByHardOrSoft)
            {
                // An exception leaves the panel as the earlier steps set it and is only logged.
                mainForm.AddToLog("Ошибка при сортировке переменных по версии железа и софта: " + exSortByHardOrSoft.ToString());
            }
        }

        /// <summary> Задать видимость для окна модели терминала (без сортировки по версии ПО). </summary>
        /// <param name="hwVersion"> Версия железа. </param>
        private void CheckHWversion(string hwVersion)
        {
            // A reduced form of CheckSWandHWversion that skips the terminal, monitoring and
            // version-window rules. Only a Main of 0 or a match in HWversionExcept hides the item,
            // and FilterByInternalSW runs only when neither applies.
            if (ItemPanel == null) return;
            ItemPanel.Visible = true;
            ShowPanel = true;
            try
            {
                if (ItemSWversion.Main == 0)
                {
                    ItemPanel.Visible = false;
                    ShowPanel = false;
                    return;
                }
                else if (HWversionExcept.IndexOf(hwVersion) != -1) //Параметра нет в данной версии железа
                {
                    ItemPanel.Visible = false;
                    ShowPanel = false;
                    return;
                }
                // Reached only when both hiding tests above failed.
                FilterByInternalSW();
            }
            catch (Exception exSortByHard)
            {
                mainForm.AddToLog("Ошибка при сортировке переменных по версии железа: " + exSortByHard.ToString());
            }
        }

        /// <summary> Отображает только параметры, которые нужны в универсальном макете для всех версий приложения. </summary>
        private void ShowIfUniversalForHW()
        {
            // Shows the item unless its exclusion list contains 05.20. Unlike the other checks it
            // does not reset visibility first and does not call FilterByInternalSW.
            if (ItemPanel == null) return;
            try
            {
                if (!this.HWversionExcept.Contains("05.20"))
                {
                    this.ItemPanel.Visible = true;
                    ShowPanel = true;
                }
                else
                {
                    this.ItemPanel.Visible = false;
                    ShowPanel = false;
                }
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("Ошибка при отображении переменных, универсальных для всех версий терминалов: " + ex.ToString());
            }
        }
        #endregion

        #region public virtual void ClearParam() - Очистить диалоговое поле.
        /// <summary> Очистить диалоговое поле. </summary>
        public virtual void ClearParam()
        {
            // The base class has no value to clear, so clearing only repaints the panel with
            // NotReadedColor; because that is not ChangedColor, the dirty flag is left alone.
            this.SetBackColor(NotReadedColor);
        }
        #endregion

        #region public virtual bool IsItRecessive() - Является ли тег рецессивным.
        /// <summary> Является ли тег рецессивным, т.е. зависит ли он от доступности других переменных. </summary>
        /// <returns> Является ли тег рецессивным. </returns>
        public virtual bool IsItRecessive()
        {
            // Recessive means at least one dependsOn entry was kept, that is, one with a non-empty
            // DependsOnID.
            return this.DominantDependences.Count >= 1;
        }
        #endregion

        #region public virtual bool IsItDominant() - Является ли тег доминантным.
        /// <summary> Является ли тег доминантным, т.е. влияет ли значение переменной на доступность других переменных. </summary>
        /// <returns> Является ли тег доминантным. </returns>
        public virtual bool IsItDominant()
        {
            // Dominant means the dependents attribute was given, whether or not RecessiveTabItems
            // has been filled.
            return !String.IsNullOrEmpty(this.Recessives);
        }
        #endregion

        #region private void ParseDependsOn(string dependsOn) - Разобрать список тэгов - доминантных переменных.
        /// <summary> Разобрать список атрибутов - доминантных переменных. </summary>
        /// <param name="dependsOn"> Список тэгов, разделённый точкой с запятой. </param>
        private void ParseDependsOn(string dependsOn)
        {
            try
            {
                // Each part, including an empty one after a trailing semicolon, becomes a
                // Dependence, and only those with a non-empty DependsOnID are kept. An exception
                // from one part stops the remaining parts and is logged.
                if (String.IsNullOrEmpty(dependsOn)) return;
                string[] dependsOns = dependsOn.Split(';');
                foreach (string s in dependsOns)
                {
                    Dependence dependence = new Dependence(s);
                    if (!String.IsNullOrEmpty(dependence.DependsOnID))
                    {
                        this.DominantDependences.Add(dependence);
                    }
                }
            }
            catch (Exception ex)
            {
                mainForm.AddToLog(ex.ToString());
            }
        }
        #endregion

        /// <summary> Получить список тэгов рецессивных переменных. </summary>
        /// <returns> Список тэгов рецессивных переменных. </returns>
        public string[] GetRecessiveTabItemIDs()
        {
            // Splits on commas. An empty Recessives gives an array holding one empty string, not
            // an empty array.
            return this.Recessives.Split(',');
        }

        /// <summary> Обновление состояния табитем, в зависимости от состояния таб-итемов, от которых он зависит.. </summary>
        public virtual void UpdateDependence()
        {
            // Переопределено в наследниках.
        }

        /// <summary> Привязать к контролу восприимчивость к кликам мыши. </summary>
        public virtual void AttachEvent()
        {
        }

        /// <summary> Отвязать от контрола восприимчивость к кликам мыши. </summary>
        public virtual void DeAttachEvent()
        {
        }

        #region public void DominantElementWasChanged(object sender, EventArgs e) - Метод-обработчик изменения состояния доминантного таб-итема.
        /// <summary> Метод-обработчик изменения состояния доминантного таб-итема. </summary>
        /// <param name="sender"> Объект, сгенеривший сообщение. </param>
        /// <param name="e"> Содержит данные события. </param>
        public void DominantElementWasChanged(object sender, System.EventArgs e)
        {
            try
            {
                // Event handler for a dominant item's change: it asks each item in
                // RecessiveTabItems to re-evaluate itself through UpdateDependence. An exception
                // from one item stops the loop for the rest and is logged.
                if (this.RecessiveTabItems.Count < 1) return;
                foreach (FCtabItem item in this.RecessiveTabItems)
                {
                    // UpdateDependence is empty in the base class, so only subclasses react here.
                    item.UpdateDependence();
                }
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При привязке события на доминантный элемент у id=" + TrackerVarId + " произошла ошибка: " + ex.ToString());
            }
        }
        #endregion

        /// <summary> Отображает или нет контрол по переданному номеру. </summary>
        /// <param name="number"> Номер контрола (id из внутренней базы данных табитема). </param>
        /// <returns> Нужен или нет контрол для отображения. </returns>
        public virtual bool IsNeededControl(string number)
        {
            // The base class needs no numbered sub-controls.
            return false;
        }

        /// <summary> Возвращает контрол в котором отображается состояние переменной. </summary>
        /// <returns> Контрол, отображающий состояние. </returns>
        public virtual Control GetVarDataControl()
        {
            // The base class returns a new, empty Control on every call, not ItemPanel.
            return new Control();
        }

        /// <summary> Получить обозначение типа переменной. </summary>
        /// <returns> Обозначение типа переменной. </returns>
        public string GetTypeInOldFormat()
        {
            // Single-letter code taken from the first character: tvar_type u16 gives u, and an
            // empty type gives an empty string.
            if (!string.IsNullOrEmpty(this.TvarDataType))
            {
                return this.TvarDataType.ToLower().Substring(0, 1);
            }
            return string.Empty;
        }

        #region public virtual void SetStateValue(string val) - Заготовка, переопределяемый метод для установки значения и состояния элементу.
        /// <summary> Переопределяемый метод для установки значения и состояния элементу. </summary>
        /// <param name="val"> Полученная строка. </param>
        public virtual void SetStateValue(string val)
        {
        }
        /// <summary>
        /// The two-string and date-with-ExtendedState overloads are also empty in the base class,
        /// like the single-string one.
        /// </summary>
        public virtual void SetStateValue(string valText, string valLamp)
        {
        }
        public virtual void SetStateValue(string date, ExtendedState exState)
        {
        }
        #endregion
        /// <summary> Фильтр по ВНУТРЕННЕЙ версии ПО для конкретного элемента. </summary>
        /// <remarks> Учитывает фактическую версию терминала таких параметров, как флаги светильников. </remarks>
        public virtual void FilterByInternalSW()
        {
            // Empty in the base class, so base items keep the visibility set before the call.
            return;
        }

        /// <summary> Проверка таб-итема, относится ли он к переменным, для которых не нужно чтение записи (TW, PASSW и т.д.). </summary>
        private bool CheckIfNotVar(FCtabItem tabItem)
        {
            // An item needs no read or write when it has no id, is a FakeVar, or has a display or
            // action type: Button, Article, Comment, Lamp, LampTextEdit, StateRequest, PictureBox,
            // TimeAndState or Unknown.
            bool result = string.IsNullOrEmpty(tabItem.TrackerVarId) || tabItem.FakeVar || tabItem.Type == TypeEnums.ItemType.Button || tabItem.Type == TypeEnums.ItemType.Article || tabItem.Type == TypeEnums.ItemType.Comment || tabItem.Type == TypeEnums.ItemType.Lamp || tabItem.Type == TypeEnums.ItemType.LampTextEdit || tabItem.Type == TypeEnums.ItemType.StateRequest || tabItem.Type == TypeEnums.ItemType.Unknown || tabItem.Type == TypeEnums.ItemType.PictureBox || tabItem.Type == TypeEnums.ItemType.TimeAndState;
            // TextEdit items are cast to FCtextEdit and are also treated as not a variable when
            // their State is bluetooth.
            if (tabItem.Type == TypeEnums.ItemType.TextEdit && ((FCtextEdit)tabItem).State == "bluetooth") result = true;
            return result;
        }

        public Color GetCurrentColor()
        {
            // Reads ItemPanel directly, so GetControl must already have built the panel.
            return this.ItemPanel.BackColor;
        }

        /// <summary> Определяет, установлена ли ПО выше максимально допустимой для данного параметра. </summary>
        public bool IsSWHigherThanMax(double currentSW)
        {
            // A maximum with a Main of 0 means no upper limit; otherwise only Main is compared.
            // Example: a maximum of 1.07 with device 1.08 gives true, and with device 1.07 gives
            // false.
            if (this.ItemMAXSWversion.Main == 0) return false;
            return currentSW > this.ItemMAXSWversion.Main;
        }

        /// <summary> Определяет, установлена ли ПО ЭРА-ГЛОНАСС выше максимально допустимой для данного параметра. </summary>
        public bool IsSWHigherThanMax_EGMT(double currentSW)
        {
            // Same rule as IsSWHigherThanMax, tested against the EGMT maximum.
            if (this.ItemMAXSWversionEGMT.Main == 0) return false;
            return currentSW > this.ItemMAXSWversionEGMT.Main;
        }

        /// <summary> Определяет, установлена ли бета в ПО выше максимально допустимой для данного параметра. </summary>
        public bool IsBetaSWHigherThanMax(uint currentBetaSW)
        {
            // Beta is compared without looking at Main, so CheckSWandHWversion calls this only
            // when the device Main equals the maximum Main. Example: a maximum of 1.07 beta 4 with
            // device beta 5 gives true.
            if (this.ItemMAXSWversion.Main == 0) return false;
            return currentBetaSW > this.ItemMAXSWversion.Beta;
        }

        /// <summary> Определяет, установлена ли бета в ПО ЭРА-ГЛОНАСС выше максимально допустимой для данного параметра. </summary>
        public bool IsBetaSWHigherThanMax_EGMT(uint currentBetaSW)
        {
            // Same beta rule for the EGMT maximum, where a Main of 0 again turns the check off.
            if (this.ItemMAXSWversionEGMT.Main == 0) return false;
            return currentBetaSW > this.ItemMAXSWversionEGMT.Beta;
        }

        public void SetShowToolTip(bool show)
        {
            // Does nothing when GetControl created no tooltip.
            if (warningTT == null) return;
            warningTT.Active = show;
        }
    }
}
