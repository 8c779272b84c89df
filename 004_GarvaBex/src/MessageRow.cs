/*
 * Holds one message row as four text fields plus its text and background colours; the constructor
 * only copies its six arguments into public, mutable fields.
 */
using System.Drawing;

namespace GarvaBex {
    internal class MessageRow {
        public string Datetime;
        public string Task;
        public string Type;
        public string Message;
        public Color TextColor;
        public Color BackColor;
        
        public MessageRow(string datetime, string task, string type, string msg, Color textColor, Color backColor) {
            Datetime = datetime;
            Task = task;
            Type = type;
            Message = msg;
            TextColor = textColor;
            BackColor = backColor;
        }
    }
}
