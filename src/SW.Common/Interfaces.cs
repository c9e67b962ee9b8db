namespace SW.Common.Interfaces
{
	public interface ILog
	{
		string FileName { get; }
		void Debug(string message);
		void Info(string message);
		void Warn(string message);
		void Error(string message);
	}

	public interface IFieldValueGetter
	{
		object GetFieldValue(string field);
	}

	// Marker for the BOM settings of a model configuration.
	public interface IBomConfiguration
	{
	}
}
