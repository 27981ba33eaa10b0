using System;
using System.Collections.Generic;

/// <summary>
/// The figure shapes, one per FType in its order: a polyomino of the size in the name, drawn like
/// its letter. Rows are listed top first and '#' is a cell of the figure.
/// </summary>
public class Figures
{
	private static readonly string[][] SHAPES = {
		new string[] { "###" },								// I3
		new string[] { "#.", "##" },						// L3
		new string[] { "####" },							// I4
		new string[] { "#..", "###" },						// L4
		new string[] { "###", ".#." },						// T4
		new string[] { ".##", "##." },						// S4
		new string[] { "##", "##" },						// O4
		new string[] { "#...", "####" },					// L5
		new string[] { "###", ".#.", ".#." },				// T5
		new string[] { ".##", "##.", ".#." },				// F5
		new string[] { ".##", ".#.", "##." },				// S5
		new string[] { "##", "#.", "##" },					// C5
		new string[] { "##", "##", "#." },					// P5
		new string[] { "#..", "##.", ".##" },				// W5
		new string[] { ".#...", "#####" },					// Y6
		new string[] { "###", ".#.", ".#.", ".#." },		// T6
		new string[] { ".#", ".#", ".#", ".#", "##" },		// J6
		new string[] { "##", "##", "#.", "#." },			// P6
		new string[] { "#.#", "###", "#.#" },				// H7
		new string[] { "#.#", "#.#", "###" },				// U7
		new string[] { "###", "#.#", "##." },				// O7
	};

	/// <summary>
	/// The figure of an FType name; null for any other key, such as one from an older save.
	/// </summary>
	public FMatrix GetFMatrix(string key)
	{
		if (key == null || ! Enum.IsDefined(typeof(FType), key))
			return null;

		string[] shape = SHAPES[(int)Helper.ToEnum<FType>(key)];
		List<GamePos> cells = new List<GamePos>();
		for (int row = 0; row < shape.Length; row++)
		{
			for (int col = 0; col < shape[row].Length; col++)
			{
				if (shape[row][col] == '#')
					cells.Add(new GamePos(row, col));
			}
		}
		return new FMatrix(key, cells);
	}
}
