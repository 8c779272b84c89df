/*
 * Checks whether a parameter ID string is one of a fixed set of thirty values. It returns the
 * result as a boolean and performs no parsing or other lookup.
 */
using ObvaTro;

namespace GarvaBex
{
    /// <summary>
    /// Парсер параметров "Алгоритмикс"
    /// </summary>
    public class Algorithmix
    {
        /// <summary>
        /// Определяет, является ли параметр "Выходным параметром алгоритмов 1...10"
        /// </summary>
        /// <param name="id">ID параметра</param>
        public static bool IsActionParam(string id)
        {
            // The comparison is an exact string match, so "0641" or " 641" does not match, and a
            // null id yields false. The thirty IDs form ten triples starting at 641, 650, …, 722
            // (step 9), each being base, base+2 and base+4.
            if (id == "641" || id == "643" || id == "645" ||
                    id == "650" || id == "652" || id == "654" ||
                    id == "659" || id == "661" || id == "663" ||
                    id == "668" || id == "670" || id == "672" ||
                    id == "677" || id == "679" || id == "681" ||
                    id == "686" || id == "688" || id == "690" ||
                    id == "695" || id == "697" || id == "699" ||
                    id == "704" || id == "706" || id == "708" ||
                    id == "713" || id == "715" || id == "717" ||
                    id == "722" || id == "724" || id == "726")
            {
                return true;
            }

            return false;
        }
    }
}
