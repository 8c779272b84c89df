/*
 * Holds one parameter entry: its id string, number, value object, type, name and length.
 */
using VelteVik;
using System;

namespace GarvaBex
{
    public class UniqueParam
    {
        public String Id = String.Empty;
        public Int32 Number;
        public VarIdClass SumValue = new VarIdClass();
        public String Type = String.Empty;
        public String Name = String.Empty;

        /// <summary>
        /// Parses Id with Convert.ToInt32, so sorting by this property needs Id to hold a whole
        /// number.
        /// </summary>
        public int IdForSort
        {
            get  
            {
                return Convert.ToInt32(Id);
            }

        }



        public Int32 Length;

        public UniqueParam(String Id, Int32 Number, VarIdClass Value)
        {
            this.Id = Id;
            this.Number = Number;
            this.SumValue = Value;
        }

    }
}
