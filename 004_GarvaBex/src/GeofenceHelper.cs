/*
 * Moves geofence definitions between the Geofences settings table and a GMap.NET map editor. The
 * table is a flat list of tab items. The readers walk that list from the item of firstGeoId to the
 * item of LastGeoVarId. For each geofence they take the fields at steps of 10 items after its name
 * item, check them, and store Circle, DemoPoint or Polygon shapes in CurrentGeofenceList, keyed by
 * shape Id. StartGeoEditor attaches the four static overlays to a new editor form and shows it
 * modally. When the form closes, the edited shapes are merged back into the dictionary, the table
 * is rewritten slot by slot, and the Algorithmix comboboxes are rebuilt from
 * GetGeofenceDictionary. UpdateValuesWhenDeviceConnected must run after a device connects so that
 * the limits below match the device flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GarvaBex.Properties;
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using System.IO;
using VelteVik;

namespace GarvaBex
{
    public static class GeofenceHelper
    {
        /// <summary>
        /// Upper bound of the id search in GetFreeId: 100 when IsFort114With100Geo is set,
        /// otherwise 50. The initializer runs once when the class is first used, so it reads
        /// mainForm.CurrentInterraction at that moment; UpdateValuesWhenDeviceConnected recomputes
        /// it later.
        /// </summary>
        public static uint MaxGeofencesCount = (uint)(mainForm.CurrentInterraction.IsFort114With100Geo ? 100 : 50);//КОСТЫЛЬ - ТЕКУЩИЙ МАКС. СЧЕТЧИК ДЛЯ ГЕО, ЧТОБЫ ИГРАТЬСЯ С ТАБЛИЦЕЙ.(14.904)
        /// <summary>
        /// Sentinel that GetId, GetLat and GetLon return when a field is missing or fails its
        /// checks. TryAddToListAndMap's NOT_SET branch compares against it.
        /// </summary>
        public const int NotSettedParam = -99999;
        /// <summary>
        /// Besides being the lower radius bound in IsRadValid, this value is the 10-item step the
        /// polygon readers use to go from an _ID item back to its row's name item. Changing it
        /// moves those lookups as well.
        /// </summary>
        public const int MinRad = 10;
        public const int MaxRad = 65000;
        public const double MinLat = -85;
        public const double MaxLat = 85;
        public const double MinLon = -179.9;
        public const double MaxLon = 179.9;
        /// <summary>
        /// Coordinate value that TryAddToList's NOT_SET branch treats as "not filled" after
        /// rounding to six decimals.
        /// </summary>
        public const int UnsettedCoordinate = 225;
        /// <summary>
        /// Returned by GetRad whenever no valid circle radius was read. It lies above MaxRad, so a
        /// circle carrying it fails IsRadValid.
        /// </summary>
        public const uint UnsettedOPT = 65535;
        /// <summary>
        /// Holds the editor most recently built by StartGeoEditor.
        /// </summary>
        private static GeofenceEditor gEdit;

        /// <summary>
        /// Recomputes all three device-dependent limits from the same flag so they stay in step.
        /// ShowOnList and ClearGeofenceTable use lastGeoId, while the table readers stop at
        /// LastGeoVarId.
        /// </summary>
        public static void UpdateValuesWhenDeviceConnected()
        {
            MaxGeofencesCount = (uint)(mainForm.CurrentInterraction.IsFort114With100Geo ? 100 : 50);//КОСТЫЛЬ - ТЕКУЩИЙ МАКС. СЧЕТЧИК ДЛЯ ГЕО, ЧТОБЫ ИГРАТЬСЯ С ТАБЛИЦЕЙ.(14.904)
            lastGeoId = mainForm.CurrentInterraction.IsFort114With100Geo ? 1865 : 1103;
            LastGeoVarId = (VarId)(mainForm.CurrentInterraction.IsFort114With100Geo ? 1865 : 1103);
        }

        /// <summary>
        /// Any exception while building or showing the editor is logged, not rethrown. Because
        /// ShowDialog blocks, ClearOldCache runs only after the form is closed, or after a failure.
        /// </summary>
        public static void StartGeoEditor()
        {
            try
            {
                gEdit = SetGeoEditor();
                FillListAndShowForm(gEdit);
            }
            catch (Exception ex)
            {
                mainForm.AddToLog("При запуске Geofence_Editor произошла ошибка: " + ex.ToString());
            }
            ClearOldCache();
        }

        /// <summary>
        /// The form must contain a control named "GMap"; otherwise the cast throws and
        /// StartGeoEditor logs the error. The overlays added here are the shared static instances,
        /// so shapes already placed in them by AddToMap or TryAddToListAndMap show up on this map.
        /// </summary>
        private static GeofenceEditor SetGeoEditor()
        {
            GeofenceEditor gEdit = new GeofenceEditor
            {
                StartPosition = FormStartPosition.CenterParent,
                AutoScaleDimensions = new SizeF(9F, 20F),
                AutoScaleMode = AutoScaleMode.Font,
                ClientSize = new Size(770, 555),
                GeofenceList = new List<Shape>()
            };

            GMapControl gMap = (GMapControl)gEdit.Controls["GMap"];

            gMap.Bearing = 0F;
            gMap.CanDragMap = true;
            gMap.MarkersEnabled = true;
            gMap.MinZoom = 2;
            gMap.MaxZoom = 18;
            gMap.PolygonsEnabled = true;
            gMap.Zoom = 7;
            gMap.ShowTileGridLines = false;
            gMap.Position = new PointLatLng(58.0283840, 56.3019695);
            gMap.ShowCenter = false;

            gMap.Overlays.Add(CircleOverlay);
            gMap.Overlays.Add(CenterMarkerOverlay);
            gMap.Overlays.Add(MarkerOverlay);
            gMap.Overlays.Add(PolygonOverlay);
            return gEdit;
        }

        /// <summary>
        /// Step order matters. The comboboxes are captured before the dialog so their old
        /// selections can be restored afterwards. The table is emptied before the dialog because
        /// SetValue later writes into the first empty name editor it finds. The editor's list
        /// receives the same Shape objects that sit in CurrentGeofenceList, not copies made here.
        /// </summary>
        private static void FillListAndShowForm(GeofenceEditor gEdit)
        {
            AddGeofencesToMap();

            // Adds every shape to the editor's list in the dictionary's enumeration order.
            foreach (KeyValuePair<int, Shape> s in CurrentGeofenceList)
            {
                gEdit.GeofenceList.Add(s.Value);
            }

            ClearGeofenceTable();
            var algorithmixParamCmbs = GetAlgorithmixParamsComboboxes();

            gEdit.ShowDialog();

            UpdateListAfterClosing(gEdit);

            // Keys of this dictionary are the slot-based ids built by GetGeofenceDictionary, not
            // the shape Ids.
            Dictionary<int, Shape> dict = GetGeofenceDictionary();
            SetGeofenceCount(dict.Count);

            // For each combobox, its back colour, selected geofence id and raw selected id are
            // saved before its geofence entries are rebuilt. If no geofence was selected (-1), the
            // raw value is restored; otherwise the geofence is selected again by id. The saved
            // colour is put back in both cases, so a "changed" highlight survives the rebuild.
            foreach (var item in algorithmixParamCmbs)
            {
                var oldColor = item.GetBackColor();
                var selectedGeoId = item.GetSelectedGeoId();
                var oldId = item.GetSelectedId();

                item.RemoveGeofences();
                item.AddGeofences(dict);

                if (selectedGeoId == -1)
                {
                    item.SetSelectedVal(oldId);
                    item.SetBackColor(oldColor);
                }
                else
                {
                    item.SetSelectedValue(selectedGeoId);
                    item.SetBackColor(oldColor);
                }
            }

            // These speed comboboxes are matched by a name substring on the Algorithmix page. When
            // the ALGX_SPEED_CONTROL_ON checkbox exists, GetAlgorithmixParamsComboboxes has
            // already collected the same ALGX_SPEED_GEO controls, so those are rebuilt a second
            // time here with the same result.
            var speedControls = mainForm.GetTabPage(TabPages.Algorithmix)?.GetProperTabItems().FindAll(x => x.TvarName.Contains("ALGX_SPEED_GEO")).Cast<FCcomboBox>().ToList();

            foreach (var speedControl in speedControls)
            {
                var oldColor = speedControl.GetBackColor();
                var selectedGeoId = speedControl.GetSelectedGeoId();
                var oldId = speedControl.GetSelectedId();

                speedControl.RemoveGeofences();
                speedControl.AddGeofences(dict);

                if (selectedGeoId == -1)
                {
                    speedControl.SetSelectedVal(oldId);
                    speedControl.SetBackColor(oldColor);
                }
                else
                {
                    speedControl.SetSelectedValue(selectedGeoId);
                    speedControl.SetBackColor(oldColor);
                }
            }
        }

        /// <summary>
        /// Does nothing if the Geofences page or its GEOFENCE_COUNT item cannot be found.
        /// </summary>
        public static void SetGeofenceCount(int count)
        {
            var geofenceCount = (FCarticle)mainForm.GetTabPage(TabPages.Geofences)?.GetProperTabItems().Find(x => x.TvarName == "GEOFENCE_COUNT");

            if (geofenceCount == null) return;

            geofenceCount.SetGeofenceCount(count);
        }
        
        /// <summary>
        /// Collects up to 40 event and action parameter comboboxes (events 1 to 10, four names
        /// each). It adds up to 12 speed-geofence comboboxes only when the speed-control checkbox
        /// is on the page. Names that are not found add null entries, which the final FindAll
        /// removes. A missing page therefore yields an empty list.
        /// </summary>
        public static List<FCcomboBox> GetAlgorithmixParamsComboboxes()
        {
            FCtabPage speedGeoPage = mainForm.GetTabPage(TabPages.Algorithmix);
            var combos = new List<FCcomboBox>();

            for (int i = 1; i <= 10; i++)
            {
                combos.Add((FCcomboBox)speedGeoPage?.GetProperTabItems().Find(x => x.VarIdObject.Name == $"ALGX_EVENT{i}_PARAM" && x is FCcomboBox));
                combos.Add((FCcomboBox)speedGeoPage?.GetProperTabItems().Find(x => x.VarIdObject.Name == $"ALGX_EVENT{i}_ACTION1_PARAM" && x is FCcomboBox));
                combos.Add((FCcomboBox)speedGeoPage?.GetProperTabItems().Find(x => x.VarIdObject.Name == $"ALGX_EVENT{i}_ACTION2_PARAM" && x is FCcomboBox));
                combos.Add((FCcomboBox)speedGeoPage?.GetProperTabItems().Find(x => x.VarIdObject.Name == $"ALGX_EVENT{i}_ACTION3_PARAM" && x is FCcomboBox));
            }

            if (speedGeoPage?.GetProperTabItems().Find(x => x.VarIdObject.Name == "ALGX_SPEED_CONTROL_ON" && x is FCcheckBox) != null)
            {
                for (int i = 1; i <= 6; i++)
                {
                    combos.Add((FCcomboBox)speedGeoPage?.GetProperTabItems().Find(x => x.VarIdObject.Name == $"ALGX_SPEED_GEO1_{i}" && x is FCcomboBox));
                    combos.Add((FCcomboBox)speedGeoPage?.GetProperTabItems().Find(x => x.VarIdObject.Name == $"ALGX_SPEED_GEO2_{i}" && x is FCcomboBox));
                }
            }
            
            return combos.FindAll(x => x != null);
        }

        /// <summary>
        /// Draws every stored shape without clearing the overlays first.
        /// </summary>
        public static void AddGeofencesToMap()
        {
            foreach (KeyValuePair<int, Shape> s in CurrentGeofenceList)
            {
                AddToMap(s.Value);
            }
        }

        /// <summary>
        /// Sends each shape to its overlay by type. Any other type, such as NOT_SET or QUADRANGLE,
        /// is not drawn.
        /// </summary>
        public static void AddToMap(Shape s)
        {
            switch (s.GeofenceType)
            {
                case GeofenceType.CIRCLE:
                    CircleOverlay.Markers.Add(((Circle)s).CreateGmapCircle());
                    break;
                case GeofenceType.DEMO_POINT:
                    MarkerOverlay.Markers.Add(((DemoPoint)s).CreateGoogleMarker(s.Name, GMarkerGoogleType.red));
                    break;
                case GeofenceType.POLYGON:
                    PolygonOverlay.Polygons.Add(((Polygon)s).GPolygon);
                    break;
            }
        }

        /// <summary>
        /// GeofenceEditorIsClosing is true only while the merge and the table rewrite run. The loop
        /// only inserts or replaces entries by Id. Entries leave the dictionary through
        /// RemoveFromLists, which the Remove* methods call.
        /// </summary>
        private static void UpdateListAfterClosing(GeofenceEditor gEdit)
        {
            GeofenceEditorIsClosing = true;
            foreach (Shape s in gEdit.GeofenceList)
            {
                if (CurrentGeofenceList.ContainsKey(s.Id))
                {
                    CurrentGeofenceList[s.Id] = s;
                }
                else
                {
                    CurrentGeofenceList.Add(s.Id, s);
                }
            }
            ShowOnList(gEdit.GeofenceList);
            GeofenceEditorIsClosing = false;
        }
        
        /// <summary>
        /// Deletes Data.gmdb under TileDBv5\en in each cache directory. The first failure logs one
        /// message and skips the remaining directories.
        /// </summary>
        private static void ClearOldCache()
        {
            try
            {
                foreach (string dir in mainForm.CacheDirectories)
                {
                    if (File.Exists(dir + "\\TileDBv5\\en\\Data.gmdb"))
                    {
                        File.Delete(dir + "\\TileDBv5\\en\\Data.gmdb");
                    }
                }
            }
            catch
            {
                mainForm.AddToLog("Произошла ошибка при удалении старого кеша");
            }
        }

        private static void CheckIfEdited(List<Shape> shapes)
        {
            int firstGeoId = 754;
            int lastGeoId = 1103;

            List<FCtabItem> items = new List<FCtabItem>();
            items = mainForm.GetTabPage(TabPages.Geofences).GetProperTabItems();
            int start = items.FindIndex(x => x.TrackerVarId == firstGeoId.ToString()); ;
            int end = items.FindIndex(x => x.TrackerVarId == lastGeoId.ToString());

            for (int i = start; i <= end; i++)
            {
            }
        }

        /// <summary>
        /// Fills CurrentGeofenceList without drawing anything, then shows the unknown-type warning
        /// if needed. It returns false at the first rejected circle, demo-point or unset row. A
        /// rejected polygon does not stop the scan.
        /// </summary>
        public static bool FillGeoListFromTable1()
        {
            List<FCtabItem> items = new List<FCtabItem>();
            items = mainForm.GetTabPage(TabPages.Geofences).GetProperTabItems();
            int startIndex = items.FindIndex(x => x.VarIdObject.Id == (VarId)firstGeoId);
            int endIndex = items.FindIndex(x => x.VarIdObject.Id == LastGeoVarId);

            for (int i = startIndex; i <= endIndex; i++)
            {
                // Each geofence is recognised by its _NAME item. Its ID, TYPE, LAT, LON, OPT1 and
                // OPT2 items sit 10, 20, 30, 40, 50 and 60 items after it in the list.
                if (items[i].TvarName.Contains("_NAME"))
                {
                    GeofenceType type = GetGeoType(items, i);

                    if (type == GeofenceType.POLYGON)
                    {
                        AddPolygonPointsToList1(items, i);
                    }
                    else if (type == GeofenceType.QUADRANGLE)
                    {
                        // Quadrangle rows are skipped and never stored.
                        continue;
                    }
                    else if (!AddRowToList1(items, i))
                    {
                        return false;
                    }
                }
            }
            ShowWarning();
            return true;
        }

        /// <summary>
        /// The warning is shown at most once per flag set, because the flag is cleared before the
        /// message box opens.
        /// </summary>
        public static void ShowWarning()
        {
            if(UnknownGeofence)
            {
                UnknownGeofence = false;
                MessageBox.Show("В конфигурации были обнаружены геозоны неизвестного типа - они не будут использованы. Убедитесь, что Вы используете конфигуратор последней версии.",
                    "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// A name item whose variable name lacks "GEO" fails the whole read. An empty name marks an
        /// unused row: its seven fields are cleared and the row counts as accepted.
        /// </summary>
        static private bool AddRowToList1(List<FCtabItem> items, int index)
        {
            if (!items[index].TvarName.Contains("GEO"))
            {
                return false;
            }

            string name = GetName(items, index);
            int id = NotSettedParam;
            GeofenceType type = GeofenceType.NOT_SET;
            double lat = -181;
            double lon = -181;
            int rad = NotSettedParam;
            int speed = 0;

            if (!string.IsNullOrEmpty(name))
            {
                id = GetId(items, index);
                type = GetGeoType(items, index);
                lat = GetLat(items, index);
                lon = GetLon(items, index);
                rad = GetRad(items, index, type);
                speed = GetSpeed(items, index);
            }
            else
            {
                ClearItem(items, Convert.ToInt32(items[index].TrackerVarId));

                return true;
            }

            return TryAddToList(index, id, type, lat, lon, name, rad, speed, null);
        }

        /// <summary>
        /// A polygon spans several table rows that share the same ID value. The first row reached
        /// reads every vertex; later rows find the id already in the dictionary and return at once.
        /// An id of 0 is skipped as well.
        /// </summary>
        static private bool AddPolygonPointsToList1(List<FCtabItem> items, int startIndex)
        {
            int id = GetId(items, startIndex);
            if (PolygonAlreadyExists(id) || id == 0)
            {
                return true;
            }

            string name = GetName(items, startIndex);
            int rad = NotSettedParam;
            int speed = 0;
            double lat = -181;
            double lon = -181;

            // Every item whose variable name contains _ID is cast to FCnumericUpDown. Those items
            // holding this polygon's id are its vertex rows, in table order.
            var allPolyIds = items.FindAll(x => x.TvarName.Contains("_ID"));

            var currentPolyIds = allPolyIds.FindAll(x => ((FCnumericUpDown)x).GetNumericUpDownValue() == id);
            
            if (!string.IsNullOrEmpty(name))
            {
                speed = GetSpeed(items, startIndex);

                List<PointLatLng> points = new List<PointLatLng>();

                for (int i = 0; i < currentPolyIds.Count; i++)
                {
                    // Each vertex's name item lies MinRad (10) items before its _ID item, and
                    // GetLat and GetLon add their own offsets from there. After the loop, lat, lon
                    // and startIndex belong to the last vertex, and those are what TryAddToList
                    // validates and reports.
                    startIndex = items.FindIndex(x => x.VarIdObject.Id == currentPolyIds[i].VarIdObject.Id);

                    lat = GetLat(items, startIndex - MinRad);
                    lon = GetLon(items, startIndex - MinRad);
                    
                    points.Add(new PointLatLng(lat, lon));
                }

                TryAddToList(startIndex, id, GeofenceType.POLYGON, lat, lon, name, rad, speed, points);
            }
            else
            {
                // An empty name clears every row whose numeric item holds this id.
                for (int i = 0; i < currentPolyIds.Count; i++)
                {
                    ClearItems(items, id);
                }
            }
            return true;
        }
          
        /// <summary>
        /// Validates one geofence and, on success, stores it without drawing. Coordinates are
        /// checked after rounding to six decimals through a string round trip, but the unrounded
        /// values are stored. Dictionary.Add throws if the id is already present. Any rejection
        /// except a polygon with too few points clears every overlay and logs the geofence number.
        /// </summary>
        static private bool TryAddToList(int index, int id, GeofenceType type, double lat, double lon, string name, int rad, int speed, List<GMap.NET.PointLatLng> points)
        {
            double round_lat = Convert.ToDouble(lat.ToString("f6"));
            double round_lon = Convert.ToDouble(lon.ToString("f6"));

            switch (type)
            {
                case GeofenceType.CIRCLE:
                    // A circle also needs a radius from 10 to 65000. The 65535 that GetRad returns
                    // for a missing or invalid radius fails this check.
                    if (IsLatValid(round_lat) && IsLonValid(round_lon) && name != "" && rad != NotSettedParam && IsRadValid(rad))
                    {
                        Circle circle = new Circle(id, lat, lon, name, rad, Color.Green, speed);
                        CurrentGeofenceList.Add(id, circle);
                        return true;
                    }
                    break;
                case GeofenceType.DEMO_POINT:
                    if (IsLatValid(round_lat) && IsLonValid(round_lon) && name != "")
                    {
                        DemoPoint demoPoint = new DemoPoint(id, lat, lon, name, speed);
                        CurrentGeofenceList.Add(id, demoPoint);
                        return true;
                    }
                    break;
                case GeofenceType.POLYGON:
                    if (IsLatValid(round_lat) && IsLonValid(round_lon) && name != "")
                    {
                        // Fewer than three vertices returns false without clearing the overlays or
                        // logging.
                        if (points.Count < 3)
                        {
                            return false;
                        }
                        else
                        {
                            Polygon polygon = new Polygon(id, name, points, Color.Black, speed);
                            CurrentGeofenceList.Add(id, polygon);
                            return true;
                        }
                    }
                    break;
                case GeofenceType.NOT_SET:
                    // A row whose rounded coordinates are both 225, whose OPT is 65535 and whose
                    // name is empty counts as an unused slot. Otherwise, any row with real
                    // coordinates and a non-zero id is accepted but not stored, and sets
                    // UnknownGeofence. For example, type NOT_SET, id 5, lat 10, lon 20 raises the
                    // warning later.
                    if (round_lat == UnsettedCoordinate && round_lon == UnsettedCoordinate && rad == UnsettedOPT && type == GeofenceType.NOT_SET && name == "")
                    {
                        return true;
                    }
                    else if (lat != NotSettedParam && lon != NotSettedParam && id != 0)
                    {
                        UnknownGeofence = true;
                        return true;
                    }
                    break;
            }
            ClearOverlays();
            mainForm.AddToLog("Обнаружены ошибки в параметрах геозоны №" + GetGeofenceNum(index) + "!");

            return false;
        }

        /// <summary>
        /// Same scan as FillGeoListFromTable1, but shapes are also drawn on the overlays and no
        /// warning is shown at the end.
        /// </summary>
        public static bool FillGeoListFromTable()
        {
            List<FCtabItem> items = new List<FCtabItem>();
            items = mainForm.GetTabPage(TabPages.Geofences).GetProperTabItems();
            int startIndex = items.FindIndex(x => x.VarIdObject.Id == (VarId)firstGeoId);
            int endIndex = items.FindIndex(x => x.VarIdObject.Id == LastGeoVarId);

            for (int i = startIndex; i <= endIndex; i++)
            {
                if (items[i].TvarName.Contains("_NAME"))
                {
                    GeofenceType type = GetGeoType(items, i);

                    if (type == GeofenceType.POLYGON)
                    {
                        AddPolygonPointsToList(items, i);
                    }
                    else if (type == GeofenceType.QUADRANGLE)
                    {
                        continue;
                    }
                    else if (!AddRowToList(items, i))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Same vertex collection as AddPolygonPointsToList1. It goes through TryAddToListAndMap,
        /// which does not check the vertex count, and its result is not passed on: this method
        /// always returns true.
        /// </summary>
        static private bool AddPolygonPointsToList(List<FCtabItem> items, int startIndex)
        {
            int id = NotSettedParam;
            int rad = NotSettedParam;
            double lat = -181;
            double lon = -181;
            int speed = 0;

            id = GetId(items, startIndex);
            if (PolygonAlreadyExists(id) || id == 0)
            {
                return true;
            }

            string name = GetName(items, startIndex);

            var allPolyIds = items.FindAll(x => x.TvarName.Contains("_ID"));

            var currentPolyIds = allPolyIds.FindAll(x => ((FCnumericUpDown)x).GetNumericUpDownValue() == id);

            if (!string.IsNullOrEmpty(name))
            {
                speed = GetSpeed(items, startIndex);

                List<PointLatLng> points = new List<PointLatLng>();

                for (int i = 0; i < currentPolyIds.Count; i++)
                {
                     startIndex = items.FindIndex(x => x.VarIdObject.Id == currentPolyIds[i].VarIdObject.Id);

                    lat = GetLat(items, startIndex - MinRad);
                    lon = GetLon(items, startIndex - MinRad);

                    points.Add(new PointLatLng(lat, lon));
                }

                TryAddToListAndMap(startIndex, id, GeofenceType.POLYGON, lat, lon, name, rad, speed, points);
            }
            else
            {
                for (int i = 0; i < currentPolyIds.Count; i++)
                {
                    ClearItems(items, id);
                }
            }
            return true;
        }

        static private bool PolygonAlreadyExists(int id)
        {
            return CurrentGeofenceList.ContainsKey(id);
        }

        /// <summary>
        /// For each numeric item holding id, it clears the row whose name variable id is one less
        /// than that item's. SetValue writes the id at startId + 1, so the name sits one below it.
        /// </summary>
        public static void ClearItems(List<FCtabItem> items, int id)
        {
            foreach (var item in items)
            {
                if (item is FCnumericUpDown x && x.GetNumericUpDownValue() == id)
                {
                    ClearItem(items, Convert.ToInt32(x.TrackerVarId) - 1);
                }
            }
        }

        /// <summary>
        /// Same rules as AddRowToList1, except that accepted shapes are also drawn.
        /// </summary>
        static private bool AddRowToList(List<FCtabItem> items, int index)
        {
            if (!items[index].TvarName.Contains("GEO"))
            {
                return false;
            }

            string name = GetName(items, index);
            int id = NotSettedParam;
            GeofenceType type = GeofenceType.NOT_SET;
            double lat = -181;
            double lon = -181;
            int rad = NotSettedParam;
            int speed = 0;

            if (!string.IsNullOrEmpty(name))
            {
                id = GetId(items, index);
                type = GetGeoType(items, index);
                lat = GetLat(items, index);
                lon = GetLon(items, index);
                rad = GetRad(items, index, type);
                speed = GetSpeed(items, index);
            }
            else
            {
                ClearItem(items, Convert.ToInt32(items[index].TrackerVarId));

                return true;
            }

            return TryAddToListAndMap(index, id, type, lat, lon, name, rad, speed, null);
        }

        static private string GetName(List<FCtabItem> items, int index)
        {
            // The name is the data control's text, so an empty text box means an unused row.
            return items[index].GetVarDataControl().Text;
        }

        /// <summary>
        /// Returns the sentinel when the item 10 positions on is not an _ID field.
        /// </summary>
        static private int GetId(List<FCtabItem> items, int index)
        {
            if (items[index + 10].TvarName.Contains("_ID"))
            {
                return ((FCnumericUpDown)items[index + 10]).GetNumericUpDownValue();
            }

            return NotSettedParam;
        }

        /// <summary>
        /// The type comes from the combobox's SelectedValue at offset 20. A NOT_SET selection marks
        /// the field as incorrectly read. A missing _TYPE item returns NOT_SET without marking
        /// anything.
        /// </summary>
        static private GeofenceType GetGeoType(List<FCtabItem> items, int index)
        {
            if (items[index + 20].TvarName.Contains("_TYPE"))
            {
                GeofenceType type = (GeofenceType)Convert.ToInt32(((ComboBox)items[index + 20].GetVarDataControl()).SelectedValue);

                if (type == GeofenceType.NOT_SET)
                {
                    items[index + 20].SetBackColor(FCtabItem.IncorrectReadedColor);
                }
                else
                {
                    return type;
                }
            }

            return GeofenceType.NOT_SET;
        }

        /// <summary>
        /// If the control's DoubleValue is non-zero, that value is used and then reset to 0, so a
        /// second read of the same row falls back to the text. A latitude of exactly 0 is therefore
        /// always taken from the text. For example, 85.0000004 rounds to 85.000000, passes the
        /// range check, and the unrounded value is returned. On failure the field is marked and the
        /// sentinel is returned.
        /// </summary>
        static private double GetLat(List<FCtabItem> items, int index)
        {
            string lat = "";
            double doubleLat;

            if (items[index + 30].TvarName.Contains("_LAT"))
            {
                if(((FCtextEdit)items[index + 30]).DoubleValue == 0)
                {
                    lat = (items[index + 30].GetVarDataControl().Text);
                }
                else
                {
                    lat = ((FCtextEdit)items[index + 30]).DoubleValue.ToString();
                    ((FCtextEdit)items[index + 30]).DoubleValue = 0;
                }
                
                if (IsCoordinateStringValid(lat))
                {
                    doubleLat = Convert.ToDouble(CulturalTransform.ReplaceSeparator(lat));

                    if (IsLatValid(Convert.ToDouble(doubleLat.ToString("f6"))))
                    {
                        return doubleLat;
                    }
                }
            }

            items[index + 30].SetBackColor(FCtabItem.IncorrectReadedColor);

            return NotSettedParam;
        }

        /// <summary>
        /// Rejects empty text, more than one '.', more than one '-', and a first character that is
        /// neither a digit nor a '-' followed by at least one more character. The rest is left to
        /// double.TryParse after separator replacement. For example, "-" fails the first-character
        /// test, while "1-2" passes the character checks and then fails the parse.
        /// </summary>
        public static bool IsCoordinateStringValid(string coordinates)
        {
            if (string.IsNullOrEmpty(coordinates)) return false;
            if (coordinates.Count(x => x == '.') > 1) return false;

            if (coordinates.Count(x => x == '-') > 1) return false;

            if (!(char.IsDigit(coordinates[0]) || (coordinates[0] == '-' && coordinates.Length >= 2))) return false;

            if (!double.TryParse(CulturalTransform.ReplaceSeparator(coordinates), out _)) return false;

            return true;
        }

        /// <summary>
        /// Same rules as GetLat, applied to the item at offset 40 and the longitude range.
        /// </summary>
        static private double GetLon(List<FCtabItem> items, int index)
        {
            string lon = "";
            double doubleLon;

            if (items[index + 40].TvarName.Contains("_LON"))
            {
                if(((FCtextEdit)items[index + 40]).DoubleValue == 0)
                {
                    lon = (items[index + 40].GetVarDataControl().Text);
                }
                else
                {
                    lon = ((FCtextEdit)items[index + 40]).DoubleValue.ToString();
                    ((FCtextEdit)items[index + 40]).DoubleValue = 0;
                }

                if (IsCoordinateStringValid(lon))
                {
                    doubleLon = Convert.ToDouble(CulturalTransform.ReplaceSeparator(lon));

                    if (IsLonValid(Convert.ToDouble(doubleLon.ToString("f6"))))
                    {
                        return doubleLon;
                    }
                }
            }

            items[index + 40].SetBackColor(FCtabItem.IncorrectReadedColor);

            return NotSettedParam;
        }

        /// <summary>
        /// Only circles read a radius. Every other type, a missing _OPT1 item, an empty radius, or
        /// a radius outside 10 to 65000 ends in 65535, and the last two cases also mark the field.
        /// Non-numeric text makes Convert.ToInt32 throw a FormatException.
        /// </summary>
        static private int GetRad(List<FCtabItem> items, int index, GeofenceType type)
        {
            string radius = "";
            if (items[index + 50].TvarName.Contains("_OPT1"))
            {
                radius = items[index + 50].GetVarDataControl().Text;

                if (type == GeofenceType.CIRCLE)
                {
                    if (string.IsNullOrEmpty(radius))
                    {
                        items[index + 50].SetBackColor(FCtabItem.IncorrectReadedColor);
                    }
                    else
                    {
                        int rad = Convert.ToInt32(radius);

                        if (IsRadValid(rad))
                        {
                            return rad;
                        }
                        else
                        {
                            items[index + 50].SetBackColor(FCtabItem.IncorrectReadedColor);
                        }
                    }
                }
            }

            return (int)UnsettedOPT; //Коды в сообщениях от прибора
        }

        static private int GetSpeed(List<FCtabItem> items, int index)
        {
            if (items[index + 60].TvarName.Contains("_OPT2"))
            {
                // Converts the NumericUpDown's decimal value; Convert.ToInt32 rounds a fractional
                // value to the nearest even integer.
                return Convert.ToInt32(((NumericUpDown)items[index + 60].GetVarDataControl()).Value);
            }

            return 0;
        }

        /// <summary>
        /// Integer arithmetic: with d = varId - 4, the result is d % 10 plus ((d / 10) * 10) / 7.
        /// For example, 77 gives 3 + 70 / 7 = 13, and 24 gives 0 + 20 / 7 = 2.
        /// </summary>
        static private int GetIndexByVarId(int varId)
        {
            return ((varId - 4) % 10) + ((varId - 4) / 10) * 10 / 7;
        }

        /// <summary>
        /// Returns the lowest id from 1 to MaxGeofencesCount that no stored shape uses, or -1 if
        /// all are taken. For example, stored Ids {1, 2, 4} give 3.
        /// </summary>
        static private int GetFreeId()
        {
            int result = -1;

            bool found = false;

            for (int i = 1; i <= MaxGeofencesCount; i++)
            {
                found = false;
                for (int j = 0; j < CurrentGeofenceList.Count; j++)
                {
                    if (CurrentGeofenceList.Values.ElementAt(j).Id == i)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    result = i;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Same checks as TryAddToList, but each accepted shape is also added to its overlay.
        /// Polygons have no vertex-count check. NOT_SET is accepted only when every value is still
        /// its sentinel and the name is empty. Any rejection clears all overlays and logs the
        /// geofence number.
        /// </summary>
        static private bool TryAddToListAndMap(int index, int id, GeofenceType type, double lat, double lon, string name, int rad, int speed, List<GMap.NET.PointLatLng> points)
        {
            double round_lat = Convert.ToDouble(lat.ToString("f6"));
            double round_lon = Convert.ToDouble(lon.ToString("f6"));

            switch (type)
            {
                case GeofenceType.CIRCLE:
                    if (IsLatValid(round_lat) && IsLonValid(round_lon) && name != "" && rad != NotSettedParam && IsRadValid(rad))
                    {
                        Circle circle = new Circle(id, lat, lon, name, rad, Color.Green, speed);
                        CurrentGeofenceList.Add(id, circle);
                        CircleOverlay.Markers.Add(circle.CreateGmapCircle());
                        return true;
                    }
                    break;
                case GeofenceType.DEMO_POINT:
                    if (IsLatValid(round_lat) && IsLonValid(round_lon) && name != "")
                    {
                        DemoPoint demoPoint = new DemoPoint(id, lat, lon, name, speed);
                        CurrentGeofenceList.Add(id, demoPoint);
                        MarkerOverlay.Markers.Add(demoPoint.CreateGoogleMarker(name, GMarkerGoogleType.red));
                        return true;
                    }
                    break;
                case GeofenceType.POLYGON:
                    if (IsLatValid(round_lat) && IsLonValid(round_lon) && name != "")
                    {
                        Polygon polygon = new Polygon(id, name, points, Color.Black, speed);
                        CurrentGeofenceList.Add(id, polygon);
                        PolygonOverlay.Polygons.Add(polygon.GPolygon);
                        return true;
                    }
                    break;
                case GeofenceType.NOT_SET:
                    if(lat == NotSettedParam && lon == NotSettedParam && rad == NotSettedParam && type == GeofenceType.NOT_SET && name == "")
                    {
                        return true;
                    }
                    break;
            }

            ClearOverlays();
            mainForm.AddToLog("Обнаружены ошибки в параметрах геозоны №" + GetGeofenceNum(index) + "!");

            return false;
        }

        /// <summary>
        /// Empties all four shared overlays, including circle centre markers and polygon vertex
        /// markers.
        /// </summary>
        public static void ClearOverlays()
        {
            CircleOverlay.Clear();
            CenterMarkerOverlay.Clear();
            MarkerOverlay.Clear();
            PolygonOverlay.Clear();
        }

        /// <summary>
        /// Counts vertex markers in the polygon overlay, not polygons.
        /// </summary>
        public static int CountAllPolygonsPoints()
        {
            return PolygonOverlay.Markers.Count;
        }

        /// <summary>
        /// Circle center markers and the polygons themselves are not included in this sum.
        /// </summary>
        public static int CountAllPointsAndGeofences()
        {
            return CircleOverlay.Markers.Count + MarkerOverlay.Markers.Count + PolygonOverlay.Markers.Count;
        }

        /// <summary>
        /// Callers pass a list index; the result is GetIndexByVarId of it, plus 1, which is the
        /// number used in the log message.
        /// </summary>
        static private int GetGeofenceNum(int index)
        {
            return GetIndexByVarId(index) + 1;
        }

        /// <summary>
        /// Writes the shapes in ascending Id order. A polygon takes one slot per vertex, so the
        /// slot counter advances by its vertex count. Slot n maps to firstGeoId + (n % 10) * 7 + (n
        /// / 10) * 70; for example, slot 13 gives 754 + 21 + 70 = 845.
        /// </summary>
        static private void ShowOnList(List<Shape> shapes)
        {
            var items = mainForm.GetTabPage(TabPages.Geofences).GetProperTabItems();

            int newGeofenceIndex = 0;

            foreach (var s in CurrentGeofenceList.OrderBy(x => x.Value.Id))
            {
                int repetitions = 1;

                if (s.Value.GeofenceType == GeofenceType.POLYGON)
                {
                    repetitions = ((Polygon)s.Value).Points.Count;
                }

                int referenceId = firstGeoId;
                int pos = referenceId + (newGeofenceIndex % 10 * 7) + ((newGeofenceIndex / 10) * 70);

                SetValue(CurrentGeofenceList[s.Value.Id], firstGeoId, lastGeoId, items, pos, repetitions);

                newGeofenceIndex += repetitions;
            }
        }

        /// <summary>
        /// A null on either side gives false; otherwise Shape.Equals decides.
        /// </summary>
        static private bool ShapesAreEqual(Shape s1, Shape s2)
        {
            if (s1 == null || s2 == null)
            {
                return false;
            }
            else
            {
                return s1.Equals(s2);
            }
        }

        /// <summary>
        /// Resets the seven field items to white for a number of consecutive rows equal to
        /// repetitions. The rows start at the item whose TrackerVarId equals pos, using the same
        /// 10-item field spacing.
        /// </summary>
        static private void ClearBackColor(List<FCtabItem> items, int pos, int repetitions)
        {
            int startIndex = items.FindIndex(x => x.TrackerVarId == pos.ToString());

            for (int i = 0; i < repetitions; i++)
            {
                items[startIndex + i].SetBackColor(Color.White);
                items[startIndex + 10 + i].SetBackColor(Color.White);
                items[startIndex + 20 + i].SetBackColor(Color.White);
                items[startIndex + 30 + i].SetBackColor(Color.White);
                items[startIndex + 40 + i].SetBackColor(Color.White);
                items[startIndex + 50 + i].SetBackColor(Color.White);
                items[startIndex + 60 + i].SetBackColor(Color.White);
            }
        }

        /// <summary>
        /// pos must match an item's TrackerVarId. Otherwise FindIndex gives -1 and the indexer
        /// throws ArgumentOutOfRangeException. The seven fields cleared are the ones at steps of 10
        /// from that item.
        /// </summary>
        public static void ClearItem(List<FCtabItem> items, int pos)
        {
            int startIndex = items.FindIndex(x => x.TrackerVarId == pos.ToString());

            items[startIndex].ClearParam();
            items[startIndex + 10].ClearParam();
            items[startIndex + 20].ClearParam();
            items[startIndex + 30].ClearParam();
            items[startIndex + 40].ClearParam();
            items[startIndex + 50].ClearParam();
            items[startIndex + 60].ClearParam();
        }

        /// <summary>
        /// Encodes each field with a format code: "s" for the name, "w" for id and type, "f" for
        /// coordinates and "l" for speed and OPT. OPT holds the radius for a circle, 65535 for a
        /// demo point, and the vertex count for a polygon. Other types leave OPT1 untouched.
        /// </summary>
        static private void SetValue(Shape s, int startId, int endId, List<FCtabItem> items, int pos, int repetitions)
        {
            List<byte> newName = mainForm.GetListByteFromString(s.Name, "s", new VarIdClass(startId.ToString()));
            List<byte> newId = mainForm.GetListByteFromString(s.Id.ToString(), "w", new VarIdClass((startId + 1).ToString()));
            List<byte> newType = mainForm.GetListByteFromString(((int)s.GeofenceType).ToString(), "w", new VarIdClass((startId + 2).ToString()));
            List<byte> newLat = mainForm.GetListByteFromString(s.Lat.ToString(), "f", new VarIdClass((startId + 3).ToString()));
            List<byte> newLon = mainForm.GetListByteFromString(s.Lon.ToString(), "f", new VarIdClass((startId + 4).ToString()));
            List<byte> newSpeed = mainForm.GetListByteFromString(s.Speed.ToString(), "l", new VarIdClass((startId + 5).ToString()));
            List<byte> newOpt = null;

            switch (s.GeofenceType)
            {
                case GeofenceType.CIRCLE:
                    newOpt = mainForm.GetListByteFromString(((Circle)s).Radius.ToString(), "l", new VarIdClass((startId + 5).ToString()));
                    break;
                case GeofenceType.DEMO_POINT:
                    newOpt = mainForm.GetListByteFromString("65535", "l", new VarIdClass((startId + 5).ToString()));
                    break;
                case GeofenceType.POLYGON:
                    newOpt = mainForm.GetListByteFromString(((Polygon)s).PointsCount.ToString(), "l", new VarIdClass((startId + 5).ToString()));
                    break;
            }

            int index = items.FindIndex(x => x.TrackerVarId == pos.ToString());

            // The target row is the first FCtextEdit with empty text. This relies on
            // ClearGeofenceTable having emptied the table and on earlier calls filling rows in
            // order. The geofence number n is parsed from that item's name, which must have the
            // form GEO<n>_NAME.
            index = items.FindIndex(x => { if (x is FCtextEdit xx && xx.GetText() == string.Empty) return true; return false; });
            int geoNum = Convert.ToInt32(items[index].TvarName.Replace("GEO", "").Replace("_NAME", ""));

            // Polygons write one row per vertex, each with its own coordinates. Name, id, type,
            // OPT and speed are repeated in every row, and n advances after each row.
            for (int i = 0; i < repetitions; i++)
            {
                if (s.GeofenceType == GeofenceType.POLYGON)
                {
                    newLat = mainForm.GetListByteFromString(((Polygon)s).Points[i].Lat.ToString(), "f", new VarIdClass((startId + 3).ToString()));
                    newLon = mainForm.GetListByteFromString(((Polygon)s).Points[i].Lng.ToString(), "f", new VarIdClass((startId + 4).ToString()));
                }

                SetValue(items.Find(x => x.TvarName == $"GEO{geoNum}_NAME"), newName);
                SetValue(items.Find(x => x.TvarName == $"GEO{geoNum}_ID"), newId);
                SetValue(items.Find(x => x.TvarName == $"GEO{geoNum}_TYPE"), newType);
                SetValue(items.Find(x => x.TvarName == $"GEO{geoNum}_LAT"), newLat);
                SetValue(items.Find(x => x.TvarName == $"GEO{geoNum}_LON"), newLon);

                if(newOpt != null)
                {
                    SetValue(items.Find(x => x.TvarName == $"GEO{geoNum}_OPT1"), newOpt);
                }

                SetValue(items.Find(x => x.TvarName == $"GEO{geoNum}_OPT2"), newSpeed);

                geoNum++;
            }
        }

        /// <summary>
        /// Writes the bytes under the item's own TrackerVarId and marks it with the changed colour.
        /// </summary>
        static private void SetValue(FCtabItem item, List<byte> value)
        {
            item.SetValue(value, item.TrackerVarId);
            item.SetBackColor(FCtabItem.ChangedColor);
        }

        /// <summary>
        /// Clears every item between the items for firstGeoId and lastGeoId, both ends included,
        /// matched by TrackerVarId text.
        /// </summary>
        static private void ClearGeofenceTable()
        {
            List<FCtabItem> items = new List<FCtabItem>();
            items = mainForm.GetTabPage(TabPages.Geofences).GetProperTabItems();
            int start = items.FindIndex(x => x.TrackerVarId == firstGeoId.ToString()); ;
            int end = items.FindIndex(x => x.TrackerVarId == lastGeoId.ToString());

            for (int i = start; i <= end; i++)
            {
                items[i].ClearParam();
            }
        }

        /// <summary>
        /// Both latitude bounds are inclusive: -85 to 85.
        /// </summary>
        static public bool IsLatValid(double lat)
        {
            return (lat >= MinLat && lat <= MaxLat);
        }

        /// <summary>
        /// Both longitude bounds are inclusive: -179.9 to 179.9.
        /// </summary>
        static public bool IsLonValid(double lon)
        {
            return (lon >= MinLon && lon <= MaxLon);
        }

        /// <summary>
        /// Inclusive, so 10 and 65000 are valid.
        /// </summary>
        static public bool IsRadValid(int rad)
        {
            return (rad >= MinRad && rad <= MaxRad);
        }

        /// <summary>
        /// The projection returns kilometres; multiplying by 1000 gives metres.
        /// </summary>
        static public double GetDistance(PointLatLng p1, PointLatLng p2)
        {
            return GMapProviders.OpenStreetMap.Projection.GetDistance(p1, p2) * 1000;
        }

        /// <summary>
        /// Straight-line distance between two points in pixel space.
        /// </summary>
        private static double GetLocalDistance(GPoint p1, GPoint p2)
        {
            return Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
        }

        /// <summary>
        /// Polygons and vertex markers carry a GeofenceFields tag. An item with any other kind of
        /// tag makes the cast throw, and no match returns null.
        /// </summary>
        static public GMapPolygon GetPolygon(int id)
        {
            return PolygonOverlay.Polygons.ToList<GMapPolygon>().Find(x => ((GeofenceFields)x.Tag).Id == id);
        }

        static public List<GMapMarker> GetPolygonMarkers(int id)
        {
            return PolygonOverlay.Markers.ToList<GMapMarker>().FindAll(x => ((GeofenceFields)x.Tag).Id == id);
        }

        static public GMapMarker GetPolygonMarkerByIndexInList(int indexInGeoList)
        {
            return PolygonOverlay.Markers.ToList<GMapMarker>().Find(x => ((GeofenceFields)x.Tag).IndexInGeoList == indexInGeoList);
        }

        static public GMapMarkerCircle GetCircle(int id)
        {
            return (GMapMarkerCircle)CircleOverlay.Markers.ToList<GMapMarker>().Find(x => ((GeofenceFields)x.Tag).Id == id);
        }

        static public GMapMarker GetDemoPoint(int id)
        {
            return MarkerOverlay.Markers.ToList<GMapMarker>().Find(x => ((GeofenceFields)x.Tag).Id == id);
        }

        static public int GetDemoPointIndex(int id)
        {
            return MarkerOverlay.Markers.ToList<GMapMarker>().FindIndex(x => ((GeofenceFields)x.Tag).Id == id);
        }

        /// <summary>
        /// Center markers are tagged with the plain int id, not GeofenceFields.
        /// </summary>
        static public GMapMarker GetCircleCenter(int id)
        {
            return (GMapMarker)CenterMarkerOverlay.Markers.ToList<GMapMarker>().Find(x => (int)x.Tag == id);
        }

        static public int GetCircleIndex(int id)
        {
            return CircleOverlay.Markers.ToList<GMapMarker>().FindIndex(x => ((GeofenceFields)x.Tag).Id == id);
        }

        /// <summary>
        /// Removes the circle and its centre marker at the same index, so both overlays must keep
        /// circles and centres in matching order. An unknown id gives index -1, and RemoveAt then
        /// throws.
        /// </summary>
        static public void RemoveCircle(int id)
        {
            int index = GetCircleIndex(id);
            CircleOverlay.Markers.RemoveAt(index);
            CenterMarkerOverlay.Markers.RemoveAt(index);
            RemoveFromLists(id);
        }

        static public void RemoveDemoPoint(int id)
        {
            MarkerOverlay.Markers.Remove(GetDemoPoint(id));
            RemoveFromLists(id);
        }

        /// <summary>
        /// Removes every vertex marker of the polygon, then the polygon shape, then the dictionary
        /// entry.
        /// </summary>
        static public void RemovePolygon(int id)
        {
            List<GMapMarker> polygonMarkers = GetPolygonMarkers(id);
            foreach (GMapMarker m in polygonMarkers)
            {
                PolygonOverlay.Markers.Remove(m);
            }
            PolygonOverlay.Polygons.Remove(GetPolygon(id));
            RemoveFromLists(id);
        }

        /// <summary>
        /// Removes the entry only from CurrentGeofenceList; an absent id changes nothing.
        /// </summary>
        static public void RemoveFromLists(int id)
        {
            CurrentGeofenceList.Remove(id);
        }

        public static void FillCurrentGeofenceList()
        {
            FCtabPage geoPage = mainForm.GetTabPage(TabPages.Geofences);

            List<FCtabItem> items = new List<FCtabItem>();

            foreach (FCtabPage page in geoPage.subTabControl?.TabPages)
            {
                foreach (FCtabItem item in page.GetProperTabItems(true))
                {
                }
            }

            var geoIdItem = geoPage?.GetProperTabItems().Find(x => x.VarIdObject.Id == (VarId)70003);
        }

        /// <summary>
        /// Builds keys from a running slot counter instead of shape Ids, iterating in dictionary
        /// order, not sorted by Id as in ShowOnList. A polygon advances the counter by its vertex
        /// count. Slots 1 to 50 map to 60 + slot; later slots map to 152 + slot. For example, a
        /// circle, a four-vertex polygon and a demo point get keys 61, 62 and 66, and slot 51 would
        /// get 203.
        /// </summary>
        public static Dictionary<int, Shape> GetGeofenceDictionary()
        {
            Dictionary<int, Shape> pointsAndShapes = new Dictionary<int, Shape>();

            int pointId = 1;

            foreach (var dictElement in CurrentGeofenceList)
            {
                if (pointId <= 50)
                {
                    pointsAndShapes.Add(60 + pointId, dictElement.Value);
                }
                else
                {
                    pointsAndShapes.Add(152 + pointId, dictElement.Value);
                }

                if (dictElement.Value.GeofenceType == GeofenceType.POLYGON)
                {
                    pointId += ((Polygon)dictElement.Value).Points.Count;
                }
                else
                {
                    pointId++;
                }
            }

            return pointsAndShapes;
        }

        /// <summary>
        /// Every Algorithmix parameter combobox that currently selects geoId is reset to its
        /// default value.
        /// </summary>
        public static void RemoveGeofenceFromAlgIfSelected(int geoId)
        {
            foreach (var item in GetAlgorithmixParamsComboboxes())
            {
                if (item.IsGeofenceSelected(geoId))
                {
                    item.SetDefaultValue();
                }
            }
        }

        /// <summary>
        /// The four overlays are static, so their shapes outlive each editor form, and every new
        /// form shows whatever the overlays currently hold.
        /// </summary>
        public static GMapOverlay CircleOverlay = new GMapOverlay("Circles");

        public static GMapOverlay CenterMarkerOverlay = new GMapOverlay("CenterMarkers");

        public static GMapOverlay MarkerOverlay = new GMapOverlay("Markers");

        public static GMapOverlay PolygonOverlay = new GMapOverlay("Polygons");

        /// <summary>
        /// Keyed by Shape Id; Add throws on a duplicate id, so the readers check
        /// PolygonAlreadyExists before reading polygons.
        /// </summary>
        public static Dictionary<int, Shape> CurrentGeofenceList = new Dictionary<int, Shape>();

        /// <summary>
        /// First variable id of the geofence table. The readers also cast it to VarId to find their
        /// starting item.
        /// </summary>
        static private int firstGeoId = 754;
        /// <summary>
        /// Last variable id of the table for the current device flag, refreshed by
        /// UpdateValuesWhenDeviceConnected together with LastGeoVarId.
        /// </summary>
        static private int lastGeoId = mainForm.CurrentInterraction.IsFort114With100Geo ? 1865 : 1103;
        public static VarId LastGeoVarId = (VarId)(mainForm.CurrentInterraction.IsFort114With100Geo ? 1865 : 1103);
        /// <summary>
        /// Set by TryAddToList for rows of unknown type; ShowWarning reports and clears it.
        /// </summary>
        public static bool UnknownGeofence = false;
        /// <summary>
        /// True only while UpdateListAfterClosing merges and rewrites the table.
        /// </summary>
        public static bool GeofenceEditorIsClosing = false;
    }
}
