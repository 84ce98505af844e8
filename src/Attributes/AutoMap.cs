using Carbon.Attributes;
using System;
using System.Collections.Generic;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Math;
using Carbon.Core.Referencing;
using Carbon.Core.Geometry;

namespace Carbon.Core.Pipeline.Attributes
{
	public abstract class AttributeCSVExporterBase
	{
		public virtual void Initialize(IEditableAttributeDatabase db) { }
	}

	public abstract class AttributeCSVExporterBase<T> : AttributeCSVExporterBase
	{
		public abstract IAttributeCSVEntry<T> GetCSVEntry(
			AttributeCSVExporterService service,
			T obj);
	}

	/// <summary>
	/// Exporters are keyed by object type. Adding another exporter for the same type replaces the
	/// earlier one.
	/// </summary>
	public class AttributeCSVExporterService
	{
		public const string kCombatEBPDirectory = "EntityBlueprint/Army";
		public const string kCombatDataCSVFileFormat = @"combat-data-export-{0}.csv";
		public static string sDefaultGraphiteExportPath = @"\\fileshare.example\Cross-Studio-Asset_Pipeline\Test\values.csv";
		public static string sDefaultUnitTestExportPath = @"\\fileshare.example\Cross-Studio-Asset_Pipeline\Device_Automation\TestFiles\values.csv";

		private Dictionary<Type, AttributeCSVExporterBase> mExporters = new Dictionary<Type, AttributeCSVExporterBase>();

		public void AddExporter<T>(AttributeCSVExporterBase<T> exporter)
		{
			mExporters[typeof(T)] = exporter;
		}

		public AttributeCSVExporterBase<T> GetExporterForType<T>()
		{
			// Throws KeyNotFoundException when no exporter has been added for T.
			return (AttributeCSVExporterBase<T>)mExporters[typeof(T)];
		}

		public void InitializeExporters(IEditableAttributeDatabase db)
		{
			foreach (var exporter in mExporters.Values)
			{
				exporter.Initialize(db);
			}
		}

		public bool ExportObjectsOfTypeAtDirectoryToFile<T>(
			IEditableAttributeDatabase db,
			Path<AttributePathSystem> directory,
			String filePath)
			where T : ObjectBase
		{
			Collection<IAttributeCSVEntry<T>> entries = this.ExportObjects<T>(db, directory);

			return this.DumpToCSV(entries, filePath);
		}

		public Collection<IAttributeCSVEntry<T>> ExportObjects<T>(
			IEditableAttributeDatabase db,
			Path<AttributePathSystem> directory)
			where T : ObjectBase
		{
			var entries = new Collection<IAttributeCSVEntry<T>>();
			this.ExportObjects<T>(db, directory, entries);
			return entries;
		}

		/// <summary>
		/// Exports the object at the directory itself, then indexed objects "dir#0", "dir#1" and so
		/// on until an index is missing. Nothing is exported if the base object is absent or gives
		/// no entry.
		/// </summary>
		public void ExportObjects<T>(
			IEditableAttributeDatabase db,
			Path<AttributePathSystem> directory,
			Collection<IAttributeCSVEntry<T>> entries)
			where T : ObjectBase
		{
			if (!this.ExportObject(db.GetObject<T>(directory), out IAttributeCSVEntry<T> entry))
			{
				return;
			}
			entries.Add(entry);

			int objectIdx = 0;
			while (true)
			{
				IAttributeCSVEntry<T> result;
				Path<AttributePathSystem> objDir = Host.APath($"{directory}#{objectIdx}");
				T nextEntry = db.GetObject<T>(objDir);
				
				if (nextEntry == null)
				{
					break; // ObjectPath does not exist, we're out of data
				}

				if (this.ExportObject(nextEntry, out result))
				{
					entries.Add(result);
				}
				++objectIdx;
			}
		}

		private bool ExportObject<T>(T obj, out IAttributeCSVEntry<T> entry)
		{
			if (obj == null)
			{
				entry = null;
				return false;
			}
				
			Type objType = obj.GetType();
			// The lookup uses the runtime type, so a derived object needs its own exporter, which
			// is called with the object as that type even when T is a base type. A missing exporter
			// throws rather than being skipped; an exporter that gives no entry adds none.
			if (mExporters.TryGetValue(objType, out AttributeCSVExporterBase exporter))
			{
				entry = ((dynamic)exporter).GetCSVEntry(this, (dynamic)obj);
				return entry != null;
			}
			else
			{
				throw new AttributeDatabaseException($"No attribute exporter is installed for objects of type {typeof(T).Name}");
			}
		}

		/// <summary>
		/// Writes one pipe-delimited header row with the headers of every entry, then one row per
		/// entry. It returns false and writes no file when there are no headers.
		/// </summary>
		public bool DumpToCSV<T>(Collection<IAttributeCSVEntry<T>> entries, string path)
		{
			var headers = new Collection<string>();
			entries.DoForAll(entry => headers.AddAll(entry.Headers));

			if (headers.Count == 0)
			{
				return false;
			}

			using (CSVFileWriter writer = new CSVFileWriter(path, '|'))
			{
				writer.WriteData(headers);
				foreach (var entry in entries.Enumerate())
				{
					writer.WriteData(entry.Data);
				}
			}
			return true;
		}
	}
}
