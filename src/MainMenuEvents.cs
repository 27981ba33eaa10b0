using UnityEngine;

/// <summary>
/// Screen controller of the developer main menu: it leads to the map and to the levels menu, and
/// Escape goes back to the map.
/// </summary>
public class MainMenuEvents : MonoBehaviour {
	private const string ButtonMap = "ButtonMap";
	private const string ButtonLevels = "ButtonLevels";

	public void OnKeyEscape() {
		MenuController.instance.ShowMap();
	}

	public void OnClick(dfControl control, dfMouseEventArgs mouseEvent) {
		switch(mouseEvent.Source.name) {
			case ButtonMap:
				MenuController.instance.ShowMap();
				break;
			case ButtonLevels:
				MenuController.instance.ShowLevelMenu();
				break;
		}
	}
}
