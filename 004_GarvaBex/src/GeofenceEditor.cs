using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using GMap.NET;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;

namespace GarvaBex
{
    /// <summary>
    /// Редактор геозон: список геозон, добавление окружностей и демо-точек по координатам, многоугольников по вершинам,
    /// изменение, удаление, импорт и экспорт KML. Карта - элемент "GMap" со статическими слоями GeofenceHelper.
    /// Изменения возвращаются через GeofenceList и переносятся в таблицу геозон после закрытия (GeofenceHelper)
    /// </summary>
    public class GeofenceEditor : Form
    {
        private readonly ListBox shapesList = new ListBox();
        private readonly TextBox shapeName = new TextBox();
        private readonly NumericUpDown speed = new NumericUpDown();
        private readonly TextBox vertices = new TextBox();
        private readonly Label pointsCount = new Label { AutoSize = true };

        public List<Shape> GeofenceList { get; set; } = new List<Shape>();

        public GeofenceEditor()
        {
            Text = "Редактор геозон";
            MinimizeBox = false;

            var map = new GMapControl { Name = "GMap", Dock = DockStyle.Fill };
            var panel = new FlowLayoutPanel { Dock = DockStyle.Left, Width = 300, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            shapesList.Size = new Size(280, 150);
            shapesList.SelectedIndexChanged += (s, e) => ShowSelected();
            shapeName.Width = 280;
            shapeName.MaxLength = 30;
            shapeName.Text = "Геозона";
            speed.Maximum = 255;
            vertices.Multiline = true;
            vertices.ScrollBars = ScrollBars.Vertical;
            vertices.Size = new Size(280, 80);
            panel.Controls.AddRange(new Control[]
            {
                pointsCount, shapesList, new Label { Text = "Название", AutoSize = true }, shapeName,
                new Label { Text = "Ограничение скорости, км/ч", AutoSize = true }, speed,
                NewButton("Добавить окружность", (s, e) => AddShape(true)),
                NewButton("Добавить демо-точку", (s, e) => AddShape(false)),
                new Label { Text = "Вершины многоугольника: \"широта, долгота\" по строке", AutoSize = true }, vertices,
                NewButton("Добавить многоугольник", (s, e) => AddPolygon(null)),
                NewButton("Изменить", Edit_Click),
                NewButton("Удалить", Remove_Click),
                NewButton("Импорт KML", Import_Click),
                NewButton("Экспорт KML", Export_Click)
            });

            Controls.Add(map);
            Controls.Add(panel);
            Load += (s, e) => { GeofenceList.ForEach(AddMarkers); RefreshList(); };
            FormClosed += (s, e) => GeofenceHelper.ClearOverlays();
        }

        private static Button NewButton(string text, EventHandler click)
        {
            var button = new Button { Text = text, Width = 280, AutoSize = true };
            button.Click += click;
            return button;
        }

        private void RefreshList()
        {
            shapesList.Items.Clear();
            foreach (Shape s in GeofenceList.OrderBy(x => x.Id))
            {
                shapesList.Items.Add(string.Format("{0}: {1} ({2}) {3:F6}, {4:F6}", s.Id, s.Name, s.GeofenceType, s.Lat, s.Lon)
                    + (s is Circle c ? " R " + c.Radius : s is Polygon p ? " точек " + p.PointsCount : ""));
            }
            pointsCount.Text = string.Format("Занято строк таблицы: {0} из {1}", GeofenceHelper.CountAllPointsAndGeofences(), GeofenceHelper.MaxGeofencesCount);
        }

        private Shape Selected()
        {
            return shapesList.SelectedIndex < 0 ? null : GeofenceList.OrderBy(x => x.Id).ElementAt(shapesList.SelectedIndex);
        }

        private void ShowSelected()
        {
            Shape shape = Selected();
            if (shape == null)
            {
                return;
            }
            shapeName.Text = shape.Name;
            speed.Value = shape.Speed;
            vertices.Text = shape is Polygon p ? string.Join(Environment.NewLine, p.Points.Select(x => x.Lat.ToString(CultureInfo.InvariantCulture) + ", " + x.Lng.ToString(CultureInfo.InvariantCulture))) : "";
        }

        /// <summary>
        /// Маркеры, которых не ставит GeofenceHelper: центр окружности (Tag - номер) и вершины многоугольника (Tag - GeofenceFields)
        /// </summary>
        private static void AddMarkers(Shape s)
        {
            if (s is Circle)
            {
                GeofenceHelper.CenterMarkerOverlay.Markers.Add(new GMarkerGoogle(new PointLatLng(s.Lat, s.Lon), GMarkerGoogleType.red_dot) { Tag = s.Id });
            }
            else if (s is Polygon p)
            {
                for (int i = 0; i < p.PointsCount; i++)
                {
                    var fields = new GeofenceFields(p.Id, p.Points[i].Lat, p.Points[i].Lng, p.Speed) { IndexInGeoList = i };
                    GeofenceHelper.PolygonOverlay.Markers.Add(new GMarkerGoogle(p.Points[i], GMarkerGoogleType.red_dot) { Tag = fields });
                }
            }
        }

        private static void AddToMap(Shape s)
        {
            GeofenceHelper.AddToMap(s);
            AddMarkers(s);
        }

        private static void RemoveFromMap(Shape s)
        {
            switch (s.GeofenceType)
            {
                case GeofenceType.CIRCLE: GeofenceHelper.RemoveCircle(s.Id); break;
                case GeofenceType.POLYGON: GeofenceHelper.RemovePolygon(s.Id); break;
                default: GeofenceHelper.RemoveDemoPoint(s.Id); break;
            }
        }

        /// <summary>
        /// Вмещается ли ещё rows строк таблицы (окружность и точка - строка, многоугольник - строка на вершину)
        /// </summary>
        private static bool Fits(int rows)
        {
            if (GeofenceHelper.CountAllPointsAndGeofences() + rows <= GeofenceHelper.MaxGeofencesCount)
            {
                return true;
            }
            MessageBox.Show("Достигнуто максимальное количество геозон: " + GeofenceHelper.MaxGeofencesCount, "Внимание!");
            return false;
        }

        private int GetFreeId()
        {
            int id = 1;
            while (GeofenceList.Any(x => x.Id == id))
            {
                id++;
            }
            return id;
        }

        private void Add(Shape s)
        {
            GeofenceList.Add(s);
            AddToMap(s);
            RefreshList();
        }

        /// <summary>
        /// Координаты из диалога CreateGeofence (по отдельности или строкой из Google карт)
        /// </summary>
        private static PointLatLng GetCoordinates(CreateGeofence create)
        {
            if (create.radioButton1.Checked)
            {
                return new PointLatLng(CulturalTransform.ToDouble(create.lat.Text), CulturalTransform.ToDouble(create.lon.Text));
            }
            string[] coordinates = create.CoordFromGoogle.Text.Replace(" ", "").Split(',');
            return new PointLatLng(CulturalTransform.ToDouble(coordinates[0]), CulturalTransform.ToDouble(coordinates[1]));
        }

        private static CreateGeofence NewCreateGeofence(bool circle, Shape shape)
        {
            var create = new CreateGeofence();
            create.rad.Visible = circle;
            create.labelRad.Visible = circle;
            if (shape != null)
            {
                create.lat.ForeColor = create.lon.ForeColor = Color.FromKnownColor(KnownColor.WindowText);
                create.lat.Text = shape.Lat.ToString();
                create.lon.Text = shape.Lon.ToString();
                create.rad.Text = (shape as Circle)?.Radius.ToString() ?? "";
            }
            return create;
        }

        private void AddShape(bool circle)
        {
            if (string.IsNullOrEmpty(shapeName.Text) || !Fits(1))
            {
                return;
            }

            using (var create = NewCreateGeofence(circle, null))
            {
                if (create.ShowDialog(this) != DialogResult.Yes)
                {
                    return;
                }

                PointLatLng point = GetCoordinates(create);
                if (circle)
                {
                    Add(new Circle(GetFreeId(), point.Lat, point.Lng, shapeName.Text, int.Parse(create.rad.Text), Color.Red, (int)speed.Value));
                }
                else
                {
                    Add(new DemoPoint(GetFreeId(), point.Lat, point.Lng, shapeName.Text, (int)speed.Value));
                }
            }
        }

        /// <summary>
        /// Вершины из поля ввода; null, если их меньше трёх или есть неверные
        /// </summary>
        private List<PointLatLng> ReadVertices()
        {
            var points = new List<PointLatLng>();
            foreach (string line in vertices.Lines.Where(x => x.Trim() != ""))
            {
                string[] pair = line.Replace(" ", "").Split(',');
                if (pair.Length != 2 || !GeofenceHelper.IsCoordinateStringValid(pair[0]) || !GeofenceHelper.IsCoordinateStringValid(pair[1])
                    || !double.TryParse(CulturalTransform.ReplaceSeparator(pair[0]), out double lat) || !double.TryParse(CulturalTransform.ReplaceSeparator(pair[1]), out double lon)
                    || !GeofenceHelper.IsLatValid(lat) || !GeofenceHelper.IsLonValid(lon))
                {
                    MessageBox.Show("Неверная вершина: " + line, "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return null;
                }
                points.Add(new PointLatLng(lat, lon));
            }
            if (points.Count < 3)
            {
                MessageBox.Show("У многоугольника должно быть не меньше трёх вершин", "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
            return points;
        }

        /// <summary>
        /// Новый многоугольник, или замена old (тот же номер)
        /// </summary>
        private void AddPolygon(Polygon old)
        {
            List<PointLatLng> points = ReadVertices();
            if (points == null || string.IsNullOrEmpty(shapeName.Text) || !Fits(points.Count - (old?.PointsCount ?? 0)))
            {
                return;
            }
            int id = GetFreeId();
            if (old != null)
            {
                id = old.Id;
                RemoveFromMap(old);
                GeofenceList.Remove(old);
            }
            Add(new Polygon(id, shapeName.Text, points, Color.Black, (int)speed.Value));
        }

        private void Edit_Click(object sender, EventArgs e)
        {
            Shape shape = Selected();
            if (shape == null || string.IsNullOrEmpty(shapeName.Text))
            {
                return;
            }
            if (shape is Polygon polygon)
            {
                AddPolygon(polygon);
                return;
            }

            using (var create = NewCreateGeofence(shape is Circle, shape))
            {
                if (create.ShowDialog(this) != DialogResult.Yes)
                {
                    return;
                }
                PointLatLng point = GetCoordinates(create);
                shape.Name = shapeName.Text;
                shape.ChangeSpeed((int)speed.Value);
                if (shape is Circle circle)
                {
                    circle.Radius = int.Parse(create.rad.Text);
                    circle.EditGeofence(GeofenceHelper.GetCircle(circle.Id), new GeofenceFields(circle.Id, point.Lat, point.Lng, circle.Radius, circle.Speed));
                    GeofenceHelper.GetCircleCenter(circle.Id).Position = point;
                }
                else
                {
                    RemoveFromMap(shape);
                    GeofenceList.Remove(shape);
                    Add(new DemoPoint(shape.Id, point.Lat, point.Lng, shape.Name, shape.Speed));
                }
            }
            RefreshList();
        }

        private void Remove_Click(object sender, EventArgs e)
        {
            Shape shape = Selected();
            if (shape == null || MessageBox.Show("Удалить геозону \"" + shape.Name + "\"?", "Внимание!", MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return;
            }
            GeofenceList.Remove(shape);
            RemoveFromMap(shape);
            GeofenceHelper.RemoveGeofenceFromAlgIfSelected(shape.Id);
            RefreshList();
        }

        private void Import_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog { Filter = "KML (*.kml)|*.kml" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    Import(dialog.FileName);
                }
            }
        }

        /// <summary>
        /// Геозоны из KML: KMLFile нумерует их с 1 и сам кладёт на карту, здесь они получают свободные номера
        /// </summary>
        public void Import(string path)
        {
            int circles = GeofenceHelper.CircleOverlay.Markers.Count, points = GeofenceHelper.MarkerOverlay.Markers.Count;
            int polygons = GeofenceHelper.PolygonOverlay.Polygons.Count;
            List<Shape> shapes = new KMLFile(path).FillListFromKML();
            while (GeofenceHelper.CircleOverlay.Markers.Count > circles) GeofenceHelper.CircleOverlay.Markers.RemoveAt(circles);
            while (GeofenceHelper.MarkerOverlay.Markers.Count > points) GeofenceHelper.MarkerOverlay.Markers.RemoveAt(points);
            while (GeofenceHelper.PolygonOverlay.Polygons.Count > polygons) GeofenceHelper.PolygonOverlay.Polygons.RemoveAt(polygons);

            foreach (Shape s in shapes)
            {
                if (!Fits(s is Polygon p ? p.PointsCount : 1))
                {
                    break;
                }
                s.Id = GetFreeId();
                if (s is Circle c)
                {
                    c.СirclePolygon = c.CreateGmapCircle();
                }
                else if (s is Polygon polygon)
                {
                    polygon.GPolygon = polygon.CreateGmapPolygon();
                }
                Add(s);
            }
        }

        private void Export_Click(object sender, EventArgs e)
        {
            using (var dialog = new SaveFileDialog { Filter = "KML (*.kml)|*.kml", DefaultExt = "kml" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    new KMLFile(dialog.FileName).SaveGeofencesToKML(GeofenceList.OrderBy(x => x.Id).ToList());
                }
            }
        }
    }
}
