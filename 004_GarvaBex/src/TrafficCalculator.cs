/*
 * Estimates a tracker's mobile data traffic and its cost over a chosen working period and shows
 * both on the Calculator tab. Each UI handler updates one setting (hours, period, driving profile,
 * price or roaming) and then calls CalculateTraffic. That method rereads the fix periods from the
 * Home network and Roaming pages, adds up bytes for pings, rotate points and mobile logic records,
 * doubles the sum when two servers are configured, and passes it to CalculatePrice through Result.
 * Both calculations do nothing while device parameters are still unread or a read from the device
 * or a file is running.
 */
using VelteVik;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GarvaBex
{
    public class TrafficCalculator
    {
        /// <summary>
        /// Index into Period: 0 is day, 1 week, 2 month and 3 year.
        /// </summary>
        public int PeriodIndex;
        public int Hours = 8;
        /// <summary>
        /// Hours covered by the selected period. RecalculateHours derives it from Hours, and
        /// WorkingDaysValueChanged sets it directly.
        /// </summary>
        public int TotalHours = 8;
        /// <summary>
        /// Bytes per ping packet, copied from the main form when this object is created; later
        /// changes on the form do not reach this field.
        /// </summary>
        public int PacketSize = mainForm.CurrentPacketSize;
        /// <summary>
        /// Fix periods that CalculateTraffic uses as seconds between pings, since 3600 divided by a
        /// period gives pings per hour. They are reread on every calculation, and 0 means the page
        /// or control was not found.
        /// </summary>
        public int HomePeriod = 1;
        public int RoamingPeriod = 1;
        private  bool CurrentPeriodIsRoaming = false;

	    /// <summary>
	    /// Last computed total in bytes. CalculatePrice prices this value, so it reflects the most
	    /// recent CalculateTraffic run.
	    /// </summary>
	    private long Result;
	    private float Price;
	    /// <summary>
	    /// Last value from CountConfiguredServers (-1, 0, 1 or 2), starting at 0.
	    /// SetTwoServersActiveFlag keeps it so it can apply only the change.
	    /// </summary>
	    private int ConfiguredServersCount;


        private static readonly string[] SizeSuffixes = { "байт", "Кбайт", "Мбайт", "Гбайт", "Тбайт" };

        /// <summary>
        /// Bytes per rotate point. It starts at 85 and is shifted by RecalculateRotatePointSize.
        /// </summary>
        private int RotatePointSize = 85;
        private enum DrivingProfile
        {
            Track,
            City,
            Mixed,
        }

        private enum Period
        {
            Day,
            Week,
            Month,
            Year,
        }

        /// <summary>
        /// Set by ProfileIndexChanged: 9 for Track, 3 for City and 6 for Mixed.
        /// </summary>
        private int RotatePointsPerMinute = 9;

        /// <summary>
        /// Counts in working days: a week is 5 days, a month 20 and a year 245. Example: Hours 8
        /// with Year gives 1960. An index outside 0–3 leaves TotalHours unchanged.
        /// </summary>
        public void RecalculateHours()
        {
            switch ((Period)PeriodIndex)
            {
                case Period.Day:
                    {
                        TotalHours = Hours;
                        return;
                    }
                case Period.Week:
                    {
                        TotalHours = Hours * 5;
                        return;
                    }
                case Period.Month:
                    {
                        TotalHours = Hours * 20;
                        return;
                    }
                case Period.Year:
                    {
                        TotalHours = Hours * 245;
                        return;
                    }
            }
        }

        /// <summary>
        /// Reads the fix period control on the home network subtab. It returns 0 when the subtab or
        /// control is missing, and CalculateTraffic treats 0 as no traffic.
        /// </summary>
        private int GetHomePeriod()
        {
            FCtabPage page = mainForm.GetSubtabPage(TabPages.TransportMonitoring, SubtabPages.HomeNetwork);
            if (page == null)
            {
                return 0; // предполагаем, что страница еще не создалась, нет смысла погружаться дальше
            }
            FCtabItem item = page.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.SaveToSDHomePeriodOfFix);
            if (item == null)
            {
                return 0;
            }
            return ((FCnumericUpDown)item).GetNumericUpDownValue();
        }

        /// <summary>
        /// Same lookup as GetHomePeriod, but on the Roaming subtab and its own variable.
        /// </summary>
        private int GetRoamingPeriod()
        {
            FCtabPage page = mainForm.GetSubtabPage(TabPages.TransportMonitoring, SubtabPages.Roaming);
            if (page == null)
            {
                return 0;
            }
            FCtabItem item = page.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.SaveToSDRoamingPeriodOfFix);
            if (item == null)
            {
                return 0;
            }
            return ((FCnumericUpDown)item).GetNumericUpDownValue();
        }

        public void SetPeriodValues()
        {   
            HomePeriod = GetHomePeriod();
            RoamingPeriod = GetRoamingPeriod();
        }

        /// <summary>
        /// Changes the main form's packet size by 7 bytes for each unit of change in the server
        /// count. Example: going from 1 to 2 servers adds 7, and going from 2 to 0 subtracts 14.
        /// </summary>
        public void SetTwoServersActiveFlag()
        {
            int prevValue = ConfiguredServersCount;
            ConfiguredServersCount = CountConfiguredServers();
            if (prevValue != ConfiguredServersCount)
            {
                ((mainForm)mainForm.MainTabControl.Get().TopLevelControl).ChangePacketSizeValue(7 * (ConfiguredServersCount - prevValue), false);
            }
        }

        /// <summary>
        /// A server counts only when its h_ecl_conf checkbox (offset 0 or 1) is checked and its URL
        /// field is not empty. Returns -1 when the Servers page, its h_ecl_conf items or the first
        /// checkbox are missing.
        /// </summary>
        private int CountConfiguredServers()
        {
            FCtabPage serversPage = mainForm.GetSubtabPage(TabPages.TransportMonitoring, SubtabPages.Servers);
            if (serversPage == null)
            {
                return -1;  // значит страничка не создалась, результат будет -1 
            }

            List<FCtabItem> serversStatus = serversPage.GetProperTabItems(false).FindAll(x => x.VarIdObject.Id == VarId.h_ecl_conf);
            FCtabItem firstCheckBox = serversStatus.Find(x => (x is FCcheckBox) && (((FCcheckBox)x).TrackerVarOffset == 0));


            if ((serversStatus.Count == 0) || (firstCheckBox == null))
            {
                return -1;
            }

            bool firstChecked = ((FCcheckBox)firstCheckBox).IsChecked();
            bool secondChecked = ((FCcheckBox)serversStatus.Find(x => (x is FCcheckBox) && (((FCcheckBox)x).TrackerVarOffset == 1))).IsChecked();

            bool firstServerSet = (!String.IsNullOrEmpty(((FCtextEdit)serversPage.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.h_telemetry_url)).GetText()));
            bool secondServerSet = (!String.IsNullOrEmpty(((FCtextEdit)serversPage.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.h_telemetry_url2)).GetText()));

            if (!(firstChecked && firstServerSet) && !(secondChecked && secondServerSet))  // сервера оба не выбраны / пустые
            {
                return 0;
            }
            if ((firstChecked && firstServerSet) ^ (secondChecked && secondServerSet))  // выбран только один
            {
                return 1;
            }
            if ((firstChecked && firstServerSet) && (secondChecked && secondServerSet))    // выбраны оба
            {
                return 2;
            }

            return -1;


        }

        /// <summary>
        /// Adds byteCount when active is true and subtracts it otherwise, so calls for the same
        /// option must come in matching pairs. Example: 85 with active true and 4 gives 89.
        /// </summary>
        public void RecalculateRotatePointSize(bool active, int byteCount)
        {
            RotatePointSize = active ? RotatePointSize + byteCount : RotatePointSize - byteCount;
        }

        /// <summary>
        /// Selects the roaming or home fix period for the calculation and recalculates straight
        /// away.
        /// </summary>
        public void SetCurrentPeriod(bool useRoaming)
        {
            CurrentPeriodIsRoaming = useRoaming;
            CalculateTraffic();
        }

        /// <summary>
        /// Passes useRoaming to SetCheckboxEnabled on the isHomeRegionToggle checkbox of the
        /// Calculator tab, and does nothing if the tab or checkbox is missing.
        /// </summary>
        public void SetRoamingCheck(bool useRoaming)
        {
            FCtabPage trafficCalcPage = mainForm.GetTabPage(TabPages.Calculator);
            if (trafficCalcPage == null)
            {
                return;
            }
            FCtabItem useRoamingItem = trafficCalcPage.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.isHomeRegionToggle);
            if (useRoamingItem == null)
            {
                return;
            }
            ((FCcheckBox)useRoamingItem).SetCheckboxEnabled(useRoaming);
        }

        /// <summary>
        /// An unknown index keeps the previous rate but still triggers a recalculation.
        /// </summary>
        public void ProfileIndexChanged(int profileIndex)
        {
            switch ((DrivingProfile)profileIndex)
            {
                case DrivingProfile.Track:
                    RotatePointsPerMinute = 9;
                    break;

                case DrivingProfile.City:
                    RotatePointsPerMinute = 3;
                    break;

                case DrivingProfile.Mixed:
                    RotatePointsPerMinute = 6;
                    break;

            }
            CalculateTraffic();
        }



        /// <summary>
        /// Sets TotalHours to Hours times days, bypassing the period multipliers. A later
        /// RecalculateHours call, from an hours or period change, overwrites this value.
        /// </summary>
        public void WorkingDaysValueChanged(int days)
        {
            int DayHours = Hours;
            TotalHours = DayHours * days;
            CalculateTraffic();
        }

        public void HoursValueChanged(int hours)
        {
            Hours = hours;
            RecalculateHours();
            CalculateTraffic();
        }

        public void PriceValueChanged(float price)
        {
            Price = price;
            CalculatePrice();
        }

        public void PeriodIndexChanged(int periodIndex)
        {
            PeriodIndex = periodIndex;
            RecalculateHours();
            CalculateTraffic();
        }

        public void CalculateTraffic()
        {
            int MobileLogicInterval = 40;

            // Returns early while a connected device's parameters are still unread, or while a
            // read from the device or a file is running.
            if ((mainForm.CurrentInterraction.DeviceConnected) && !mainForm.CurrentInterraction.DeviceParametersWereReaded)
            {
                return;
            }
            if ((mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromDevice) || 
                (mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromFile))
            {
                return;
            }

            // The fix periods are reread from the pages every time, so edits made there take
            // effect here.
            SetPeriodValues();



            long PingsCount, RotatePointsCount;



            int CurrentPeriod = CurrentPeriodIsRoaming ? RoamingPeriod : HomePeriod;
            // A zero period means no data and also avoids dividing 3600 by zero. The size then
            // shows as zero bytes and the price as 0.00.
            if (CurrentPeriod == 0)
            {
                Result = 0;
                SetSize(SizeSuffix(0));
                CalculatePrice();
                return;
            }

            // Example with period 30, TotalHours 8, PacketSize 50 and the Track profile: 8*120=960
            // pings give 48000 bytes, 8*9*60=4320 rotate points give 367200 bytes, and
            // (960+4320)/5=1056 logic records give 42240 bytes. The total is 457440 bytes, shown
            // as 446.72 Кбайт. Ceiling rounds pings per hour up, so a period of 7 gives 515.
            long PingsPerHour = Convert.ToInt64(Math.Ceiling(3600.0 / CurrentPeriod));
            PingsCount = TotalHours * PingsPerHour;
            long PingDataSum = PacketSize * PingsCount;
            RotatePointsCount = TotalHours * RotatePointsPerMinute * 60;
            long RotatePointDataSum = RotatePointSize * RotatePointsCount;
            // One 40-byte mobile logic record per five pings and rotate points combined, using
            // integer division that drops any remainder.
            long MobileLogicsCount = (PingsCount + RotatePointsCount) / 5;
            long MobileLogicsDataSum = MobileLogicsCount * MobileLogicInterval;

            long TotalSum = PingDataSum + RotatePointDataSum + MobileLogicsDataSum;
            // Two configured servers double the total; a count of -1, 0 or 1 leaves it unchanged.
            if (ConfiguredServersCount == 2)
            {
                TotalSum *= 2;
            }

            Result = TotalSum;

            SetSize(SizeSuffix(TotalSum));
            CalculatePrice();
        }
        
        /// <summary>
        /// Hides the first Article item on the Calculator tab, if there is one.
        /// </summary>
        public void HideLabel()
        {
            FCtabPage trafficCalcPage = mainForm.GetTabPage(TabPages.Calculator);
            if (trafficCalcPage == null)
            {
                return;
            }
            FCtabItem label = trafficCalcPage.GetProperTabItems(false).Find(x => x.Type == TypeEnums.ItemType.Article);
            if (label == null)
            {
                return;
            }
            ((FCarticle)label).HideLabel();
        }

        private void SetSize(String res)
        {
            FCtabPage trafficCalcPage = mainForm.GetTabPage(TabPages.Calculator);
            if (trafficCalcPage == null)
            {
                return;
            }
            FCtabItem trafficCalcResult = trafficCalcPage.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.tafficCalcResult);
            if (trafficCalcResult == null)
            {
                return;
            }
            ((FCtextEdit)trafficCalcResult).SetTrafficCalcResult(res);
        }

        /// <summary>
        /// Picks the unit index as the floor of log base 1024 and divides by 1L &lt;&lt; (i*10),
        /// which equals 1024^i. If the rounded value would be 1000 or more, it moves to the next
        /// unit, so 1040000 bytes shows as 0.99 Мбайт rather than 1015.63 Кбайт. Zero is handled
        /// first because Math.Log(0) is negative infinity.
        /// </summary>
        private static String SizeSuffix(long value, int decimalPlaces = 2)
        {
            if (value == 0)
            {
                return String.Format("{0:n" + decimalPlaces + "} байт", 0);
            }
            int i = (int)Math.Log(value, 1024);
            decimal result = ((decimal)value / (1L << (i * 10)));
            if (Math.Round(result, decimalPlaces) >= 1000)
            {
                i += 1;
                result /= 1024;
            }
            return String.Format("{0:n" + decimalPlaces + "} {1}", result, SizeSuffixes[i]);
        }

        public void CalculatePrice()
        {
            if ((mainForm.CurrentInterraction.DeviceConnected) && !mainForm.CurrentInterraction.DeviceParametersWereReaded)
            {
                return;
            }
            if ((mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromDevice) ||
                (mainForm.CurrentInterraction.ConfiguratorActivity == FCinterractionType.ReadFromFile))
            {
                return;
            }


            // Rounds the total up to whole kilobytes and treats Price as the cost of 1024 KB.
            // Example: 457440 bytes is 447 KB, and with Price 10 the cost is 447*10/1024, shown as
            // "4.37".
            double KbCount = Math.Ceiling(Result / 1024.0);
            SetPrice(String.Format("{0:0.00}", KbCount * Price / 1024.0));
        }

        /// <summary>
        /// Writes the formatted price into the tafficCalcPrice field of the Calculator tab, and
        /// does nothing if the tab or field is missing.
        /// </summary>
        private void SetPrice(String res)
        {
            FCtabPage trafficCalcPage = mainForm.GetTabPage(TabPages.Calculator);
            if (trafficCalcPage == null)
            {
                return;
            }
            FCtabItem trafficCalcResult = trafficCalcPage.GetProperTabItems(false).Find(x => x.VarIdObject.Id == VarId.tafficCalcPrice);
            if (trafficCalcResult == null)
            {
                return;
            }
            ((FCtextEdit)trafficCalcResult).SetText(res);
        }



    }
}
