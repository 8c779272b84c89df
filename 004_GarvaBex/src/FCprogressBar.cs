using System;
using System.Windows.Forms;

namespace GarvaBex {
    /// <summary>
    ///     Класс реализует прогресс-бар
    /// </summary>
    public class FCprogressBar {
        /// <summary>
        /// Property writes are marshalled with Invoke to the bar's UI thread. Reads are made
        /// directly on the calling thread.
        /// </summary>
        private readonly ProgressBar progressBar;

        /// <summary>
        ///     Конструктор
        /// </summary>
        /// <param name="pB">Прогресс-бар формы отображения данных</param>
        public FCprogressBar(ProgressBar pB) {
            progressBar = pB;
        }

        /// <summary>
        ///     Метод увеличивает прогресс-бар на единицу
        /// </summary>
        public void Increment() {
            // Stops at Maximum, so calls beyond the range do nothing.
            if (progressBar.Value < progressBar.Maximum)
                progressBar.Invoke(new MethodInvoker(() => { progressBar.Value++; }));
        }

        /// <summary>
        ///     Метод устанавливает минимальное, максимальное и текущее значение прогресс-бара
        /// </summary>
        /// <param name="min">Минимальное значение</param>
        /// <param name="max">Максимальное значение</param>
        /// <param name="val">Текущее значение</param>
        public void SetMinMaxAndValue(int min, int max, int val = 0) {
            try {
                progressBar.Invoke(new MethodInvoker(() => { progressBar.Minimum = min; }));
                progressBar.Invoke(new MethodInvoker(() => { progressBar.Maximum = max; }));
                if (progressBar.Minimum > progressBar.Maximum) {
                    progressBar.Invoke(new MethodInvoker(() => { progressBar.Maximum = progressBar.Maximum + 1; }));
                }
                // A value outside the new range falls back to Minimum; for example, min 0, max 10
                // and val 15 leave the bar at 0. Unlike SetValue, a val equal to Maximum is
                // accepted here.
                if (progressBar.Minimum <= val && val <= progressBar.Maximum)
                    progressBar.Invoke(new MethodInvoker(() => { progressBar.Value = val; }));
                else
                    progressBar.Invoke(new MethodInvoker(() => { progressBar.Value = progressBar.Minimum; }));
            }
            catch (Exception ex) {
                mainForm.AddToLog("Ошибка при задании минимального, максимального и текущего значения прогресс-бару: "
                                  + ex.ToString());
            }
        }

        /// <summary>
        ///     Метод устанавливает текущее значение прогресс-бара
        /// </summary>
        /// <param name="val">Текущее значение</param>
        public void SetValue(int val) {
            // The upper bound is exclusive, so a val equal to Maximum is ignored. Out-of-range
            // values change nothing and raise no error.
            if (progressBar.Minimum <= val && val < progressBar.Maximum)
                progressBar.Invoke(new MethodInvoker(() => { progressBar.Value = val; }));
        }

        /// <summary>
        ///     Метод возвращает текущее значение прогресс-бара
        /// </summary>
        public int GetValue() {
            return progressBar.Value;
        }

        /// <summary>
        ///     Метод инициализирует прогресс-бар, устанавливая все его значения "по умолчанию"
        /// </summary>
        public void Clear() {
            // Zero is first brought inside Minimum..Maximum, because setting Value outside that
            // range throws ArgumentOutOfRangeException.
            if (progressBar.Minimum > 0) progressBar.Invoke(new MethodInvoker(() => { progressBar.Minimum = 0; }));
            if (progressBar.Maximum < 0) progressBar.Invoke(new MethodInvoker(() => { progressBar.Maximum = 0; }));

            progressBar.Invoke(new MethodInvoker(() => { progressBar.Value = 0; }));
            if (progressBar.Value != 0) {
                progressBar.Invoke(new MethodInvoker(() => { progressBar.Value = 0; }));
                mainForm.AddToLog(string.Format("2: {0}", progressBar.Value));
            }
        }

        /// <summary>
        ///     Метод увеличивает максимум прогресс-бара
        /// </summary>
        /// <param name="val">Значение</param>
        public void IncrereaseMax(int val) {
            try {
                // val is added as given, so a negative val lowers the maximum. Failures are logged
                // and not rethrown.
                progressBar.Invoke(new MethodInvoker(() => { progressBar.Maximum += val; }));
            }
            catch (Exception ex) {
                mainForm.AddToLog("Ошибка при задании минимального, максимального и текущего значения прогресс-бару: "
                                  + ex.ToString());
            }
        }
    }
}
