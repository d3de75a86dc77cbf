// Stand-in for the report engine's shared types: alignment, object kinds, export options and
// database log-on information. Plain holders of what the caller sets.

using System.Collections.Generic;

namespace CrystalDecisions.Shared
{
	public enum Alignment
	{
		DefaultAlign,
		LeftAlign,
		HorizontalCenterAlign,
		RightAlign
	}

	/// <summary>
	/// Only two kinds here; the library's ReportObjectKind has more, such as TextObject and
	/// LineObject.
	/// </summary>
	public enum ReportObjectKind
	{
		FieldObject,
		PictureObject
	}

	public enum ExportFormatType
	{
		CrystalReport,
		RichText,
		WordForWindows,
		PortableDocFormat,
		HTML40,
		ExcelRecord,
		Excel,
		ExcelWorkbook,
		Text,
		TabSeperatedText,
		Xml
	}

	public enum ExportDestinationType
	{
		/// <summary>
		/// Only DiskFile here; the library's ExportDestinationType also has NoDestination and mail
		/// and folder destinations.
		/// </summary>
		DiskFile
	}

	public class ExportOptions
	{
		public ExportFormatType ExportFormatType { get; set; }
		public object ExportFormatOptions { get; set; }
		public ExportDestinationType ExportDestinationType { get; set; }
		public object ExportDestinationOptions { get; set; }

		public static DiskFileDestinationOptions CreateDiskFileDestinationOptions()
		{
			return new DiskFileDestinationOptions();
		}
	}

	public class DiskFileDestinationOptions
	{
		public string DiskFileName { get; set; }
	}

	public class HTMLFormatOptions
	{
		public string HTMLBaseFolderName { get; set; }
		public string HTMLFileName { get; set; }
	}

	public class TableLogOnInfo
	{
		public TableLogOnInfo()
		{
			ConnectionInfo = new ConnectionInfo();
		}

		public ConnectionInfo ConnectionInfo { get; private set; }
	}

	public class ConnectionInfo
	{
		public ConnectionInfo()
		{
			Attributes = new DbConnectionAttributes();
		}

		public string ServerName { get; set; }
		public string DatabaseName { get; set; }
		public string UserID { get; set; }
		public string Password { get; set; }
		public DbConnectionAttributes Attributes { get; private set; }
	}

	public class DbConnectionAttributes
	{
		public DbConnectionAttributes()
		{
			Collection = new NameValuePairs2();
		}

		public NameValuePairs2 Collection { get; private set; }
	}

	public class NameValuePairs2 : List<NameValuePair2>
	{
		/// <summary>
		/// Changes the value of the pair of that name, or adds one.
		/// </summary>
		public void Set(string name, object value)
		{
			NameValuePair2 pair = Find(p => p.Name == name);
			if (pair == null)
			{
				Add(new NameValuePair2() { Name = name, Value = value });
			}
			else
			{
				pair.Value = value;
			}
		}
	}

	public class NameValuePair2
	{
		public string Name { get; set; }
		public object Value { get; set; }
	}
}
