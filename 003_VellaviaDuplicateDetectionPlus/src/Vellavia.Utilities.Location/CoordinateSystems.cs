/*
 * Builds ProjNet coordinate systems from EPSG codes using a table of well-known text (WKT). The
 * static constructor loads that table once from a compressed embedded resource. Lookups go from
 * code to WKT to a cached instance, and three commonly used systems are exposed through lazily
 * created properties.
 */
using System;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO.Compression;
using ProjNet.CoordinateSystems;
using System.Runtime.InteropServices;

namespace Vellavia.Utilities.Location
{
    /// <summary>
    /// Provides access to well-known coordinate systems that can be used to transform points
    /// </summary>
    [ComVisible(true)]
    public static class CoordinateSystems
    {
        private static Dictionary<string, string> _srIdToWkt;

        /// <summary>
        /// Instances are keyed by WKT text, so codes sharing the same text share one instance.
        /// GetOrAdd may run the factory more than once under concurrent first use but keeps one
        /// result.
        /// </summary>
        private static readonly ConcurrentDictionary<string, CoordinateSystem> WktInstances = 
            new ConcurrentDictionary<string, CoordinateSystem>();

        private static readonly CoordinateSystemFactory CoordSysFac
            = new CoordinateSystemFactory();

        /// <summary>
        /// Lazy matters here because static field initializers run before the static constructor
        /// body, so an eager call would find the WKT table not yet loaded.
        /// </summary>
        private static readonly Lazy<CoordinateSystem> _wgs1984
            = new Lazy<CoordinateSystem>(() => CoordSysFromEpsg("4326"));

        private static readonly Lazy<CoordinateSystem> _osgb1936
            = new Lazy<CoordinateSystem>(() => CoordSysFromEpsg("27700"));
        
        private static readonly Lazy<CoordinateSystem> _osni1952
            = new Lazy<CoordinateSystem>(() => CoordSysFromEpsg("29901"));

        /// <summary>
        /// Returns a known coordinate system from its EPSG Code
        /// </summary>
        public static CoordinateSystem CoordSysFromEpsg(string epsg)
        {
            var wkt = GetWktFromEpsg(epsg);

            // Unknown codes and codes with empty WKT return null rather than throwing.
            if (String.IsNullOrEmpty(wkt)) return null;

            return WktInstances.GetOrAdd(wkt, name => CoordSysFac.CreateFromWkt(name));
        }

        private static void PopulateWktFromSrId()
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Vellavia.Utilities.Location.Resources.SRID.min.txt"))
            using (var zip = new DeflateStream(stream, CompressionMode.Decompress))
            using (var reader = new StreamReader(zip))
            {
                // Each non-blank line holds a code and its WKT separated by a semicolon. Splitting
                // on both carriage returns and line feeds, with empty entries removed, handles
                // either line ending. A repeated code makes ToDictionary throw, which fails the
                // type's initialization.
                _srIdToWkt = reader.ReadToEnd().Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => x.Split(new[] { ';' })).ToDictionary(x => x[0], y => y[1]);
            }
        }

        private static string GetWktFromEpsg(string epsg)
        {
            string wkt;

            if (!_srIdToWkt.TryGetValue(epsg, out wkt) || String.IsNullOrEmpty(wkt)) return String.Empty;

            return wkt;
        }

        public static string[] GetAvailableEpsg()
        {
            // Lists every code in the table, including any whose WKT is empty and that
            // CoordSysFromEpsg would reject.
            return _srIdToWkt.Keys.ToArray();
        }

        /// <summary>
        /// Gets the World Geodetic System WGS84 coordinate system
        /// </summary>
        public static CoordinateSystem Wgs1984 => _wgs1984.Value;

        /// <summary>
        /// Gets the Ordnance Survey Great Britain 1936 ETRS89 coordinate system
        /// </summary>
        public static CoordinateSystem Osgb1936 => _osgb1936.Value;

        /// <summary>
        /// Gets the Ordnance Survey Northern Ireland 1952 ETRS89 coordinate system
        /// </summary>
        public static CoordinateSystem Osni1952 => _osni1952.Value;

        static CoordinateSystems()
        {
            PopulateWktFromSrId();
        }
    }
}
