/*
 * Shared helpers for the site: building dropdown item lists from DataTables, naming months from a
 * zero-based index, and reading GPS coordinates from image metadata as signed decimal degrees. The
 * remaining classes are plain data holders for dropdown search results, image payloads, paged
 * table data, map points and markers, and file listings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Drawing.Imaging;

namespace MIROLIX.SGR.Web.WebSite.Areas.SGR.Comun
{
    public class DataSelect2
    {
        public string id { get; set; }
        public string text { get; set; }
    }

    public class ImageBase64
    {
        public string image { get; set; }
        public long idImage { get; set; }
    }

    public class ResponseDataSelect2
    {
        /// <summary>
        /// Starts results empty, so callers can add items without a null check.
        /// </summary>
        public ResponseDataSelect2()
        {
            results = new List<DataSelect2>();
        }
        public List<DataSelect2> results { get; set; }
    }

    public class FunctionComun
    {

        /// <summary>
        /// When rows exist, it optionally sorts them by the orderByValue column, then prepends the
        /// default item marked selected unless defaultName or defaultValue is null. Each row
        /// becomes an item with drName as text and drValue as value, and the row whose value equals
        /// selectedValue is also marked selected. So a default item plus a match gives two selected
        /// items.
        /// </summary>
        public static List<SelectListItem> LoadSelectListItem(DataTable dt, string drName, string drValue, string defaultNoData, string selectedValue = null,
        string orderByValue = null, string defaultName = "- Seleccione -", string defaultValue = "")
        {
            var list = new List<SelectListItem>();

            if (dt != null && dt.Rows.Count > 0)
            {
                // Sorting copies the rows into a new table. The column must hold strings, or
                // Field<string> throws.
                if (orderByValue != null)
                    dt = dt.AsEnumerable().OrderBy(k => k.Field<string>(orderByValue)).CopyToDataTable();

                if (defaultName != null && defaultValue != null)
                    list.Add(new SelectListItem { Text = defaultName, Value = defaultValue, Selected = true });


                foreach (DataRow row in dt.Rows)
                    if (selectedValue == row[drValue].ToString())
                        list.Add(new SelectListItem { Text = row[drName].ToString(), Value = row[drValue].ToString(), Selected = true });
                    else
                        list.Add(new SelectListItem { Text = row[drName].ToString(), Value = row[drValue].ToString() });
            }
            else
            {
                // A null or empty table always yields these two items. With the default arguments
                // they are "- Seleccione -"/"0" unselected and "- Seleccione -"/"" selected.
                list.Add(new SelectListItem { Text = "- Seleccione -", Value = "0", Selected = false });
                list.Add(new SelectListItem { Text = defaultName, Value = defaultValue, Selected = true });
            }

            return list;
        }


        /// <summary>
        /// Maps 0 to Enero through 11 to Diciembre, so a DateTime.Month value must be reduced by
        /// one first. Any value outside 0–11 gives an empty string.
        /// </summary>
        public static string Mes(int mes)
        {
            switch (mes)
            {
                case 0: return "Enero";
                case 1: return "Febrero";
                case 2: return "Marzo";
                case 3: return "Abril";
                case 4: return "Mayo";
                case 5: return "Junio";
                case 6: return "Julio";
                case 7: return "Agosto";
                case 8: return "Septiembre";
                case 9: return "Octubre";
                case 10: return "Noviembre";
                case 11: return "Diciembre";
                default: return "";
            }
        }

        /// <summary>
        /// Passes property item 1 as the reference and item 2 as the value. If either is absent,
        /// GetPropertyItem throws ArgumentException and the method returns null.
        /// </summary>
        public static float? GetLatitude(System.Drawing.Image targetImg)
        {
            try
            {
                PropertyItem propItemRef = targetImg.GetPropertyItem(1);
                PropertyItem propItem = targetImg.GetPropertyItem(2);

                return (ExifGpsToFloat(propItemRef, propItem));
            }
            catch (ArgumentException)
            {
                return null;
            }
        }


        /// <summary>
        /// Works like GetLatitude, using items 3 and 4.
        /// </summary>
        public static float? GetLongitude(System.Drawing.Image targetImg)
        {
            try
            {
                PropertyItem propItemRef = targetImg.GetPropertyItem(3);
                PropertyItem propItem = targetImg.GetPropertyItem(4);

                return ExifGpsToFloat(propItemRef, propItem);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Decodes three unsigned rational pairs at byte offsets 0/4, 8/12 and 16/20 as degrees,
        /// minutes and seconds, then sums them as degrees. Example: 33/1, 30/1 and 36/1 give 33 +
        /// 30/60 + 36/3600 = 33.51, and reference S makes it -33.51. A zero denominator yields
        /// Infinity or NaN rather than an exception, because the division is in float.
        /// </summary>
        private static float ExifGpsToFloat(PropertyItem propItemRef, PropertyItem propItem)
        {
            uint degreesNumerator = BitConverter.ToUInt32(propItem.Value, 0);
            uint degreesDenominator = BitConverter.ToUInt32(propItem.Value, 4);
            float degrees = degreesNumerator / (float)degreesDenominator;

            uint minutesNumerator = BitConverter.ToUInt32(propItem.Value, 8);
            uint minutesDenominator = BitConverter.ToUInt32(propItem.Value, 12);
            float minutes = minutesNumerator / (float)minutesDenominator;

            uint secondsNumerator = BitConverter.ToUInt32(propItem.Value, 16);
            uint secondsDenominator = BitConverter.ToUInt32(propItem.Value, 20);
            float seconds = secondsNumerator / (float)secondsDenominator;

            float coordinate = degrees + (minutes / 60f) + (seconds / 3600f);

            // Only the first byte of the reference item is read. S and W negate the value; any
            // other letter leaves it positive.
            string gpsRef = System.Text.Encoding.ASCII.GetString(new byte[] { propItemRef.Value[0] });

            if (gpsRef == "S" || gpsRef == "W")
                coordinate = 0 - coordinate;

            return coordinate;
        }

        /// <summary>
        /// The caller sets the three counters. data holds one string array per row and starts
        /// empty.
        /// </summary>
        public class DataTableAjax
        {
            public DataTableAjax()
            {
                this.data = new List<string[]>();
            }
            public long draw { get; set; }
            public long recordsTotal { get; set; }
            public long recordsFiltered { get; set; }
            public List<string[]> data { get; set; }
        }
    }

    /// <summary>
    /// A point with decimal latitude and longitude.
    /// </summary>
    public class Map
    {
        public decimal lat { get; set; }
        public decimal lng { get; set; }
    }

    /// <summary>
    /// Holds a list of point arrays and starts it empty, so callers can append directly.
    /// </summary>
    public class Json_MapResponse
    {
        public Json_MapResponse()
        {
            this.data = new List<Map[]>();
        }
        public List<Map[]> data { get; set; }
    }

    /// <summary>
    /// One map marker: its title, color, linked attachment id and position.
    /// </summary>
    public class Json_MapMarkerResponse
    {
        public string title { get; set; }
        public string IdAttachment { get; set; }
        public string color { get; set; }
        public Map data { get; set; }

    }

    public class Files
    {
        public int id { get; set; }
        public string name { get; set; }
        public int size { get; set; }
        public int tipo { get; set; }
    }
}
