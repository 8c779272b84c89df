using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;

namespace GarvaBex
{
    /// <summary>
    /// Редактор геозон: список геозон, добавление окружностей и демо-точек по координатам, удаление. Карта - элемент "GMap".
    /// Изменения возвращаются через GeofenceList и переносятся в таблицу геозон после закрытия (GeofenceHelper)
    /// </summary>
    public class GeofenceEditor : Form
    {
        private readonly ListBox shapesList = new ListBox();
        private readonly TextBox shapeName = new TextBox();
        private readonly NumericUpDown speed = new NumericUpDown();

        public List<Shape> GeofenceList { get; set; } = new List<Shape>();

        public GeofenceEditor()
        {
            Text = "Редактор геозон";
            MinimizeBox = false;

            var map = new GMapControl { Name = "GMap", Dock = DockStyle.Fill };
            var panel = new FlowLayoutPanel { Dock = DockStyle.Left, Width = 260, FlowDirection = FlowDirection.TopDown, WrapContents = false };
            shapesList.Size = new Size(250, 300);
            shapeName.Width = 250;
            shapeName.MaxLength = 30;
            shapeName.Text = "Геозона";
            speed.Maximum = 255;
            var addCircle = new Button { Text = "Добавить окружность", Width = 250 };
            addCircle.Click += (s, e) => AddShape(true);
            var addPoint = new Button { Text = "Добавить демо-точку", Width = 250 };
            addPoint.Click += (s, e) => AddShape(false);
            var remove = new Button { Text = "Удалить", Width = 250 };
            remove.Click += Remove_Click;
            panel.Controls.AddRange(new Control[]
            {
                shapesList, new Label { Text = "Название", AutoSize = true }, shapeName,
                new Label { Text = "Ограничение скорости, км/ч", AutoSize = true }, speed, addCircle, addPoint, remove
            });

            Controls.Add(map);
            Controls.Add(panel);
            Load += (s, e) => RefreshList();
            FormClosed += (s, e) => GeofenceHelper.ClearOverlays();
        }

        private void RefreshList()
        {
            shapesList.Items.Clear();
            foreach (Shape s in GeofenceList.OrderBy(x => x.Id))
            {
                shapesList.Items.Add(string.Format("{0}: {1} ({2}) {3:F6}, {4:F6}", s.Id, s.Name, s.GeofenceType, s.Lat, s.Lon));
            }
        }

        /// <summary>
        /// Сколько строк таблицы геозон занимает список (многоугольник - строка на вершину)
        /// </summary>
        private int UsedRows()
        {
            return GeofenceList.Sum(x => x is Polygon ? ((Polygon)x).PointsCount : 1);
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

        private void AddShape(bool circle)
        {
            if (UsedRows() >= GeofenceHelper.MaxGeofencesCount)
            {
                MessageBox.Show("Достигнуто максимальное количество геозон: " + GeofenceHelper.MaxGeofencesCount, "Внимание!");
                return;
            }

            using (var create = new CreateGeofence())
            {
                create.rad.Visible = circle;
                create.labelRad.Visible = circle;
                if (create.ShowDialog(this) != DialogResult.Yes)
                {
                    return;
                }

                double lat, lon;
                if (create.radioButton1.Checked)
                {
                    lat = CulturalTransform.ToDouble(create.lat.Text);
                    lon = CulturalTransform.ToDouble(create.lon.Text);
                }
                else
                {
                    string[] coordinates = create.CoordFromGoogle.Text.Replace(" ", "").Split(',');
                    lat = CulturalTransform.ToDouble(coordinates[0]);
                    lon = CulturalTransform.ToDouble(coordinates[1]);
                }

                int id = GetFreeId();
                if (circle)
                {
                    var c = new Circle(id, lat, lon, shapeName.Text, int.Parse(create.rad.Text), Color.Red, (int)speed.Value);
                    GeofenceHelper.CircleOverlay.Markers.Add(c.CreateGmapCircle());
                    GeofenceList.Add(c);
                }
                else
                {
                    var p = new DemoPoint(id, lat, lon, shapeName.Text, (int)speed.Value);
                    GeofenceHelper.MarkerOverlay.Markers.Add(p.CreateGoogleMarker(p.Name, GMarkerGoogleType.red));
                    GeofenceList.Add(p);
                }
            }
            RefreshList();
        }

        private void Remove_Click(object sender, EventArgs e)
        {
            if (shapesList.SelectedIndex < 0)
            {
                return;
            }
            Shape shape = GeofenceList.OrderBy(x => x.Id).ElementAt(shapesList.SelectedIndex);
            if (MessageBox.Show("Удалить геозону \"" + shape.Name + "\"?", "Внимание!", MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return;
            }
            GeofenceList.Remove(shape);
            GeofenceHelper.RemoveFromLists(shape.Id);
            GeofenceHelper.RemoveGeofenceFromAlgIfSelected(shape.Id);
            RefreshList();
        }
    }
}
