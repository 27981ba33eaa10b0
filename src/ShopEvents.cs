using UnityEngine;

/// <summary>
/// Screen controller of the shop, opened from a game; leaving it goes back to that game. It also
/// names the atlas sprites of the boosters.
/// </summary>
public class ShopEvents : MonoBehaviour {
	private const string ButtonBack = "ButtonBack";
	private bool m_isMapGame;

	/// <summary>
	/// Whether the game the shop was opened from is a map game, so the same game is resumed.
	/// </summary>
	public bool isMapGame {
		set {
			m_isMapGame = value;
		}
	}

	/// <summary>
	/// Small sprites are for the booster bar tiles, the others for the big pictures, e.g.
	/// Hammer gives "icon_hammer_small" and "icon_hammer".
	/// </summary>
	public static string GetSpriteName(InventoryType type, bool isSmall) {
		return "icon_" + type.ToString().ToLower() + (isSmall ? "_small" : string.Empty);
	}

	public void OnKeyEscape() {
		Back();
	}

	public void OnClick(dfControl control, dfMouseEventArgs mouseEvent) {
		switch(mouseEvent.Source.name) {
			case ButtonBack:
				Back();
				break;
		}
	}

	private void Back() {
		MenuController.instance.ShowGame(false, m_isMapGame);
	}
}
