using UnityEngine;

/// <summary>
/// Screen controller of the developer main menu: it leads to the map and to the levels menu, picks the game type and
/// kind (one button a type/kind folder of the levels) that the levels menu and the editor work on, and Escape goes
/// back to the map.
/// </summary>
public class MainMenuEvents : MonoBehaviour {
	private const string ButtonMap = "ButtonMap";
	private const string ButtonLevels = "ButtonLevels";
	private const string ButtonLS = "ButtonLS";
	private const string ButtonLT = "ButtonLT";
	private const string ButtonLP = "ButtonLP";
	private const string ButtonSS = "ButtonSS";
	private const string ButtonST = "ButtonST";
	private const string ButtonSP = "ButtonSP";
	private const string ButtonSF = "ButtonSF";

	public void OnKeyEscape() {
		MenuController.instance.ShowMap();
	}

	public void OnClick(dfControl control, dfMouseEventArgs mouseEvent) {
		GameData gameData = Settings.instance.GetMenuData();
		switch(mouseEvent.Source.name) {
			case ButtonMap:
				MenuController.instance.ShowMap();
				break;
			case ButtonLevels:
				MenuController.instance.ShowLevelMenu();
				break;
			case ButtonLS:
				gameData.SetGameTypeKind(GameType.Lines, GameKind.Survival);
				break;
			case ButtonLT:
				gameData.SetGameTypeKind(GameType.Lines, GameKind.Terminator);
				break;
			case ButtonLP:
				gameData.SetGameTypeKind(GameType.Lines, GameKind.Plates);
				break;
			case ButtonSS:
				gameData.SetGameTypeKind(GameType.Shapes, GameKind.Survival);
				break;
			case ButtonST:
				gameData.SetGameTypeKind(GameType.Shapes, GameKind.Terminator);
				break;
			case ButtonSP:
				gameData.SetGameTypeKind(GameType.Shapes, GameKind.Plates);
				break;
			case ButtonSF:
				gameData.SetGameTypeKind(GameType.Shapes, GameKind.Figures);
				break;
		}
	}
}
