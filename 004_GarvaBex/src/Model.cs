using System.Collections.Generic;

namespace GarvaBex
{
	public class Model
	{
        public string Name;
        public CANType CANType;
        
        //вдруг у кого-то из моделей есть дополнительные параметры, которых нет в обобщённом списке
        public List<CANParameter> SubItems= new List<CANParameter>();

        //помечает, подходит ли модель данному устройству
        public bool Suitable;

        /// <summary>
        /// Suitable defaults to true; pass false to mark a model that does not fit the device.
        /// </summary>
        public Model(string name, CANType canType, bool suitable = true)
        {
            CANType = canType;
            this.Name = name;
            Suitable = suitable;
        }
        /// <summary>
        /// Formatting a model shows only its name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

    }
}
