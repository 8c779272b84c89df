/*
 * Describes a mobile network by APN, login and password, and keeps a static list of known
 * networks, each with a text id. IsValid checks settings the user entered against one entry.
 */
using System.Collections.Generic;

namespace GarvaBex
{
    public class MobileOperator
    {
        public string Id;
        public string Apn;
        public string Login;
        public string Password;

        public MobileOperator(string id, string apn, string login, string pass)
        {
            Id = id;
            Apn = apn;
            Login = login;
            Password = pass;
        }
        /// <summary>
        /// Id stays null for entries built this way.
        /// </summary>
        public MobileOperator(string apn, string login, string pass)
        {
            Apn = apn;
            Login = login;
            Password = pass;
        }

        /// <summary>
        /// All three comparisons ignore case, the password included. Empty login and password match
        /// only empty input, and a null argument that is reached throws NullReferenceException.
        /// </summary>
        public bool IsValid(string userApn, string userLogin, string userPass)
        {
            return
                (userApn.Equals(Apn, System.StringComparison.OrdinalIgnoreCase)
                && userLogin.Equals(Login, System.StringComparison.OrdinalIgnoreCase)
                && userPass.Equals(Password, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// This list is static and mutable, shared by every caller, with ids "1" to "5" in order.
        /// </summary>
        public static List<MobileOperator> Operators = new List<MobileOperator>
        {
            new MobileOperator("1", "internet.beeline.ru", "beeline", "beeline"),
            new MobileOperator("2", "internet", string.Empty, string.Empty),
            new MobileOperator("3", "internet.mts.ru", "mts", "mts"),
            new MobileOperator("4", "internet.tele2.ru", string.Empty, string.Empty),
            new MobileOperator("5", "era", string.Empty, string.Empty)
        };
    }
}
