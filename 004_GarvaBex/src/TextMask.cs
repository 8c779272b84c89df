/*
 * Checks and filters characters against a mask made of tokens separated by '|', such as
 * "0-9|a-z|-". SymbolSuitsMask is the core test: a character passes if any token accepts it.
 * TextSuitsMask requires every character of a text to pass, and FilterText keeps only the passing
 * ones. An empty or null mask accepts every character, and ContainsHex reports whether the exact
 * token "hex" is present.
 */
using System;
using System.Linq;
using System.Text;
using VelteVik;

 namespace GarvaBex
{
    public class TextMask
    {
        /// <summary>
        /// The raw mask is split on '|' again on each check, so tokens must match exactly and
        /// case-sensitively, and a token not listed in SymbolSuitsMask accepts nothing.
        /// </summary>
        private string mask = string.Empty;

        public TextMask(String maskFromFile)
        {
            mask = maskFromFile;
        }

        /// <summary>
        /// Accepts only ASCII letters, where 65–90 are 'A'–'Z' and 97–122 are 'a'–'z', so letters
        /// of other alphabets, such as Cyrillic, return false. Any exception is logged to the main
        /// form and counts as no match.
        /// </summary>
        static bool IsEnglish(char symbol)
        {
            try
            {
                if ((symbol >= 65) && (symbol <= 90))
                {
                    return true;
                }
                if ((symbol >= 97) && (symbol <= 122))
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                mainForm.AddToLog("При проверке маски у текстового поля произошла ошибка: " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Used by the "alg" token to reject square brackets, curly braces and the backslash, which
        /// Char.IsPunctuation would otherwise let through; every other character passes.
        /// </summary>
        static bool ProperSymbol(char symbol) 
        {
            switch (symbol)
            {
                case '[':
                    return false;
                case  '\\':
                    return false;
                case ']':
                    return false;
                case '{':
                    return false;
                case '}':
                    return false;
            }
            return true;
           
        }

        /// <summary>
        /// Returns at the first token that accepts the character, so token order never changes the
        /// result. Example: with mask "hex", 'B' passes but 'b' fails, because only uppercase A–F
        /// are checked.
        /// </summary>
        public bool SymbolSuitsMask(char symbol)
        {
            if (String.IsNullOrEmpty(mask))
            {
                return true;
            }
            foreach (string masksymbol in mask.Split('|'))
            {
                switch (masksymbol)
                {
                    // Char.IsDigit also accepts decimal digits from other scripts, not only
                    // '0'–'9'.
                    case "0-9":
                        if (Char.IsDigit(symbol))
                        {
                            return true;
                        }
                        break;
                    case "a-z":
                        if (IsEnglish(symbol))
                        {
                            return true;
                        }
                        break;
                    // Accepts digits plus uppercase A–Z except 73, 79 and 81, which are 'I', 'O'
                    // and 'Q'; lowercase letters are rejected.
                    case "vin":
                        if (Char.IsDigit(symbol) || ((symbol >= 65) && (symbol <= 90)
                                                                                     && (symbol != 73)
                                                                                    && (symbol != 79)
                                                                                     && (symbol != 81)))
                        {
                            return true;
                        }
                        break;
                    case "url":
                        // Codes 46, 45, 95, 47 and 126 are '.', '-', '_', '/' and '~'.
                        if (Char.IsDigit(symbol) || IsEnglish(symbol) || (symbol == 46) || (symbol == 45) || (symbol == 95) || (symbol == 47) || (symbol == 126))
                        {
                            return true;
                        }
                        break;
                    case "hex":
                        if (Char.IsDigit(symbol) || ((symbol >= 65) && (symbol <= 70)))
                        {   
                            return true;
                        }
                        break;
                    case "space":
                        if (Char.IsWhiteSpace(symbol))
                        {
                            return true;
                        }
                        break;
                    case "alg":
                        // '<' (60) and '>' (62) are added explicitly because .NET classes them as
                        // math symbols, not punctuation.
                        if (Char.IsPunctuation(symbol) || (symbol == 60) || (symbol == 62))
                        {
                            if (ProperSymbol(symbol))
                                return true;
                        }
                        break;
                    case "UnlockKey":
                        // Accepts digits, hex letters in both cases, ':' (58), '=' (61) and the
                        // uppercase letters I, M, E, K and Y.
                        if (Char.IsDigit(symbol) || ((symbol >= 65) && (symbol <= 70)) || ((symbol >= 97) && (symbol <= 102))
                            || (symbol == 58) || (symbol == 61) || (symbol == 'I') || (symbol == 'M') || (symbol == 'E')
                            || (symbol == 'K') || (symbol == 'Y'))
                        {
                            return true;
                        } 
                        break;
                    // Each single-character token matches only that same character; '|' cannot be
                    // one because it is the separator.
                    case "!":
                    case "\"":
                    case "#":
                    case "$":
                    case "%":
                    case "&":
                    case "'":
                    case "(":
                    case ")":
                    case "*":
                    case "+":
                    case ",":
                    case "-":
                    case ".":
                    case "/":
                    case ":":
                    case ";":
                    case "<":
                    case "=":
                    case ">":
                    case "?":
                    case "@":
                    case "_":
                    case "№":
                        if (symbol.ToString() == masksymbol)
                        {
                            return true;
                        }
                        break;
                    
                }
            }
            return false;
        }

        /// <summary>
        /// Example: with mask "0-9|-", "12a-3" becomes "12-3". An empty text gives an empty result.
        /// </summary>
        public string FilterText(String text)
        {
            StringBuilder result = new StringBuilder();
            int length = text.Length;
            for (int i = 0; i < length; i++)
            {
               if (SymbolSuitsMask(text[i]))
                {
                    result.Append(text[i]);
                }
            }
            return result.ToString();
            
        }

        /// <summary>
        /// Only a token equal to "hex" counts, so "HEX" or "hex " with a trailing space does not.
        /// </summary>
        public bool ContainsHex()
        {
            foreach (string masksymbol in mask.Split('|'))
            {
                if (masksymbol == "hex")
                {
                    return true;
                }
            }
            return false;
        }

	    /// <summary>
	    /// Stops at the first rejected character; an empty text returns true.
	    /// </summary>
	    public bool TextSuitsMask(string text)
        {
            int length = text.Length;
            for (int i = 0; i < length; i++)
            {
                char symbol = text[i];
                if (!SymbolSuitsMask(symbol))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
