/*
 * Writes attribute-database objects out as CSV files. Exporters are kept in a dictionary keyed by
 * exact type, and the constructor also registers each one with a shared service so exporters can
 * find one another while building entries. ExportObjects turns the objects under a directory into
 * one entry per object. DumpToCSV then writes a header row, taken from the first entry, followed
 * by one line per entry. ExportObjectsOfTypeAtDirectoryToFile chains these two steps and writes no
 * file when nothing was exported.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.IO;
using Carbon.Attributes;
using Carbon.Core.Collections;
using Carbon.Core.IO;
using File = Carbon.Core.IO.File;
using Directory = Carbon.Core.IO.Directory;

namespace Carbon.Core.Pipeline.Attributes
{
    public partial class AttributeDatabaseCSVExporter
    {
        public IEditableAttributeDatabase AttributeDB { get; private set; }

        /// <summary>
        /// Keyed by the exact type an exporter handles; lookups use typeof(T) with no fallback to
        /// base types.
        /// </summary>
        private Dictionary <Type, AttributeCSVExporterBase> mExporters;

        /// <summary>
        /// Holds the same exporters, for the exporters to look each other up through.
        /// </summary>
        private AttributeCSVExporterService mService = new AttributeCSVExporterService();

        internal AttributeDatabaseCSVExporter(IEditableAttributeDatabase db, Dictionary<Type, AttributeCSVExporterBase> exporters)
        {
            AttributeDB = db;
            mExporters = exporters;
            foreach (AttributeCSVExporterBase exporter in exporters.Values)
            {
                // The cast to dynamic makes the runtime pick the AddExporter overload for the
                // exporter's actual type rather than for the non-generic base type it is stored
                // as.
                mService.AddExporter((dynamic)exporter);
            }
        }

        public AttributeCSVExporterBase<T> GetExporterForType<T>()
        {
            AttributeCSVExporterBase exporter;
            mExporters.TryGetValue(typeof(T), out exporter);
            // Null when no exporter is registered for typeof(T), or when the registered one is not
            // an AttributeCSVExporterBase<T>.
            return exporter as AttributeCSVExporterBase<T>;
        }

        public bool ExportObjectsOfTypeAtDirectoryToFile<T>(IEditableAttributeDatabase db, Path<AttributePathSystem> directory, string filePath) where T : ObjectBase
        {
            Collection<IAttributeCSVEntry<T>> entries = ExportObjects<T>(db, directory);
            // Returns false for a null or empty collection without touching disk. The
            // short-circuit also guarantees that DumpToCSV, which reads entries[0], gets at least
            // one entry.
            return (entries != null && entries.Count > 0 && DumpToCSV<T>(entries, filePath));
        }

        public Collection<IAttributeCSVEntry<T>> ExportObjects<T>(IEditableAttributeDatabase db, Path<AttributePathSystem> directory) where T : ObjectBase
        {
            Collection<IAttributeCSVEntry<T>> entries = new Collection<IAttributeCSVEntry<T>>();
            ExportObjects<T>(db, directory, entries);
            return entries;
        }

        private bool ExportObject<T>(T obj, out IAttributeCSVEntry<T> entry)
        {
            // Succeeds only when an exporter exists and it returns a non-null entry; in every
            // other case entry is null and the result is false.
            AttributeCSVExporterBase<T> exporter = GetExporterForType<T>();
            if (exporter != null)
            {
                entry = exporter.GetCSVEntry(mService, obj);
                return entry != null;
            }

            entry = null;
            return false;
        }

        public bool DumpToCSV<T>(Collection<IAttributeCSVEntry<T>> entries, string path)
        {
            path = PathCompat.Normalize(path);
            string directory = PathCompat.GetDirectory(path);
            // Creates a missing parent directory so that CreateText can open the file.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            using (TextWriter output = File.CreateText(path, false))
            {
                // Only the first entry supplies the header, so the collection must be non-empty.
                // The leading comma gives the header an empty first cell: a header of "A,B" is
                // written as ",A,B".
                string headerString = entries[0].GetCSVHeader();
                headerString = string.Format(",{0}", headerString);
                output.WriteLine(headerString);
                for (int i = 0; i < entries.Count; i++)
                {
                    IAttributeCSVEntry<T> entry = entries[i];
                    output.WriteLine(entry.ToCSVString());
                }
            }
            // Returns true whenever the writes finish; I/O failures surface as exceptions, not as
            // false.
            return true;
        }
    }
}
