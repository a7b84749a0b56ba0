/// <summary>
/// Holds a source position as a file name and a line, which default to "?" and 0.
/// </summary>
public class KragleKodeSource
{
	public string FileName;
	public int LineNumber;
	
	public KragleKodeSource()
	{
		FileName = "?";
		LineNumber = 0;
	}
	
	public KragleKodeSource(string fileName, int lineNumber)
	{
		FileName = fileName;
		LineNumber = lineNumber;
	}
}
