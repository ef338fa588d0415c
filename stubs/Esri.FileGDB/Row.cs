// Stands in for Esri's File Geodatabase API: one row of a search, read from a GDAL feature.
using System;

namespace Esri.FileGDB
{
    public class Row
    {
        private readonly FieldInfo _tableFields;

        internal Row(FieldInfo tableFields, FieldInfo rowFields)
        {
            _tableFields = tableFields;
            FieldInformation = rowFields;
        }

        internal IntPtr Feature;

        public FieldInfo FieldInformation { get; }

        /// <summary>
        /// The OID is the feature's FID and never null; the geometry field is null where the
        /// feature has no geometry.
        /// </summary>
        public bool IsNull(string sName)
        {
            FieldType? eType = _tableFields.Find(sName)?.Type;
            if (eType == FieldType.OID) return false;
            if (eType == FieldType.Geometry) return Gdal.OGR_F_GetGeometryRef(Feature) == IntPtr.Zero;
            return Gdal.OGR_F_IsFieldSetAndNotNull(Feature, Index(sName)) == 0;
        }

        public string GetString(string sName) => Gdal.GetString(Feature, sName);

        public int GetInteger(string sName) => Gdal.OGR_F_GetFieldAsInteger(Feature, Index(sName));

        public short GetShort(string sName) => (short)GetInteger(sName);

        public double GetDouble(string sName) => Gdal.OGR_F_GetFieldAsDouble(Feature, Index(sName));

        public float GetFloat(string sName) => (float)GetDouble(sName);

        public DateTime GetDate(string sName)
        {
            Gdal.OGR_F_GetFieldAsDateTimeEx(Feature, Index(sName), out int iYear, out int iMonth,
                out int iDay, out int iHour, out int iMinute, out float fSecond, out int iTZFlag);
            return new DateTime(iYear, iMonth, iDay, iHour, iMinute, 0).AddSeconds(fSecond);
        }

        public Guid GetGUID(string sName) => Guid.Parse(GetString(sName));

        public string GetXML(string sName) => GetString(sName);

        public int GetOID() => (int)Gdal.OGR_F_GetFID(Feature);

        /// <summary>
        /// The value of the table's GlobalID field, whatever it is named.
        /// </summary>
        public Guid GetGlobalID()
        {
            for (int i = 0; i < _tableFields.Count; i++)
            {
                if (_tableFields.GetFieldType(i) == FieldType.GlobalID)
                    return GetGUID(_tableFields.GetFieldName(i));
            }
            throw new Exception("The table has no GlobalID field.");
        }

        private int Index(string sName) => Gdal.FieldIndex(Feature, sName);
    }
}
