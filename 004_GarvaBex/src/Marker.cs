/*
 * Turns a marker name into one of five kinds, then reads, encodes or merges that kind's unsigned
 * 16-bit value within a byte block. Acceleration, slowdowning, side acceleration and time use the
 * byte pairs at offsets 0, 2, 4 and 6, and speed also uses offset 0. The three acceleration kinds
 * are stored in tenths, while time and speed are stored as whole numbers. SetValDouble decodes a
 * value, and GetValDouble encodes one through DoubleToUshort with the low byte first. Write copies
 * the marker's pair from an edited block into the device block, or returns null when the pair is
 * already equal.
 */
using System;

namespace GarvaBex {
    //Вспомогательный класс представляет из себя набор функций для работы с параметром Маркер
    public class Marker {
        //Тип данного маркера в соответствии с перечислением (ускорение, торможение, боковое ускорение, время, скорость)
        public MarkerTypeEnum MarkerType;

        /// <summary>
        /// Matching is exact and case-sensitive, so any other string yields Unknown. With Unknown,
        /// SetValDouble returns -1, GetValDouble leaves the buffer unchanged, and Write logs a
        /// message and returns null.
        /// </summary>
        public Marker(string marker) {
            switch (marker) {
                case "acceleration":
                    MarkerType = MarkerTypeEnum.Acceleration;
                    break;
                case "slowdowning":
                    MarkerType = MarkerTypeEnum.Slowdowning;
                    break;
                case "side acceleration":
                    MarkerType = MarkerTypeEnum.SideAcceleration;
                    break;
                case "time":
                    MarkerType = MarkerTypeEnum.Time;
                    break;
                case "speed":
                    MarkerType = MarkerTypeEnum.Speed;
                    break;
                default:
                    MarkerType = MarkerTypeEnum.Unknown;
                    break;
            }
        }
        //возвращает значение из массива, соответствующее данному маркеру
        public double SetValDouble(byte[] valArr) {
            // No case assigns -1, so it is what an Unknown marker gets back.
            double num = -1;

            switch (MarkerType) {
                case MarkerTypeEnum.Acceleration:
                    // The value is stored in tenths: on a little-endian platform the bytes
                    // 0x0F,0x00 read as 15 and come back as 1.5. valArr needs at least offset+2
                    // bytes, or BitConverter throws.
                    num = BitConverter.ToUInt16(valArr, 0) / 10.0;
                    break;
                case MarkerTypeEnum.Slowdowning:
                    num = BitConverter.ToUInt16(valArr, 2) / 10.0;
                    break;
                case MarkerTypeEnum.SideAcceleration:
                    num = BitConverter.ToUInt16(valArr, 4) / 10.0;
                    break;
                case MarkerTypeEnum.Time:
                    // Time is read unscaled, unlike the three acceleration kinds.
                    num = BitConverter.ToUInt16(valArr, 6);
                    break;
                case MarkerTypeEnum.Speed:
                    //Чтение скорости из блока
                    num = BitConverter.ToUInt16(valArr, 0);

                    // Преобразовывать в 0, если устройство вернуло 65535 ошибочно, так как макс. значение скорости = 240
                    if (num == 65535) {
                        num = 0;
                    }
                    
                    break;
            }

            return num;
        }

        //Устанавливает байты массива для записи, соответствующие маркеру
        public byte[] GetValDouble(byte[] arr, double val) {
            // The low byte goes at the lower index and the high byte after it. arr is changed in
            // place and the same array is returned. Example: acceleration 2.5 becomes 25, so
            // arr[1]=0 and arr[0]=25; speed 300 gives arr[1]=1 and arr[0]=44.
            switch (MarkerType) {
                case MarkerTypeEnum.Acceleration:
                    // Values outside 0 to 6553.5 make DoubleToUshort return 0, so 0 is written
                    // rather than a clipped value.
                    ushort num1 = DoubleToUshort(val * 10.0);
                    arr[1] = (byte) (num1 / 256);
                    arr[0] = (byte) (num1 % 256);
                    break;
                case MarkerTypeEnum.Slowdowning:
                    ushort num2 = DoubleToUshort(val * 10.0);
                    arr[3] = (byte) (num2 / 256);
                    arr[2] = (byte) (num2 % 256);
                    break;
                case MarkerTypeEnum.SideAcceleration:
                    ushort num3 = DoubleToUshort(val * 10.0);
                    arr[5] = (byte) (num3 / 256);
                    arr[4] = (byte) (num3 % 256);
                    break;
                case MarkerTypeEnum.Time:
                    ushort num4 = DoubleToUshort(val);
                    arr[7] = (byte) (num4 / 256);
                    arr[6] = (byte) (num4 % 256);
                    break;
                case MarkerTypeEnum.Speed:
                    ushort num5 = DoubleToUshort(val);
                    arr[1] = (byte) (num5 / 256);
                    arr[0] = (byte) (num5 % 256);
                    break;
            }

            return arr;
        }

        //преобразует любое число в ushort
        public static ushort DoubleToUshort(double val) {
            // 0 is the result for negative, too large or NaN input, because NaN fails both
            // comparisons.
            ushort num = 0;
            try {
                bool flag = 0.0 <= val && val <= 65535.0;

                if (flag) {
                    // Convert.ToUInt16 rounds to the nearest integer, with halves going to the
                    // even one. So an acceleration of 0.25 scales to 2.5 and is stored as 2, while
                    // 0.35 scaled to 3.5 would become 4.
                    num = Convert.ToUInt16(val);
                }
                else {
                    mainForm.AddToLog(
                        "Не удалось преобразовать порог ускорения в NumericUpDown в ushort: значение" +
                        " выходит за пределы допустимого диапазона.");
                }
            }
            catch (Exception ex) {
                mainForm.AddToLog(
                    "При попытке преобразования порога ускорения в NumericUpDown в ushort произошла " +
                    "ошибка: " + ex.ToString());

                return num;
            }

            return num;
        }

        //Факт записи означает, что эта функция занесла байты в буфер записи
        //Если считается, что на устройстве по этому поводу уже записано нужное значение, функция вернет null
        public byte[] Write(byte[] curValArr, byte[] deviceValArr) {
            // Each branch compares only the marker's own byte pair. On a difference it copies that
            // pair into deviceValArr and returns that same array, so the caller's device block
            // changes in place and the other pairs keep their device values.
            switch (MarkerType) {
                case MarkerTypeEnum.Acceleration:
                    if (curValArr[0] == deviceValArr[0] && curValArr[1] == deviceValArr[1]) {
                        return null;
                    }

                    deviceValArr[0] = curValArr[0];
                    deviceValArr[1] = curValArr[1];
                    return deviceValArr;
                case MarkerTypeEnum.Slowdowning:
                    if (curValArr[2] == deviceValArr[2] && curValArr[3] == deviceValArr[3]) {
                        return null;
                    }

                    deviceValArr[2] = curValArr[2];
                    deviceValArr[3] = curValArr[3];
                    return deviceValArr;
                case MarkerTypeEnum.SideAcceleration:
                    if (curValArr[4] == deviceValArr[4] && curValArr[5] == deviceValArr[5]) {
                        return null;
                    }

                    deviceValArr[4] = curValArr[4];
                    deviceValArr[5] = curValArr[5];
                    return deviceValArr;
                case MarkerTypeEnum.Time:
                    if (curValArr[6] == deviceValArr[6] && curValArr[7] == deviceValArr[7]) {
                        return null;
                    }

                    deviceValArr[6] = curValArr[6];
                    deviceValArr[7] = curValArr[7];
                    return deviceValArr;
                default:
                    mainForm.AddToLog(
                        "При записи 166 переменной не удалось определить её подвид, запись произведена не была");
                    return null;
                // Speed neither compares nor copies bytes and always returns deviceValArr, so it
                // always counts as written. The default clause placed above it does not affect
                // which case matches.
                case MarkerTypeEnum.Speed:
                    return deviceValArr;
            }
        }
    }
}
