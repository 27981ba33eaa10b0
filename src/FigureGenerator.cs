using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Picks the figure the player builds next on a Figures level.
/// </summary>
public class FigureGenerator
{
	private Figures m_figures = new Figures();

	/// <summary>
	/// A random figure of 3 up to 4 + difficulty cells (at most 7). A strict figure must be a whole
	/// chain, so outside small-chain levels it has at least 5 cells.
	/// </summary>
	public FMatrix GetRandomFigure(int difficulty, bool strict, bool smallChain)
	{
		int minSize = strict && ! smallChain ? 5 : 3;
		int maxSize = Mathf.Clamp(minSize + 1 + difficulty, minSize, 7);

		List<FMatrix> figures = new List<FMatrix>();
		foreach (FType type in Enum.GetValues(typeof(FType)))
		{
			FMatrix figure = m_figures.GetFMatrix(type.ToString());
			if (figure.count >= minSize && figure.count <= maxSize)
				figures.Add(figure);
		}
		return figures[UnityEngine.Random.Range(0, figures.Count)];
	}

	public FMatrix FromKey(string key)
	{
		return m_figures.GetFMatrix(key);
	}
}
