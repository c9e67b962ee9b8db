// Stand-in for the electrical CAD API (EwAPI): an electrical project held in memory, with its reports and books, for builds and tests on machines without the host.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace EwAPI
{
	public enum EwErrorCode
	{
		EW_NO_ERROR = 0,
		EW_UNDEFINED_ERROR = 1
	}

	public enum EwProjectDataExportType
	{
		kProjectDataExportReport = 1
	}

	public enum EwFileExtension
	{
		kFileExtensionXML = 1
	}

	public interface IEwProjectBookX
	{
		int getID();
	}

	public class EwProjectReportX
	{
		private readonly int _id;
		private readonly string _fileName;

		internal EwProjectReportX(int id, string fileName, int configurationType, DataTable rows)
		{
			_id = id;
			_fileName = fileName;
			ConfigurationType = configurationType;
			Rows = rows;
		}

		internal int ConfigurationType { get; }
		internal DataTable Rows { get; }

		public int getID() => _id;

		public string getReportFileName(out EwErrorCode error)
		{
			error = EwErrorCode.EW_NO_ERROR;
			return _fileName;
		}
	}

	// The project of the electrical CAD program; tests and the example set up its reports and books.
	public class EwProjectX
	{
		private readonly List<EwProjectReportX> _reports = new List<EwProjectReportX>();
		private readonly List<IEwProjectBookX> _books = new List<IEwProjectBookX>();

		public void AddReport(int id, string reportFileName, int configurationType, string[] columns, params string[][] rows)
		{
			var table = new DataTable("Row");
			foreach (var column in columns)
			{
				table.Columns.Add(column);
			}
			foreach (var row in rows)
			{
				table.Rows.Add(row);
			}
			_reports.Add(new EwProjectReportX(id, reportFileName, configurationType, table));
		}

		public void AddBook(int id) => _books.Add(new Book(id));

		public EwProjectReportManagerX getEwProjectReportManager(out EwErrorCode error)
		{
			error = EwErrorCode.EW_NO_ERROR;
			return new EwProjectReportManagerX(_reports);
		}

		public EwProjectExportReportX newEwProjectExportReport(out EwErrorCode error)
		{
			error = EwErrorCode.EW_NO_ERROR;
			return new EwProjectExportReportX(_reports);
		}

		public EwProjectBookManagerX getEwProjectBookManager(out EwErrorCode error)
		{
			error = EwErrorCode.EW_NO_ERROR;
			return new EwProjectBookManagerX(_books);
		}

		public EwProjectFileConfigurationManagerX getEwProjectFileConfigurationManager(out EwErrorCode error)
		{
			error = EwErrorCode.EW_NO_ERROR;
			return new EwProjectFileConfigurationManagerX(_reports);
		}

		private class Book : IEwProjectBookX
		{
			private readonly int _id;

			public Book(int id)
			{
				_id = id;
			}

			public int getID() => _id;
		}
	}

	public class EwProjectReportManagerX
	{
		private readonly List<EwProjectReportX> _reports;

		internal EwProjectReportManagerX(List<EwProjectReportX> reports)
		{
			_reports = reports;
		}

		public int getCount(out EwErrorCode error)
		{
			error = EwErrorCode.EW_NO_ERROR;
			return _reports.Count;
		}

		public EwProjectReportX at(int index, out EwErrorCode error)
		{
			error = EwErrorCode.EW_NO_ERROR;
			return _reports[index];
		}
	}

	public class EwProjectBookManagerX
	{
		private readonly List<IEwProjectBookX> _books;

		internal EwProjectBookManagerX(List<IEwProjectBookX> books)
		{
			_books = books;
		}

		public Array getEwProjectBookArray(out EwErrorCode error)
		{
			error = EwErrorCode.EW_NO_ERROR;
			return _books.Count == 0 ? null : _books.ToArray();
		}
	}

	public class EwProjectFileConfigurationX
	{
		private readonly int _type;

		internal EwProjectFileConfigurationX(int type)
		{
			_type = type;
		}

		public int getConfigurationType(out EwErrorCode error)
		{
			error = EwErrorCode.EW_NO_ERROR;
			return _type;
		}
	}

	public class EwProjectFileConfigurationManagerX
	{
		private readonly List<EwProjectReportX> _reports;

		internal EwProjectFileConfigurationManagerX(List<EwProjectReportX> reports)
		{
			_reports = reports;
		}

		// The configuration of a file is that of the report whose file name it has; other files have none.
		public EwProjectFileConfigurationX getEwProjectFileConfiguration(string path, out EwErrorCode error)
		{
			var report = _reports.FirstOrDefault(r => string.Equals(r.getReportFileName(out _), Path.GetFileName(path), StringComparison.OrdinalIgnoreCase));
			error = report == null ? EwErrorCode.EW_UNDEFINED_ERROR : EwErrorCode.EW_NO_ERROR;
			return report == null ? null : new EwProjectFileConfigurationX(report.ConfigurationType);
		}
	}

	public class EwProjectExportReportX
	{
		private readonly List<EwProjectReportX> _reports;
		private string _targetFolder;
		private long[] _reportIds = new long[0];

		internal EwProjectExportReportX(List<EwProjectReportX> reports)
		{
			_reports = reports;
		}

		public EwErrorCode setTargetFolder(string folder)
		{
			_targetFolder = folder;
			return EwErrorCode.EW_NO_ERROR;
		}

		/// <summary>
		/// These setters ignore their argument and always report success; the real export applies
		/// the setting.
		/// </summary>
		public EwErrorCode setExportAllReports(bool all) => EwErrorCode.EW_NO_ERROR;

		public EwErrorCode setEwProjectDataExportType(EwProjectDataExportType type) => EwErrorCode.EW_NO_ERROR;

		public EwErrorCode setEwFileExtension(EwFileExtension extension) => EwErrorCode.EW_NO_ERROR;

		public EwErrorCode setAddCreatedFileToProject(bool add) => EwErrorCode.EW_NO_ERROR;

		public EwErrorCode setOpenFile(bool open) => EwErrorCode.EW_NO_ERROR;

		public EwErrorCode setBookOrFolderId(int id) => EwErrorCode.EW_NO_ERROR;

		public EwErrorCode setEwProjectReportIDArray(long[] ids)
		{
			_reportIds = ids;
			return EwErrorCode.EW_NO_ERROR;
		}

		// Writes each listed report's rows as an XML table, one file per report, named after the report file.
		public EwErrorCode doXMLExport()
		{
			if (!Directory.Exists(_targetFolder))
			{
				return EwErrorCode.EW_UNDEFINED_ERROR;
			}
			foreach (var report in _reports.Where(r => _reportIds.Contains(r.getID())))
			{
				var data = new DataSet("Report");
				data.Tables.Add(report.Rows.Copy());
				data.WriteXml(Path.Combine(_targetFolder, Path.ChangeExtension(report.getReportFileName(out _), ".xml")));
			}
			return EwErrorCode.EW_NO_ERROR;
		}
	}
}
