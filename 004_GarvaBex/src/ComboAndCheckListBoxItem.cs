using System;
using System.Collections.Generic;
using System.Xml;

namespace GarvaBex
{
	/// <summary>
	/// A list entry read from an XML node, or built from a geofence or driving style profile.
	/// </summary>
	public class ComboAndCheckListBoxItem
	{
		#region Constructors

		/// <summary>
		/// Attributes with empty values are skipped, so their defaults stay. Unknown names are
		/// ignored. A non-numeric byte_count throws here.
		/// </summary>
		public ComboAndCheckListBoxItem(XmlNode node)
		{
			for(var i=0; i <node.Attributes.Count; i++)
			{
				if(!string.IsNullOrEmpty(node.Attributes[i].Value))
				{
					switch(node.Attributes[i].Name)
					{
						case "ru_name":
							RuText=node.Attributes[i].Value;
							break;
						case "en_name":
							EnText=node.Attributes[i].Value;
							break;
						case "val":
							Id=node.Attributes[i].Value;
							break;
						case "dependents":
							Dependents=node.Attributes[i].Value;
							break;
						case "dependsOn":
							ParseDependsOn(node.Attributes[i].Value);
							break;
						case "hw_ver_except":
							HWversionExcept=node.Attributes[i].Value;
							break;
						case "ver":
							SW=new SWVersion(node.Attributes[i].Value);
							break;
						case "byte_count":
							ByteCount=Convert.ToInt32(node.Attributes[i].Value);
							break;
					}
				}
			}
		}
		public ComboAndCheckListBoxItem(KeyValuePair<int, Shape> geofence, string varId, bool isEvent)
		{
			RuText = EnText = geofence.Value.Name;
			Id = geofence.Key.ToString();
            int varNumber = isEvent ? 69 : 77;
			// Uses the same semicolon-separated format as the dependsOn attribute. With isEvent it
			// uses values 69 and 70, otherwise 77 and 78.
			ParseDependsOn($"{varId},SelectedValue,{varNumber},Visible,true;{varId},SelectedValue,{varNumber+1},Visible,true");
			if (geofence.Value.GeofenceType == GeofenceType.POLYGON)
			{
				SW = new SWVersion("1.68b01");
			}
			else
			{
				SW = new SWVersion("1.67b05");
			}
            // Stays -1 for items built from XML or a profile.
            GeofenceId = geofence.Value.Id;
		}
        public ComboAndCheckListBoxItem(DrivingStyleProfile profile)
        {
            RuText = EnText = profile.Name;
            Id = profile.Id.ToString();
            SW = new SWVersion("1.67b44");
        }
        #endregion


        #region public members
        /// <summary>
        /// Русское описание
        /// </summary>
        public string RuText { get; set; } = string.Empty;
		/// <summary>
		/// Английское описание
		/// </summary>
		public string EnText { get; set; } = string.Empty;	
		/// <summary>
		/// Id(параметр "val" записи в arinc_var.xml)
		/// </summary>
		public string Id { get; set; } = string.Empty;
		/// <summary>
		/// Id записей, для которых данный поля могут не отображаться. Разделенный точкой с запятой список
		/// </summary>
		public string HWversionExcept=string.Empty;
		/// <summary>
		/// Версия ПО, с которой значение впервые появилось в списке
		/// </summary>
		public SWVersion SW=new SWVersion();
		/// <summary>
		/// Заполняется для параметров, у которых число возможных значений в ComboBox зависит от
		/// значения другого параметра(из массива, на список в arinc_var.xml)
		/// </summary>
		public string Dependents { get; set; } = string.Empty;
		/// <summary>
		/// Each parse appends to this list and never clears it.
		/// </summary>
		public List<Dependence> ParcedDominantDependences=new List<Dependence>();
		public bool Checked;
		public bool Visible=true;
        public int GeofenceId = -1;
		/// <summary>
		/// Число байт для хранения
		/// </summary>
		public int ByteCount;
        #endregion


        #region Private members
        /// <summary>
        /// Entries without a DependsOnID are dropped. An exception is only logged, so entries
        /// parsed before the failing one are kept.
        /// </summary>
        private void ParseDependsOn(string dependsOn)
		{
			try
			{
				if(string.IsNullOrEmpty(dependsOn)) return;
				var dependences=dependsOn.Split(';');
                foreach (var t in dependences)
                {
                    var d = new Dependence(t);
                    if (!string.IsNullOrEmpty(d.DependsOnID))
                        ParcedDominantDependences.Add(d);
                }
            }
			catch (Exception e)
			{
				mainForm.AddToLog(e.ToString());
			}
			
		}
        #endregion
    }
}
