// Stands in for Esri's File Geodatabase API: field descriptions, read from the esriFieldType
// definitions that the geodatabase keeps in GDB_Items.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Esri.FileGDB
{
    /// <summary>
    /// In the order of the esriFieldType values that a definition names.
    /// </summary>
    public enum FieldType
    {
        SmallInteger,
        Integer,
        Single,
        Double,
        String,
        Date,
        OID,
        Geometry,
        BLOB,
        Raster,
        GUID,
        GlobalID,
        XML
    }

    internal record Field(string Name, FieldType Type, int Length, bool IsNullable);

    public class FieldInfo
    {
        private readonly List<Field> _fields;

        internal FieldInfo(List<Field> fields)
        {
            _fields = fields;
        }

        /// <summary>
        /// Every GPFieldInfoEx of a table's or feature class's XML definition.
        /// </summary>
        internal static FieldInfo FromDefinition(string sDefinition)
        {
            return new FieldInfo(XDocument.Parse(sDefinition).Descendants("GPFieldInfoEx")
                .Select(x => new Field(
                    x.Element("Name").Value,
                    Enum.Parse<FieldType>(
                        x.Element("FieldType").Value.Substring("esriFieldType".Length), true),
                    int.Parse(x.Element("Length").Value),
                    bool.Parse(x.Element("IsNullable").Value)))
                .ToList());
        }

        public int Count => _fields.Count;

        public string GetFieldName(int i) => _fields[i].Name;

        public FieldType GetFieldType(int i) => _fields[i].Type;

        public int GetFieldLength(int i) => _fields[i].Length;

        public bool GetFieldIsNullable(int i) => _fields[i].IsNullable;

        /// <summary>
        /// The field of that name, whatever its case, or null.
        /// </summary>
        internal Field Find(string sName)
        {
            return _fields.FirstOrDefault(
                f => string.Equals(f.Name, sName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
