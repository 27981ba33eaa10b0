using System.Collections.Generic;

/// <summary>
/// Orders checkpoint names "point_N" by their number N, so "point_2" comes before "point_10".
/// Names without a number after "point_" come after the numbered ones, in plain string order.
/// </summary>
public class CheckPointComparer : IComparer<string>
{
	private const string PREFIX = "point_";

	public int Compare(string x, string y)
	{
		int numX, numY;
		bool isNumX = TryGetNumber(x, out numX);
		bool isNumY = TryGetNumber(y, out numY);
		if (isNumX && isNumY && numX != numY) {
			return numX < numY ? -1 : 1;
		}
		if (isNumX != isNumY) {
			return isNumX ? -1 : 1;
		}
		// Equal numbers written differently, e.g. "point_01" and "point_1", keep a fixed order.
		return string.CompareOrdinal(x, y);
	}

	private static bool TryGetNumber(string name, out int number)
	{
		number = 0;
		return name != null && name.StartsWith(PREFIX) && int.TryParse(name.Substring(PREFIX.Length), out number);
	}
}
