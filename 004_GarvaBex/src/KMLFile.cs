using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using GMap.NET;
using System.Windows.Forms;
using GMap.NET.WindowsForms.Markers;
using System.Globalization;

namespace GarvaBex
{
    /// <summary>
    /// Класс для работы с KML-файлом КПЗ в режиме конвертации
    /// </summary>
    internal class KMLFile
    {
        // Культура для парсинга значения координат
        private static readonly CultureInfo USculture = CultureInfo.GetCultureInfo("en-US");
        // Путь до файла-источника
        private string FilePath;

        public KMLFile(string path)
        {
            FilePath = path;
        }

        /// <summary>
        /// Заполнение списка КПЗ 
        /// </summary>
        public List<Shape> FillListFromKML()
        {
            // Shapes are also added to GeofenceHelper overlays as they are parsed. A result cut
            // short by an error has therefore already been drawn.
            var Shapes = new List<Shape>();
            // count sums created points, with a polygon adding all its vertices. areaNum counts
            // shapes actually added and supplies their numbers.
            int count = 0;
            int areaNum = 0;  
            bool err = false;
            using (XmlReader xml = XmlReader.Create(FilePath))
            {
                try
                {
                    // ReadOuterXml in ParsePlacemark leaves the reader on the node after the
                    // element. If that node is the next Placemark, calling Read would skip it,
                    // hence the check before Read. The loop stops on the first parse error or once
                    // count passes MaxGeofencesCount.
                    while (((xml.NodeType == XmlNodeType.Element && xml.Name == "Placemark") || xml.Read())
                        && !err && count <= GeofenceHelper.MaxGeofencesCount)
                    {
                        if (xml.NodeType == XmlNodeType.Element)
                        {
                            if (xml.Name == "Placemark")
                            {
                                ParsePlacemark(xml, ref count, ref areaNum, ref Shapes, ref err);
                            }
                        }
                    }
                }
                catch (XmlException exc)
                {
                    // Only malformed XML is caught here; shapes parsed before the fault are kept
                    // and returned.
                    MessageBox.Show("Выбранный файл не является валидным KML файлом.",
                        "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    mainForm.AddToLog("Проблема с открытым файлом: " + exc.Message);
                    return Shapes;
                }
            }
            // err covers a missing or non-integer width and unparsable coordinates. Everything
            // parsed before the bad placemark is still returned.
            if (err)
            {
                MessageBox.Show("Проверьте характеристики геозон в KML файле и исправьте ошибки",
                       "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                mainForm.AddToLog("Возникла ошибка при преобразовании строки в Double.");
            }
            return Shapes;
        }

        /// <summary>
        /// Метод парсинга тэга Placemark
        /// </summary>
        /// <param name="xml">xml-ридер</param>
        /// <param name="count">Счетчик общего количества создаваемых объектов - точек</param>
        /// <param name="areaNum">Счетчик итогового количества геозон в Shapes</param>
        /// <param name="Shapes">Список геозон</param>
        /// <param name="err">Флаг ошибки при преобразовании</param>
        private void ParsePlacemark(XmlReader xml, ref int count, ref int areaNum, ref List<Shape> Shapes, ref bool err)
        {
            var document = new XmlDocument();
            // The placemark is copied into its own document so XPath can be used on it; this also
            // moves the shared reader past it.
            document.LoadXml(xml.ReadOuterXml());
            var placemark = document.SelectSingleNode(Tag("Placemark"));
            if(placemark.SelectSingleNode(Tag("Point")) != null)
            {
                ParsePoint(placemark, ref Shapes, ref areaNum, ref count, ref err);
            }
            else if (placemark.SelectSingleNode(Tag("Polygon")) != null)
            {
                ParsePolygon(placemark, ref Shapes, ref areaNum, ref count, ref err);
            }
            // Checked after each placemark. The outer loop stops once the limit is passed, so this
            // message appears at most once.
            if(count > GeofenceHelper.MaxGeofencesCount)
            {
                MessageBox.Show($"Превышен лимит в {GeofenceHelper.MaxGeofencesCount} геозон. " + 
                    $"Было импортировано {areaNum} первых геозон.", "Внимание!", 
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Метод парсинга тэга точки
        /// </summary>
        private void ParsePoint(XmlNode n, ref List<Shape> Shapes, ref int areaNum, ref int count, ref bool err)
        {
            string GeofenceName = "";
            string GeofenceCoord = "";
            int GeofenceRad = -99999;
            double Lon = -99999; 
            double Lat = -99999;
            GeofenceName = CyrrilicConverter.ConvertToLatin(n.SelectSingleNode(Tag("name")).InnerText);
            // The width attribute of description is the radius, and 0 marks a demo point. A
            // missing or non-integer value sets err.
            if(!Int32.TryParse(n.SelectSingleNode(Tag("description"))?.Attributes?["width"]?.Value, 
                out GeofenceRad))
            {    // преобразуем строку в int, при неудаче, выкидываем пользоателя
                err = true;
                return;
            }
            GeofenceCoord = n.SelectSingleNode(Tag("Point")).SelectSingleNode(Tag("coordinates")).InnerText;
            // "37.6,55.7,120" has its first and last commas in different places, so the altitude
            // is cut, leaving "37.6,55.7". A pair with one comma is left as it is.
            int lastPt = GeofenceCoord.LastIndexOf(',');
            if (lastPt != GeofenceCoord.IndexOf(','))   // если в строке присутствует высота
                GeofenceCoord = GeofenceCoord.Substring(0, lastPt); // убираем ее

            // GetCoordinates fills its first out argument from the second field and its second
            // from the first.
            if (!GetCoordinates(GeofenceCoord, out Lon, out Lat))  // преобразуем координаты
            {    // если не удалось преобразовать, выкидываем
                err = true;
                return;
            }
            // count is raised before the limit check and areaNum only after it, so a rejected
            // point is counted but gets no number.
            count += 1;
            if (count > GeofenceHelper.MaxGeofencesCount)
            {   // если добавляем больше допустимого числа геозон - выходим
                return;
            }
            areaNum++;  // только после проверки добавим счетчик значимых КПЗ
            if (GeofenceHelper.IsRadValid(GeofenceRad)) // если валидный размер геозоны - круг
            {
                var circle = new Circle(areaNum, Lon, Lat, GeofenceName, GeofenceRad, System.Drawing.Color.Green, 0);
                Shapes.Add(circle);
                GeofenceHelper.CircleOverlay.Markers.Add(circle.CreateGmapCircle());
            }
            if (GeofenceRad == 0)
            {   // для автопоинта и демо-точки
                var point = new DemoPoint(areaNum, Lon, Lat, GeofenceName, 0);
                Shapes.Add(point);
                GeofenceHelper.MarkerOverlay.Markers.Add(point.CreateGoogleMarker(GeofenceName, GMarkerGoogleType.red_dot));
            }
        }

        /// <summary>
        /// Метод парсинга тэга полигона
        /// </summary>
        private void ParsePolygon(XmlNode n, ref List<Shape> Shapes, ref int areaNum, ref int count, ref bool err)
        {
            string GeofenceName = "";
            string[] Points;
            GeofenceName = CyrrilicConverter.ConvertToLatin(n.SelectSingleNode(Tag("name")).InnerText);
            Points = n.SelectSingleNode(Tag("Polygon")).
                SelectSingleNode(Tag("outerBoundaryIs")).
                SelectSingleNode(Tag("LinearRing")).
                SelectSingleNode(Tag("coordinates")).
                InnerText.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);   // Разбиваем многострочный текст на отдельные строки
            var pnts = ParsePolygonPoints(Points, ref err);
            if (err)
            {
                return;
            }
            // The limit is counted in vertices. A 10-point polygon uses 10 of MaxGeofencesCount,
            // and a polygon that would cross the limit is dropped whole.
            count += pnts.Count;    // увеличиваем счетчик на число точек в текущем полигоне
            if (count > GeofenceHelper.MaxGeofencesCount)
            {   // если добавляем больше допустимого числа геозон - выходим
                return;
            }
            areaNum++;  // только после проверки добавим счетчик значимых геозон
            // The polygon receives a copy, so clearing pnts afterwards leaves it intact.
            var polygon = new Polygon(areaNum, GeofenceName, new List<PointLatLng>(pnts), System.Drawing.Color.Black, 0);
            Shapes.Add(polygon);
            pnts.Clear();
            GeofenceHelper.PolygonOverlay.Polygons.Add(polygon.GPolygon);
        }

        /// <summary>
        /// Метод парсинга полигональных КПЗ
        /// </summary>
        /// <param name="coordinates">Строки с парами координат</param>
        /// <param name="err">Флаг ошибки парсинга</param>
        private List<PointLatLng> ParsePolygonPoints(string[] coordinates, ref bool err)
        {
            var Pts = new List<PointLatLng>();
            double Lon = -99999;
            double Lat = -99999;
            for (int i = 0; i < coordinates.Length; i++)    // разбираем построчно пары координат
            {
                // Same altitude stripping as for a point. A tuple with no comma fails in
                // GetCoordinates and marks the whole polygon as an error.
                int lastPt = coordinates[i].LastIndexOf(',');
                if (lastPt != coordinates[i].IndexOf(','))  // если в строке присутствует высота
                    coordinates[i] = coordinates[i].Substring(0, lastPt); // убираем ее

                if (!GetCoordinates(coordinates[i], out Lon, out Lat))
                {   // если не удалось преобразовать, выкидываем
                    err = true; 
                    return null;
                }
                Pts.Add(new PointLatLng(Lon, Lat));
            }
            return Pts;
        }

        /// <summary>
        /// разбор пары координат из KML файла
        /// </summary>
        /// <param name="pair"></param>
        /// <param name="lat"></param>
        /// <param name="lon"></param>
        /// <returns></returns>
        private bool GetCoordinates(string pair, out double lat, out double lon)
        {
            // KML orders a tuple as longitude, latitude, altitude, so pnt[1] is latitude. The
            // fixed "." separator makes parsing independent of the machine culture. A tuple
            // without a comma, or with non-numeric text, returns false with both values set to
            // -181.
            string[] pnt = pair.Split(',');
            var nInfo = new NumberFormatInfo
            {
                NegativeSign = "-",
                NumberDecimalSeparator = ".",
            };
            try
            {
                lat = Double.Parse(pnt[1], nInfo);
                lon = Double.Parse(pnt[0], nInfo);
            }
            catch
            {
                lat = -181;
                lon = -181;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Метод сохранения КПЗ картографии в KML-файл
        /// </summary>
        /// <param name="shapes">Список КПЗ</param>
        public void SaveGeofencesToKML(List<Shape> shapes)
        {
            var xmlDocument = new XmlDocument();
            XmlNode declaration = xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmlDocument.AppendChild(declaration);
            // The root carries no namespace. The reader matches tags by local name, so a file
            // written here reads back.
            XmlNode kml = xmlDocument.CreateElement("kml");
            xmlDocument.AppendChild(kml);
            XmlNode document = xmlDocument.CreateElement("Document");
            kml.AppendChild(document);

            // Demo points are not exported, so they are lost on a save and reload.
            foreach (Shape s in shapes)
            {
                if (s.GeofenceType != GeofenceType.DEMO_POINT)
                {
                    // Создаем два узла Placemark и Name
                    XmlNode placemark = xmlDocument.CreateElement("Placemark");
                    document.AppendChild(placemark);
                    XmlNode name = xmlDocument.CreateElement("name");
                    XmlNode description = xmlDocument.CreateElement("description");
                    FillPlacemark(xmlDocument, name, description, placemark, s);
                    // Other shape types get a Placemark holding only its name, since description
                    // is attached only by FillCircle and FillPolygon.
                    switch (s.GeofenceType)
                    {
                        case GeofenceType.CIRCLE:
                            FillCircle(xmlDocument, placemark, description, s);
                            break;
                        case GeofenceType.POLYGON:
                            FillPolygon(xmlDocument, placemark, description, s);
                            break;
                    }
                }
            }
            xmlDocument.Save(FilePath);
            MessageBox.Show("Эскпорт выполенен успешно!", "Успех!", 
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Заполнение полей метки КПЗ
        /// </summary>
        /// <param name="xmlDocument">XML-объект</param>
        /// <param name="name">Название геозоны</param>
        /// <param name="description">Описание геозоны</param>
        /// <param name="placemark">Метка геозоны</param>
        /// <param name="s">Объект геозоны</param>
        private void FillPlacemark(XmlDocument xmlDocument, XmlNode name, XmlNode description, XmlNode placemark, Shape s)
        {
            name.InnerText = s.Name;
            placemark.AppendChild(name);
            // Constant zero attributes are written on every description; the reader takes only
            // width.
            XmlAttribute addr = xmlDocument.CreateAttribute("addr");
            addr.Value = "0";
            description.Attributes.Append(addr);
            XmlAttribute ride_begin = xmlDocument.CreateAttribute("ride_begin");
            ride_begin.Value = "0";
            description.Attributes.Append(ride_begin);
            XmlAttribute ride_end = xmlDocument.CreateAttribute("ride_end");
            ride_end.Value = "0";
            description.Attributes.Append(ride_end);
        }

        /// <summary>
        /// Заполнение метки КПЗ по кругу
        /// </summary>
        /// <param name="xmlDocument">XML-объект</param>
        /// <param name="placemark">Метка геозоны</param>
        /// <param name="description">Описание геозоны</param>
        /// <param name="s">Объект геозоны</param>
        private void FillCircle(XmlDocument xmlDocument, XmlNode placemark, XmlNode description, Shape s)
        {
            XmlNode coordinates = xmlDocument.CreateElement("coordinates");
            XmlAttribute width = xmlDocument.CreateAttribute("width");
            // Written as the width attribute that ParsePoint reads back as the radius.
            width.Value = ((Circle)s).Radius.ToString();
            description.Attributes.Append(width);
            placemark.AppendChild(description);
            XmlNode point = xmlDocument.CreateElement("Point");
            placemark.AppendChild(point);
            coordinates.InnerText = GetCoordinatesString(s);
            point.AppendChild(coordinates);
        }

        /// <summary>
        /// Заполнение метки КПЗ по многоугольнику
        /// </summary>
        /// <param name="xmlDocument">XML-объект</param>
        /// <param name="placemark">Метка геозоны</param>
        /// <param name="description">Описание геозоны</param>
        /// <param name="s">Объект геозоны</param>
        private void FillPolygon(XmlDocument xmlDocument, XmlNode placemark, XmlNode description, Shape s)
        {
            XmlNode coordinates = xmlDocument.CreateElement("coordinates");
            placemark.AppendChild(description);
            XmlNode style = xmlDocument.CreateElement("Style");
            placemark.AppendChild(style);
            XmlNode lineStyle = xmlDocument.CreateElement("PolyStyle");
            style.AppendChild(lineStyle);
            XmlNode color = xmlDocument.CreateElement("color");
            // KML colors are hex in aabbggrr order.
            const string polyStyleColor = "ff00ff00";
            color.InnerText = polyStyleColor;
            lineStyle.AppendChild(color);
            XmlNode polygon = xmlDocument.CreateElement("Polygon");
            placemark.AppendChild(polygon);
            XmlNode outerBoundaryIs = xmlDocument.CreateElement("outerBoundaryIs");
            polygon.AppendChild(outerBoundaryIs);
            XmlNode linearRing = xmlDocument.CreateElement("LinearRing");
            outerBoundaryIs.AppendChild(linearRing);
            coordinates.InnerText = GetCoordinatesString(s);
            linearRing.AppendChild(coordinates);
        }


        /// <summary>
        /// Формирование тэга координат геозоны с учетом типа
        /// </summary>
        private string GetCoordinatesString(Shape s)
        {
            if (s.GeofenceType == GeofenceType.CIRCLE)
            {   // если это круг - формируем долгота + широта + высота
                // Longitude comes first, with zero altitude, e.g. "37.6,55.7,0".
                return DoubleToStringWithDot(s.Lon) + "," + DoubleToStringWithDot(s.Lat) + ",0";
            }
            else
            {   // если это полигон - складываем в строку пары долгота + широта + высота
                StringBuilder sb = new StringBuilder();
                foreach (PointLatLng pnt in ((Polygon)s).Points)
                {
                    sb.Append(DoubleToStringWithDot(pnt.Lng));
                    sb.Append(",");
                    sb.Append(DoubleToStringWithDot(pnt.Lat));
                    sb.Append(",0 ");
                }
                // Each tuple ends in a space, e.g. "37.6,55.7,0 37.7,55.8,0 " before trimming. At
                // least one point is required; with none, Substring gets -1 and throws.
                return sb.ToString().Substring(0, sb.Length - 1);   // возвращаем строку с удаленным последним пробелом
            }
        }

        /// <summary>
        /// Метод преобразования вещественного числа в строку с разделителем в виде точки
        /// </summary>
        private string DoubleToStringWithDot(double val)
        {
            // en-US always writes "." as the decimal separator whatever the machine culture. This
            // matches the fixed "." that GetCoordinates parses with, so an exported file reads
            // back.
            return val.ToString(USculture);
        }

        /// <summary>
        /// Выражение XPath для тэга без учета пространства имен
        /// </summary>
        private static string Tag(string name)
        {
            // A default namespace on the kml element would stop plain element names from matching;
            // local-name() ignores namespaces. The name is inserted unescaped, so it must not
            // contain a single quote.
            return "*[local-name()='" + name + "']";
        }
    }
}
