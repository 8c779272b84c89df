using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GarvaBex;
using GMap.NET;
using VelteVik;
using Xunit;

namespace Tests
{
    /// <summary>Geofences: the editor, the table read from a file, KML, the geometry and packing rules.</summary>
    public class GeofenceTests
    {
        static mainForm BuiltForm()
        {
            Directory.CreateDirectory(mainForm.LogsDirectory);
            var form = new mainForm(new string[0]);
            typeof(mainForm).GetMethod("FillInterface", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, null);
            return form;
        }

        static List<FCtabItem> GeoItems() => mainForm.GetTabPage(TabPages.Geofences).GetProperTabItems();

        static string Text(string tvarName) => GeoItems().Find(x => x.TvarName == tvarName).GetVarDataControl().Text;

        static IEnumerable<string> GeofencesListed(FCcomboBox combo) =>
            ((ComboBox)combo.GetVarDataControl()).Items.Cast<ComboAndCheckListBoxItem>().Where(x => x.GeofenceId > 0).Select(x => x.RuText);

        /// <summary>Runs the step for each modal window in turn while the code under test shows them.</summary>
        static Timer Answer(Func<Form, bool> step)
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(x => x.Visible).Reverse().ToList())
                    if (step(f))
                        return;
            };
            timer.Start();
            return timer;
        }

        static IEnumerable<T> All<T>(Control c) => c.Controls.Cast<Control>().SelectMany(x => All<T>(x).Concat(x is T t ? new[] { t } : new T[0]));

        /// <summary>KMLFile and CalculateDistance are internal classes of the program.</summary>
        static Type Internal(string type) => typeof(mainForm).Assembly.GetType("GarvaBex." + type);

        static object Internal(string type, string method, object target, params object[] args) => Internal(type).GetMethod(method).Invoke(target, args);

        static Button ButtonOf(Form f, string text) => All<Button>(f).First(b => b.Text == text);

        [Fact]
        public void EditorOpenedFromTheTabPutsACircleAndAPolygonIntoTheTable()
        {
            GeofenceHelper.CurrentGeofenceList.Clear();                         // as a new configuration starts
            using (var form = BuiltForm())
            {
                int step = 0;
                bool saveOffWithoutComma = false;
                var dialogs = Answer(f =>                                       // a second timer: the first one waits in the editor
                {
                    if (!(f is CreateGeofence create))
                        return false;
                    create.rad.Text = "500";                                    // coordinates typed without their comma keep Save off, also after a switch
                    create.radioButton2.Checked = true;
                    create.CoordFromGoogle.ForeColor = System.Drawing.SystemColors.WindowText;
                    create.CoordFromGoogle.Text = "58.123456 56.654321";
                    create.radioButton1.Checked = true;
                    create.radioButton2.Checked = true;
                    saveOffWithoutComma = !create.SaveButton.Enabled;
                    create.radioButton1.Checked = true;
                    create.lat.ForeColor = create.lon.ForeColor = System.Drawing.SystemColors.WindowText;
                    create.lat.Text = "58.123456"; create.lon.Text = "56.654321"; create.rad.Text = "500";
                    create.SaveButton.PerformClick();
                    return true;
                });
                var timer = Answer(f =>
                {
                    if (!(f is GeofenceEditor editor) || step != 0)
                        return false;
                    step = 1;
                    var boxes = All<TextBox>(editor).ToList();
                    boxes.First(b => !b.Multiline).Text = "Home";
                    ButtonOf(editor, "Добавить окружность").PerformClick();
                    boxes.First(b => !b.Multiline).Text = "Field";
                    boxes.First(b => b.Multiline).Text = "58, 56\r\n58, 56.5\r\n58.5, 56.5\r\n58.5, 56";
                    ButtonOf(editor, "Добавить многоугольник").PerformClick();
                    editor.Close();
                    return true;
                });
                var button = GeoItems().Find(x => x.VarIdObject.Id == VarId.OpenGeoEditor);   // its click, the tab being hidden
                typeof(FCbutton).GetMethod("ButtonClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(button, new object[] { button.GetVarDataControl(), EventArgs.Empty });
                timer.Dispose();
                dialogs.Dispose();

                Assert.True(saveOffWithoutComma);
                Assert.Equal(new[] { "Home", "Field", "Field", "Field", "Field", "" }, Enumerable.Range(1, 6).Select(n => Text($"GEO{n}_NAME")));
                Assert.Equal(new[] { "1", "2", "2", "2", "2" }, Enumerable.Range(1, 5).Select(n => Text($"GEO{n}_ID")));
                Assert.Equal(new[] { "500", "4" }, new[] { Text("GEO1_OPT1"), Text("GEO2_OPT1") });
                var lons = new[] { 56.654321, 56, 56.5, 56.5, 56 };                  // what goes to the terminal: floats
                for (int n = 1; n <= 5; n++)
                    Assert.Equal(lons[n - 1], BitConverter.ToSingle(GeoItems().Find(x => x.TvarName == $"GEO{n}_LON").GetValue().GetBytes().ToArray(), 0), 4);
                Assert.EndsWith(": 2", ((FCarticle)GeoItems().Find(x => x.TvarName == "GEOFENCE_COUNT")).TrackerVarLabel.Text);
                Assert.Equal(new[] { "Home", "Field" }, GeofencesListed(GeofenceHelper.GetAlgorithmixParamsComboboxes()[0]));
                Assert.Equal(0, GeofenceHelper.CountAllPointsAndGeofences());   // the editor leaves no markers behind
            }
        }

        [Fact]
        public void GeofencesReadIntoTheTableFillTheListAndGoBackOutUnchanged()
        {
            using (var form = BuiltForm())
            {
                form.Show();                                                    // comboboxes take values once shown
                ((Timer)typeof(mainForm).GetField("timerForFillingInterface", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).Stop();   // no update check, news, watcher
                // values as a .frtx or the terminal gives them: a circle in row 1, a triangle in rows 2-4
                var rows = new[] { new[] { "Home", "1", "1", "58.5", "56.25", "500", "60" }, new[] { "Tri", "2", "4", "58", "56", "3", "0" },
                                   new[] { "Tri", "2", "4", "58", "57", "3", "0" }, new[] { "Tri", "2", "4", "59", "56", "3", "0" } };
                string[] types = { "s", "w", "w", "f", "f", "l", "l" };
                var items = mainForm.MainTabControl.GetProperTabsList();
                var sent = new Dictionary<int, List<byte>>();
                for (int row = 0; row < rows.Length; row++)
                    for (int field = 0; field < 7; field++)
                    {
                        int id = 754 + row * 7 + field;
                        var bytes = mainForm.GetListByteFromString(rows[row][field], types[field], new VarIdClass(id.ToString()));
                        items.Where(x => x.TrackerVarId == id.ToString()).ToList().ForEach(x => x.SetValue(bytes, id.ToString()));
                    }
                typeof(mainForm).GetMethod("FillGeoListAndAddToAlg", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, null);

                var circle = (Circle)GeofenceHelper.CurrentGeofenceList[1];
                var triangle = (Polygon)GeofenceHelper.CurrentGeofenceList[2];
                Assert.Equal(("Home", 58.5, 56.25, 500, 60), (circle.Name, circle.Lat, circle.Lon, circle.Radius, circle.Speed));
                Assert.Equal(new[] { new PointLatLng(58, 56), new PointLatLng(58, 57), new PointLatLng(59, 56) }, triangle.Points);
                Assert.EndsWith(": 2", ((FCarticle)GeoItems().Find(x => x.TvarName == "GEOFENCE_COUNT")).TrackerVarLabel.Text);
                Assert.Equal(new[] { "Home", "Tri" }, GeofencesListed(GeofenceHelper.GetAlgorithmixParamsComboboxes()[0]));

                // what "write all" and the .frtx writer take from the table is what came in
                var unique = mainForm.MainTabControl.CreateUniqueParamsDic(false);
                for (int id = 754; id < 754 + 28; id++)
                    Assert.Equal(rows[(id - 754) / 7][(id - 754) % 7], unique[id.ToString()].SumValue.GetTextViewOfData());
            }
        }

        [Fact]
        public void KmlExportAndImportKeepNamesTypesCentresRadiiAndVertices()
        {
            string path = Path.Combine(Path.GetTempPath(), "geofences-" + Guid.NewGuid() + ".kml");
            var square = new List<PointLatLng> { new PointLatLng(58, 56), new PointLatLng(58, 56.5), new PointLatLng(58.5, 56.5), new PointLatLng(58.5, 56) };
            var shapes = new List<Shape> { new Circle(1, 58.123456, 56.654321, "Home", 500, System.Drawing.Color.Red, 0),
                new Polygon(2, "Field", square, System.Drawing.Color.Black, 0), new DemoPoint(3, 58, 56, "Point", 0) };
            var timer = Answer(f => { if (f.GetType().Name != "MessageBoxForm") return false; f.Close(); return true; });   // the success box
            try
            {
                Internal("KMLFile", "SaveGeofencesToKML", Activator.CreateInstance(Internal("KMLFile"), path), shapes);
                var back = (List<Shape>)Internal("KMLFile", "FillListFromKML", Activator.CreateInstance(Internal("KMLFile"), path));

                Assert.Equal(2, back.Count);                                  // demo points are not exported
                var circle = (Circle)back[0];
                Assert.Equal(("Home", GeofenceType.CIRCLE, 58.123456, 56.654321, 500), (circle.Name, circle.GeofenceType, circle.Lat, circle.Lon, circle.Radius));
                var polygon = (Polygon)back[1];
                Assert.Equal(("Field", GeofenceType.POLYGON, 58.25, 56.25), (polygon.Name, polygon.GeofenceType, polygon.Lat, polygon.Lon));
                Assert.Equal(square, polygon.Points);

                // as other programs write KML: the default namespace, placemarks back to back, vertices on indented lines, no altitude
                File.WriteAllText(path, "<kml xmlns=\"http://www.opengis.net/kml/2.2\"><Document><Placemark><name>Home</name><description width=\"500\"/>"
                    + "<Point><coordinates>56.654321,58.123456</coordinates></Point></Placemark><Placemark><name>Field</name><Polygon><outerBoundaryIs><LinearRing>"
                    + "<coordinates>\n      56,58\n      56.5,58\n      56.5,58.5\n      56,58.5\n    </coordinates></LinearRing></outerBoundaryIs></Polygon></Placemark></Document></kml>");
                back = (List<Shape>)Internal("KMLFile", "FillListFromKML", Activator.CreateInstance(Internal("KMLFile"), path));
                Assert.Equal(new[] { "Home", "Field" }, back.Select(x => x.Name));
                Assert.Equal((58.123456, 56.654321, 500), (back[0].Lat, back[0].Lon, ((Circle)back[0]).Radius));
                Assert.Equal(square, ((Polygon)back[1]).Points);
            }
            finally
            {
                timer.Dispose();
                GeofenceHelper.ClearOverlays();
                File.Delete(path);
            }
        }

        [Fact]
        public void DistancesOfTheTwoFormulas()
        {
            PointLatLng a = new PointLatLng(55.7558, 37.6173), b = new PointLatLng(59.9343, 30.3351);   // Moscow - St Petersburg
            Assert.Equal(633020.18, (double)Internal("CalculateDistance", "distance", null, a, b), 2);
            Assert.Equal(634601.47, (double)Internal("CalculateDistance", "Distance", null, a, b), 2);
        }

        [Theory]
        [InlineData(58.005, 56.001, true, false, 1)]
        [InlineData(58.01, 56, false, false, 0)]
        [InlineData(58.0085, 56, true, true, 0)]                               // the outer tenth of the radius is the ring
        [InlineData(57.9, 55.9, false, false, 3)]
        [InlineData(58.1, 55.9, false, false, 2)]
        [InlineData(57.9, 56.1, false, false, 4)]
        public void CircleHitTests(double lat, double lon, bool inside, bool inRing, int quadrant)
        {
            var circle = new Circle(1, 58, 56, "c", 1000, System.Drawing.Color.Red, 0);
            Assert.Equal(inside, circle.PointIsInside(lat, lon));
            Assert.Equal(inRing, circle.PointIsInsideRing(lat, lon));
            Assert.Equal(quadrant, circle.NumberOfQuadrant(lat, lon));   // 0 on an axis through the centre
        }

        [Theory]
        [InlineData(1, 1, true)]
        [InlineData(3, 1, false)]
        [InlineData(1, 3, false)]
        [InlineData(1, -0.5, false)]
        [InlineData(2, 1, true)]                                               // edges count on one side only
        [InlineData(0, 1, false)]
        [InlineData(1, 0, true)]
        [InlineData(1, 2, false)]
        public void PolygonHitTest(double lat, double lon, bool inside)
        {
            var square = new Polygon(1, "p", new List<PointLatLng> { new PointLatLng(0, 0), new PointLatLng(0, 2), new PointLatLng(2, 2), new PointLatLng(2, 0) }, System.Drawing.Color.Black, 0);
            Assert.Equal(inside, square.IsPointInPolygon(lat, lon));
        }

        [Theory]
        [InlineData("Дом", "s", "14 3E 3C 00")]                                // one byte a character: Cyrillic is cut
        [InlineData("4", "w", "04 00")]                                        // two bytes, low first
        [InlineData("58.123456", "f", "5B 3F FD 67 CD 0F 4D 40")]              // eight bytes: a double
        [InlineData("500", "l", "F4 01 00 00")]                                // four bytes, low first
        public void BytesAShapePutsIntoTheTable(string value, string type, string hex)
        {
            Assert.Equal(hex, BitConverter.ToString(mainForm.GetListByteFromString(value, type, new VarIdClass("754")).ToArray()).Replace('-', ' '));
        }
    }
}
