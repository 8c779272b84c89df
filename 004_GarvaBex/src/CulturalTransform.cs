using System;
using System.Threading;

namespace GarvaBex
{    
// Приведение десятичного разделителя к формату текущей культуры:
    // Если разделитель - точка, меняем запятые на точки.
    // Если разделитель - запятая, меняем точки на запятые.
    public static class CulturalTransform
    {
        public static double ToDouble(string input)
        {
            return Convert.ToDouble(ReplaceSeparator(input));
        }

        /// <summary>
        /// Only "." and "," cultures are handled. Any other separator returns the input unchanged.
        /// For example, "58,5" becomes "58.5" under a "." culture.
        /// </summary>
        public static string ReplaceSeparator(string input)
        {
            var seperator = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            switch (seperator)
            {
                case ".":
                    input = input.Replace(',', '.');
                    return input;
                case ",":
                    input = input.Replace('.', ',');
                    return input;
                default:
                    return input;
            }
        }
    }
}
