/*
 * Holds the form's shared static settings (CAN configuration bytes, directory paths, number
 * culture, language, colours, packet sizes and version defaults) and the handler that writes the
 * whole configuration to the device. The handler runs a chain of checks, and each failing check
 * re-enables and refocuses the write button before returning. Once the checks pass, it builds
 * uniqueParams from the tabs and runs WriteAllParams on a background task with a cancellation
 * token. It then reports the outcome and resets the shared interaction state. A small Manufacturer
 * class pairs a name with a list of Model items.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using VelteVik;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime;
using System.Drawing.Text;
using System.Globalization;

namespace GarvaBex
{
    public partial class mainForm : Form
    {
        //=== Properties ====================================================================
        #region "Параметры CAN-интерфейса"

        public static List<byte> CanCfgBytes = new List<byte>();
        /// <summary>
        /// A list of byte lists, so each inner list is kept as a separate byte sequence; being
        /// static, it is shared by every form instance.
        /// </summary>
        public static List<List<byte>> CanFiltersBytes = new List<List<byte>>();

        #endregion

        #region "Пути к директориям"

        /// <summary>
        /// Logs and the config file sit under the per-user local application data folder, while
        /// history and documents are resolved against the executable's folder.
        /// </summary>
        public static string LogsDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TalriVo", "GarvaBex Logs");
        public static string HistoryDirectory = Path.Combine(Application.StartupPath, "History");
        private static string ConfigFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TalriVo", "config.cfg");
        public static string DocsDirectory = Path.Combine(Application.StartupPath, "documents");
        /// <summary>
        /// The map tile cache lives in its own folder under local application data, separate from
        /// the logs and config paths.
        /// </summary>
        public static string CacheDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GMap.NET");
        public static List<string> CacheDirectories = new List<string>();

        #endregion

        #region "Авторизация"

        public static Interraction CurrentInterraction = new Interraction();

        #endregion

        #region "приведение десятичного разделителя в веб к точке"
        /// <summary>
        /// en-US uses a dot as the decimal separator, so 1.5 formats as "1.5" even when the system
        /// locale would produce "1,5".
        /// </summary>
        public static CultureInfo doubleCulture = new CultureInfo("en-US");

        #endregion

        #region "Языковые пакеты"

        public static CurrentLanguage CurrentLang = CurrentLanguage.Ru;

        #endregion

        #region "Настройки программы"

        public static bool EnableCache = true;
        public static bool ShowTooltips = true;
        public static AccUnits Units = AccUnits.Meters;
        public static string SupportedHWversions = string.Empty;
        public static double ASNswVersion = 1.61;
        public static string ASNhwVersion = "09.20";
        public static Color FortMonitorColor = Color.FromArgb(0, 162, 208);
        public static Config Config = new Config();
        public static Color FortMonitorColorLight = Color.FromArgb(146, 202, 228);
        public static int CurrentPacketSize = 87;
        public static int FullPacketSize = 512;
        public static SWVersion DefaultSWver = new SWVersion("1.70b99");
        /// <summary>
        /// Created once when the type is initialized and marked readonly, so every caller shares
        /// the same Cyrillic code page encoder.
        /// </summary>
        public static readonly Encoding Win1251 = Encoding.GetEncoding("windows-1251");
        public static int NewsFileVersionOnServer = 0;
        public static bool InternalBuild = false;
        public static ApplicationVersion VersionOnServer = new ApplicationVersion();
        public static bool SkipReadWarnings = false;
        public static MapProvider MapProvider = MapProvider.OpenStreetMap;

        #endregion

        //=== Methods =======================================================================

        private async void BtnWriteToDevice_Click(object sender, EventArgs e)
        {
            #region "Предварительные проверки"
            // The button is disabled first so the checks and the awaited write cannot be started
            // twice; every early return below re-enables and refocuses it.
            BtnWriteToDevice.Enabled = false;
            Focus();

            if (!CurrentInterraction.DeviceConnected)
            {
                CurrentInterraction.ShowNotConnected();
                BtnWriteToDevice.Enabled = true;
                BtnWriteToDevice.Focus();
                return;
            }

            // When this returns true, the handler stops here.
            if (this.ShowErrorIfBusy())
            {
                BtnWriteToDevice.Enabled = true;
                BtnWriteToDevice.Focus();
                return;
            }

            // With no proper tab items there is nothing to write, so the user is warned and the
            // write stops.
            if (MainTabControl.CountProperTabItems == 0)
            {
                MessageBox.Show("Нет доступных параметров для записи. Убедитесь, что в терминале установлена корректная прошивка.", "Внимание!");
                BtnWriteToDevice.Enabled = true;
                BtnWriteToDevice.Focus();
                return;
            }

            if (this.IsAnyConflictExists())
            {
                BtnWriteToDevice.Enabled = true;
                BtnWriteToDevice.Focus();
                return;
            }

            if (!CheckPacketSize("в терминал невозможна.", "записать в терминал"))
            {
                BtnWriteToDevice.Enabled = true;
                BtnWriteToDevice.Focus();
                return;
            }

            // If read-write authorization is needed, a modal AuthRequest dialog is shown. The
            // status is then refreshed with RequestAuthStatus(true) and checked again, and the
            // write stops if authorization is still required.
            if (CurrentInterraction.AuthRequired(AuthState.RW))
            {
                AuthRequest authForm = new AuthRequest();
                authForm.ShowDialog();
                CurrentInterraction.RequestAuthStatus(true);

                if (CurrentInterraction.AuthRequired(AuthState.RW))
                {
                    BtnWriteToDevice.Enabled = true;
                    BtnWriteToDevice.Focus();
                    return;
                }
            }

            // The confirmation defaults to No. Answering Yes marks the parameters as read, so
            // later writes in the same session skip this question.
            if (!CurrentInterraction.DeviceParametersWereReaded)
            {
                DialogResult dr = MessageBox.Show("Чтение конфигурации из устройства в текущей сессии не производилось. Вы уверены, что хотите записать в устройство конфигурацию, находящуюся в интерфейсе?",
                                         "Внимание!",
                                         MessageBoxButtons.YesNo,
                                         MessageBoxIcon.Asterisk,
                                         MessageBoxDefaultButton.Button2);
                if (dr != DialogResult.Yes)
                {
                    BtnWriteToDevice.Enabled = true;
                    BtnWriteToDevice.Focus();
                    return;
                }
                else
                    CurrentInterraction.DeviceParametersWereReaded = true;
            }

            // The two items are looked up on the Common tab by VarId. The null-conditional calls
            // leave both null when the page is missing, which skips the whole password check. An
            // empty password is fetched from the device with RequestAndShowParam and then read
            // again.
            if (CurrentInterraction.IsFort114MWithAuth)
            {
                FCtabPage commonPage = GetTabPage(TabPages.Common);
                FCcomboBox authTypeComboBox = commonPage?.GetProperTabItems().Find(x => x.VarIdObject.Id == VarId.VID_SERVER_AUTH_TYPE) as FCcomboBox;
                FCtextEdit passwordComboBox = commonPage?.GetProperTabItems().Find(x => x.VarIdObject.Id == VarId.VID_ASN_PASSWORD) as FCtextEdit;
                if (authTypeComboBox != null && passwordComboBox != null)
                {
                    string password = passwordComboBox.GetText();

                    if (string.IsNullOrEmpty(password))
                    {
                        RequestAndShowParam(passwordComboBox.VarIdObject.Id);
                        password = passwordComboBox.GetText();
                    }

                    // A nonzero auth type needs at least 4 password characters; for example "123"
                    // (length 3) cancels the write.
                    if (authTypeComboBox.GetSelectedValue() != 0 && password.Length < 4)
                    {
                        MessageBox.Show("В конфигурации установлена авторизация по паролю, но длина пароля меньше 4 символов. Запись отменена.",
                                    "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                        BtnWriteToDevice.Enabled = true;
                        BtnWriteToDevice.Focus();
                        return;
                    }
                    else if (authTypeComboBox.GetSelectedValue() != 0 && CurrentInterraction.CurrentDevice.GetIMEI() == "000000000000000")
                    {
                        MessageBox.Show("В конфигурации установлена авторизация по паролю, но IMEI устройства некорректный. Обратитесь в поддержку. Запись отменена.",
                                    "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                        BtnWriteToDevice.Enabled = true;
                        BtnWriteToDevice.Focus();
                        return;
                    }
                }
            }

            CurrentInterraction.ReadNotFinished = false;

            // RequestContinueOperation is called only when ContinueOperation is not already set.
            if (!CurrentInterraction.ContinueOperation)
            {
                RequestContinueOperation();
            }
            #endregion

            Cursor = Cursors.WaitCursor;

            // The result is stored in the uniqueParams field; null means the parameter list could
            // not be built, so the user is told, the failure is logged and the write stops.
            uniqueParams = MainTabControl.CreateUniqueParamsDic(false);

            if (uniqueParams == null)
            {
                MessageBox.Show("Не удалось записать конфигурацию в терминал.",
                                "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                AddToLog("Не удалось записать конфигурацию в терминал. Произошла ошибка формирования списка параметров на запись.");
                BtnWriteToDevice.Enabled = true;
                BtnWriteToDevice.Focus();
                return;
            }

            CancelRWButton.BackColor = FortMonitorColor;
            CancelRWButton.Enabled = true;
            // A fresh CancellationTokenSource is kept in the writeCancelationToken field, and its
            // token is passed to WriteAllParams together with progressHandler.
            writeCancelationToken = new CancellationTokenSource();
            // Task.Run moves the write onto a thread-pool thread. The await resumes on the UI
            // thread, so the control updates that follow are made from the UI thread.
            await Task.Run(() => this.WriteAllParams(writeCancelationToken.Token, progressHandler));
            Cursor = Cursors.Arrow;

            // If the write was cancelled or did not finish, the message appears only while an
            // activity is still set and the device was not flagged as not ready. Both flags are
            // then cleared for the next attempt.
            if (CurrentInterraction.WritingWasCanceled || CurrentInterraction.WriteNotFinished)
            {
                if (CurrentInterraction.ConfiguratorActivity != FCinterractionType.DoingNothing && !CurrentInterraction.DeviceNotReady)
                    MessageBox.Show("Запись конфигурации в терминал была прервана.",
                    "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                CurrentInterraction.WritingWasCanceled = false;
                CurrentInterraction.DeviceNotReady = false;
            }
            else
            {
                // After a successful write the unsaved-changes flag is cleared, and the user is
                // offered an immediate device restart through ResetDevice.
                CurrentInterraction.UnsavedChangesExists = false;
                if (MessageBox.Show("Запись конфигурации в терминал завершена успешно. Для применения новых настроек терминал необходимо перезапустить. Перезапустить сейчас?",
                                    "Важно!", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    ResetDevice();
                }
            }

            // This cleanup runs after both outcomes: the progress bar and cancel button are reset,
            // the token source is disposed and nulled, the activity returns to DoingNothing, and
            // SkipReadWarnings is cleared.
            MainProgressBar.Clear();
            CancelRWButton.BackColor = SystemColors.Control;
            CancelRWButton.Enabled = false;

            writeCancelationToken?.Dispose();
            writeCancelationToken = null;

            CurrentInterraction.ConfiguratorActivity = FCinterractionType.DoingNothing;
            SkipReadWarnings = false;

            BtnWriteToDevice.Enabled = true;
            BtnWriteToDevice.Focus();
        }
    }

    /// <summary>
    /// Pairs a manufacturer name with its Model items; ToString returns Name, so list controls that
    /// display items through ToString show the name.
    /// </summary>
    public class Manufacturer
    {
        public string Name;
        public List<Model> SubItems = new List<Model>();

        public Manufacturer(string name)
        {
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
