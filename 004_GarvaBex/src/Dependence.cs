using System;
using System.Linq;


namespace GarvaBex
{
    public class Dependence : Object
    {
        public String DependsOnID = String.Empty; //ID поля, от которого зависит отображение данного поля
        public String What = String.Empty;        //Что изменяем

        public String ImportantValue = String.Empty;  //Значение поля, к которому привязана зависимость

        public String WhatChange = String.Empty;  //Что изменяется в данном поле

        public String NewValue = String.Empty;    //На что меняем значение

        public FCtabItem DependsOnTabItem;

        public Dependence()
        {
        }

        /// <summary>
        /// Expects exactly five comma-separated parts: DependsOnID, What, ImportantValue,
        /// WhatChange, NewValue. Any other count, including a value that itself contains a comma,
        /// leaves every field empty.
        /// </summary>
        public Dependence(String dependence)
        {
            String[] mas = dependence.Split(',');
            if (mas.Count() == 5)
            {
                DependsOnID = mas[0];
                What = mas[1];
                ImportantValue = mas[2];
                WhatChange = mas[3];
                NewValue = mas[4];
                return;
            }
            else
            {
                DependsOnID = String.Empty;
                What = String.Empty;
                ImportantValue = String.Empty;
                WhatChange = String.Empty;
                NewValue = String.Empty;
            }

        }

        
    }
}
