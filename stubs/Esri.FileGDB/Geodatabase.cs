// Stands in for Esri's File Geodatabase API: a .gdb folder opened for update through GDAL's
// OpenFileGDB driver, with its catalog read from the GDB_Items and GDB_ItemTypes tables.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Esri.FileGDB
{
    public class Geodatabase
    {
        /// <summary>
        /// One row of GDB_Items, with the names of its type and of that type's parent type.
        /// </summary>
        private record Item(string Path, string Name, string Type, string ParentType, string Definition);

        private readonly IntPtr _hDataset;

        private Geodatabase(IntPtr hDataset)
        {
            _hDataset = hDataset;
        }

        public static Geodatabase Open(string sPath)
        {
            Gdal.CPLErrorReset();
            IntPtr hDataset = Gdal.GDALOpenEx(sPath,
                Gdal.GDAL_OF_VECTOR | Gdal.GDAL_OF_UPDATE | Gdal.GDAL_OF_VERBOSE_ERROR,
                new string[] { "OpenFileGDB", null }, null, null);
            // This stub throws a plain System.Exception carrying GDAL's last error message, which
            // names the path, where Esri's File Geodatabase API raises its own FileGDBException
            // with an error code.
            if (hDataset == IntPtr.Zero) throw new Exception(Gdal.LastError());
            return new Geodatabase(hDataset);
        }

        public void Close()
        {
            Gdal.GDALClose(_hDataset);
        }

        /// <summary>
        /// The catalog paths of the items of that type whose parent is sParentPath ("\" is the
        /// root).
        /// </summary>
        public string[] GetChildDatasets(string sParentPath, string sDatasetType)
        {
            return ReadCatalog()
                .Where(x => x.Type == sDatasetType && ParentPath(x.Path) == sParentPath)
                .Select(x => x.Path)
                .ToArray();
        }

        public string[] Domains =>
            ReadCatalog().Where(x => x.ParentType == "Domain").Select(x => x.Name).ToArray();

        public string GetDomainDefinition(string sDomainName)
        {
            Item domain = ReadCatalog().FirstOrDefault(
                x => x.ParentType == "Domain" && SameName(x, sDomainName));
            if (domain == null) throw new Exception("Domain " + sDomainName + " not found.");
            return domain.Definition;
        }

        public Table OpenTable(string sTableName)
        {
            Item table = ReadCatalog().FirstOrDefault(
                x => (x.Type == "Table" || x.Type == "Feature Class") && SameName(x, sTableName));
            if (table == null) throw new Exception("Table " + sTableName + " not found.");
            IntPtr hLayer = Gdal.GDALDatasetGetLayerByName(_hDataset, table.Name);
            if (hLayer == IntPtr.Zero) throw new Exception("Table " + sTableName + " not found.");
            return new Table(hLayer, FieldInfo.FromDefinition(table.Definition));
        }

        private static bool SameName(Item item, string sName)
        {
            return string.Equals(item.Name, sName, StringComparison.OrdinalIgnoreCase);
        }

        private static string ParentPath(string sPath)
        {
            int iSlash = sPath.LastIndexOf('\\');
            return iSlash <= 0 ? "\\" : sPath.Substring(0, iSlash);
        }

        /// <summary>
        /// Reads the whole catalog anew, so that it always shows what the geodatabase holds now.
        /// </summary>
        private List<Item> ReadCatalog()
        {
            Dictionary<string, (string Name, string ParentTypeID)> Types =
                new Dictionary<string, (string, string)>(StringComparer.OrdinalIgnoreCase);
            foreach (IntPtr hFeature in ReadSystemTable("GDB_ItemTypes"))
            {
                Types[Gdal.GetString(hFeature, "UUID")] =
                    (Gdal.GetString(hFeature, "Name"), Gdal.GetString(hFeature, "ParentTypeID"));
            }

            List<Item> Items = new List<Item>();
            foreach (IntPtr hFeature in ReadSystemTable("GDB_Items"))
            {
                Types.TryGetValue(Gdal.GetString(hFeature, "Type") ?? "", out var type);
                Types.TryGetValue(type.ParentTypeID ?? "", out var parentType);
                Items.Add(new Item(Gdal.GetString(hFeature, "Path") ?? "",
                    Gdal.GetString(hFeature, "Name"), type.Name, parentType.Name,
                    Gdal.GetString(hFeature, "Definition")));
            }
            return Items;
        }

        private IEnumerable<IntPtr> ReadSystemTable(string sName)
        {
            IntPtr hLayer = Gdal.GDALDatasetGetLayerByName(_hDataset, sName);
            if (hLayer == IntPtr.Zero) throw new Exception(sName + " not found.");
            return Gdal.Features(hLayer);
        }
    }
}
