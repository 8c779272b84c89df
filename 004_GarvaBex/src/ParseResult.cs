/*
 * Parse outcomes, where Success is 0 and failures follow it.
 */
using System.Windows.Forms;

namespace GarvaBex
{
    public enum ParseResult { Success, MissingFile, ParsingError }

}
