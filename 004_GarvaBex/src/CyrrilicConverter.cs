using System.Collections.Generic;
using System.Text;

namespace GarvaBex
{
    /// <summary>
    /// Транслитерация кириллицы латиницей: имена геозон хранятся по байту на символ
    /// </summary>
    public static class CyrrilicConverter
    {
        static readonly Dictionary<char, string> table = new Dictionary<char, string>
        {
            {'а',"a"},{'б',"b"},{'в',"v"},{'г',"g"},{'д',"d"},{'е',"e"},{'ё',"e"},{'ж',"zh"},{'з',"z"},{'и',"i"},{'й',"y"},
            {'к',"k"},{'л',"l"},{'м',"m"},{'н',"n"},{'о',"o"},{'п',"p"},{'р',"r"},{'с',"s"},{'т',"t"},{'у',"u"},{'ф',"f"},
            {'х',"kh"},{'ц',"ts"},{'ч',"ch"},{'ш',"sh"},{'щ',"shch"},{'ъ',""},{'ы',"y"},{'ь',""},{'э',"e"},{'ю',"yu"},{'я',"ya"}
        };

        public static string ConvertToLatin(string text)
        {
            var result = new StringBuilder();
            foreach (char c in text)
            {
                string latin;
                if (table.TryGetValue(char.ToLower(c), out latin))
                    result.Append(char.IsUpper(c) && latin.Length > 0 ? char.ToUpper(latin[0]) + latin.Substring(1) : latin);
                else
                    result.Append(c);
            }
            return result.ToString();
        }
    }
}
