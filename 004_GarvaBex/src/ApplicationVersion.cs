/*
 * Holds a four-part version number parsed from a dotted string and compares versions field by
 * field. The string constructor splits on '.', and the fields stay zero when fewer than four parts
 * arrive. The relational operators compare Major, then Minor, Patch and Build, while == and !=
 * compare all four values with null handling. GetVersion formats the fields back into dotted form.
 */
namespace GarvaBex
{
    /// <summary>
    /// Структура содержащая версию стенда
    /// </summary>
    public class ApplicationVersion
    {
        #region Поля

        /// <summary>
        /// Старший
        /// </summary>
        public int Major;

        /// <summary>
        /// второстепенный
        /// </summary>
        public int Minor;

        /// <summary>
        /// исправление
        /// </summary>
        public int Patch;

        /// <summary>
        /// Номер сборки
        /// </summary>
        public int Build;

        #endregion Поля

        /// <summary>
        /// Leaves all four fields at zero, giving 0.0.0.0.
        /// </summary>
        public ApplicationVersion()
        {
        }

        /// <summary>
        /// Конструктор версии стенда
        /// </summary>
        /// <param name="version">Строка содержащая информацию о версии</param>
        public ApplicationVersion(string version)
        {
            string[] numbers = version.Split('.');
            // With fewer than four parts, e.g. "1.2.3", the constructor returns early and every
            // field stays 0; parts beyond the fourth are ignored.
            if (numbers.Length < 4)
            {
                return;
            }

            // Convert.ToInt32 throws FormatException on a non-numeric part and OverflowException
            // on a value outside int range.
            Major = System.Convert.ToInt32(numbers[0]);
            Minor = System.Convert.ToInt32(numbers[1]);
            Patch = System.Convert.ToInt32(numbers[2]);
            Build = System.Convert.ToInt32(numbers[3]);
        }

        /// <summary>
        /// Перегрузка оператора ">"
        /// </summary>
        public static bool operator >(ApplicationVersion v1, ApplicationVersion v2)
        {
            if (v1.Major > v2.Major)
            {
                return true;
            }
            else if (v1.Major == v2.Major && v1.Minor > v2.Minor)
            {
                return true;
            }
            else if (v1.Major == v2.Major && v1.Minor == v2.Minor && v1.Patch > v2.Patch)
            {
                return true;
            }
            else if (v1.Major == v2.Major && v1.Minor == v2.Minor && v1.Patch == v2.Patch && v1.Build > v2.Build)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Перегрузка оператора "<"
        /// </summary>
        public static bool operator <(ApplicationVersion v1, ApplicationVersion v2)
        {
            // Mirrors operator >, so for equal versions both operators return false.
            if (v1.Major < v2.Major)
            {
                return true;
            }
            else if (v1.Major == v2.Major && v1.Minor < v2.Minor)
            {
                return true;
            }
            else if (v1.Major == v2.Major && v1.Minor == v2.Minor && v1.Patch < v2.Patch)
            {
                return true;
            }
            else if (v1.Major == v2.Major && v1.Minor == v2.Minor && v1.Patch == v2.Patch && v1.Build < v2.Build)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Перегрузка оператора "=="
        /// </summary>
        public static bool operator ==(ApplicationVersion v1, ApplicationVersion v2)
        {
            if (ReferenceEquals(v1, v2))
            {
                return true;
            }

            // ReferenceEquals is used instead of == to avoid recursing into this operator; when
            // exactly one side is null the result is false rather than an exception.
            if (ReferenceEquals(v1, null) || ReferenceEquals(v2, null))
            {
                return false;
            }

            return v1.Major == v2.Major && v1.Minor == v2.Minor && v1.Patch == v2.Patch && v1.Build == v2.Build;
        }

        /// <summary>
        /// Перегрузка оператора "!="
        /// </summary>
        public static bool operator !=(ApplicationVersion v1, ApplicationVersion v2)
        {
            return !(v1 == v2);
        }

        /// <summary>
        /// Возвращает информацию о версии в виде стриги
        /// </summary>
        public string GetVersion()
        {
            return string.Format("{0}.{1}.{2}.{3}", Major, Minor, Patch, Build);
        }
    }
}
