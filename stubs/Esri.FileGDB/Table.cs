// Stands in for Esri's File Geodatabase API: a table or feature class, searched and edited as a
// GDAL layer.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Esri.FileGDB
{
    public enum RowInstance
    {
        Unique,
        Recycle
    }

    public class Table
    {
        private readonly IntPtr _hLayer;

        internal Table(IntPtr hLayer, FieldInfo fieldInformation)
        {
            _hLayer = hLayer;
            FieldInformation = fieldInformation;
        }

        public FieldInfo FieldInformation { get; }

        /// <summary>
        /// The where clause goes to GDAL as it is. sSubfields is "*" or a comma-separated list;
        /// listed fields keep their stored names, and a name that matches no field is left out.
        /// </summary>
        public EnumRows Search(string sSubfields, string sWhereClause, RowInstance eInstance)
        {
            if (Gdal.OGR_L_SetAttributeFilter(_hLayer, sWhereClause) != 0)
                throw new Exception(Gdal.LastError());

            FieldInfo rowFields = FieldInformation;
            if (sSubfields.Trim() != "*")
            {
                rowFields = new FieldInfo(sSubfields.Split(',')
                    .Select(s => FieldInformation.Find(s.Trim()))
                    .Where(f => f != null)
                    .ToList());
            }
            return new EnumRows(_hLayer, FieldInformation, rowFields, eInstance);
        }

        public void Delete(Row row)
        {
            if (Gdal.OGR_L_DeleteFeature(_hLayer, Gdal.OGR_F_GetFID(row.Feature)) != 0)
                throw new Exception(Gdal.LastError());
        }

        /// <summary>
        /// Writes the table's changes to disk.
        /// </summary>
        public void Close()
        {
            Gdal.OGR_L_SyncToDisk(_hLayer);
        }
    }

    public class EnumRows
    {
        private readonly IntPtr _hLayer;
        private readonly FieldInfo _tableFields;
        private readonly FieldInfo _rowFields;
        private readonly RowInstance _eInstance;

        internal EnumRows(IntPtr hLayer, FieldInfo tableFields, FieldInfo rowFields,
            RowInstance eInstance)
        {
            _hLayer = hLayer;
            _tableFields = tableFields;
            _rowFields = rowFields;
            _eInstance = eInstance;
        }

        /// <summary>
        /// Recycle hands out one Row object for every feature; Unique a new one each time. Either
        /// way a row's values can be read only until the next row comes.
        /// </summary>
        public IEnumerator<Row> GetEnumerator()
        {
            Row row = null;
            foreach (IntPtr hFeature in Gdal.Features(_hLayer))
            {
                if (row == null || _eInstance == RowInstance.Unique)
                    row = new Row(_tableFields, _rowFields);
                row.Feature = hFeature;
                yield return row;
            }
        }
    }
}
