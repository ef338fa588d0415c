// Stands in for Esri's File Geodatabase API: the calls into GDAL's C API (libgdal.so.32) that the
// replacement hands its work to.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Esri.FileGDB
{
    internal static class Gdal
    {
        private const string Library = "libgdal.so.32";

        internal const int GDAL_OF_UPDATE = 0x01;
        internal const int GDAL_OF_VECTOR = 0x04;
        internal const int GDAL_OF_VERBOSE_ERROR = 0x40;

        /// <summary>
        /// Registers the drivers once, and keeps GDAL from printing its errors on stderr: their
        /// messages are handed on in exceptions instead.
        /// </summary>
        static Gdal()
        {
            GDALAllRegister();
            IntPtr hQuiet = NativeLibrary.GetExport(NativeLibrary.Load(Library), "CPLQuietErrorHandler");
            CPLSetErrorHandler(hQuiet);
        }

        [DllImport(Library)] private static extern void GDALAllRegister();
        [DllImport(Library)]
        private static extern IntPtr CPLSetErrorHandler(IntPtr pfnErrorHandler);
        [DllImport(Library)] private static extern IntPtr CPLGetLastErrorMsg();
        [DllImport(Library)] internal static extern void CPLErrorReset();

        [DllImport(Library)]
        internal static extern IntPtr GDALOpenEx(string pszFilename, int nOpenFlags,
            string[] papszAllowedDrivers, string[] papszOpenOptions, string[] papszSiblingFiles);
        [DllImport(Library)] internal static extern void GDALClose(IntPtr hDS);
        [DllImport(Library)]
        internal static extern IntPtr GDALDatasetGetLayerByName(IntPtr hDS, string pszName);

        [DllImport(Library)]
        internal static extern int OGR_L_SetAttributeFilter(IntPtr hLayer, string pszQuery);
        [DllImport(Library)] private static extern void OGR_L_ResetReading(IntPtr hLayer);
        [DllImport(Library)] private static extern IntPtr OGR_L_GetNextFeature(IntPtr hLayer);
        [DllImport(Library)]
        internal static extern int OGR_L_DeleteFeature(IntPtr hLayer, long nFID);
        [DllImport(Library)] internal static extern int OGR_L_SyncToDisk(IntPtr hLayer);

        [DllImport(Library)] private static extern void OGR_F_Destroy(IntPtr hFeature);
        [DllImport(Library)] internal static extern long OGR_F_GetFID(IntPtr hFeature);
        [DllImport(Library)] internal static extern IntPtr OGR_F_GetGeometryRef(IntPtr hFeature);
        [DllImport(Library)]
        private static extern int OGR_F_GetFieldIndex(IntPtr hFeature, string pszName);
        [DllImport(Library)]
        internal static extern int OGR_F_IsFieldSetAndNotNull(IntPtr hFeature, int iField);
        [DllImport(Library)]
        private static extern IntPtr OGR_F_GetFieldAsString(IntPtr hFeature, int iField);
        [DllImport(Library)]
        internal static extern int OGR_F_GetFieldAsInteger(IntPtr hFeature, int iField);
        [DllImport(Library)]
        internal static extern double OGR_F_GetFieldAsDouble(IntPtr hFeature, int iField);
        [DllImport(Library)]
        internal static extern int OGR_F_GetFieldAsDateTimeEx(IntPtr hFeature, int iField,
            out int nYear, out int nMonth, out int nDay, out int nHour, out int nMinute,
            out float fSecond, out int nTZFlag);

        internal static string LastError()
        {
            return Marshal.PtrToStringUTF8(CPLGetLastErrorMsg());
        }

        /// <summary>
        /// Reads the layer from its start, through its attribute filter. Each feature is destroyed
        /// once the caller moves on to the next.
        /// </summary>
        internal static IEnumerable<IntPtr> Features(IntPtr hLayer)
        {
            OGR_L_ResetReading(hLayer);
            IntPtr hFeature;
            while ((hFeature = OGR_L_GetNextFeature(hLayer)) != IntPtr.Zero)
            {
                try
                {
                    yield return hFeature;
                }
                finally
                {
                    OGR_F_Destroy(hFeature);
                }
            }
        }

        internal static int FieldIndex(IntPtr hFeature, string sName)
        {
            int iField = OGR_F_GetFieldIndex(hFeature, sName);
            if (iField < 0) throw new Exception("Field " + sName + " not found.");
            return iField;
        }

        /// <summary>
        /// The attribute field's value as text, or null where the field is unset or null.
        /// </summary>
        internal static string GetString(IntPtr hFeature, string sName)
        {
            int iField = FieldIndex(hFeature, sName);
            if (OGR_F_IsFieldSetAndNotNull(hFeature, iField) == 0) return null;
            return Marshal.PtrToStringUTF8(OGR_F_GetFieldAsString(hFeature, iField));
        }
    }
}
