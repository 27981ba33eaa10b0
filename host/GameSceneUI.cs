/*
 * Turns indented text outlines into DF control trees under "UI Root", then wires the built
 * controls and prefabs into the screens' components. Ui reads an outline line by line. It uses a
 * stack of open parents to find each control's parent, creates the control through ControlType,
 * sizes and places it through Place and Gui, and applies the hidden, auto and text parts. It adds
 * the listed components only after the whole tree exists. Place and Gui read s_gui, which
 * BuildUIRoot sets, so BuildUIRoot must run before BuildUI, BuildGameUI or any DfPrefab call.
 * DfPrefab reuses Ui to build detached prefabs that BuildUI and BuildGameUI assign to component
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// The "UI Root" DF trees of GameScene and the DF prefabs the screens add, written as outlines: one control a line,
/// indented two spaces under its parent:
/// <code>Name type [@x,y,w,h] [hidden] [auto] ["text"] [+Component ...]</code>
/// type is panel, label, button, sprite, checkbox, textbox, listbox, progress, scrollpanel, scrollbar, hsprite or
/// websprite; x, y, w, h are GUI pixels from the parent's top-left corner (W and H: the screen's GUI size, "W-n" allowed);
/// hidden = starts hidden (the controls only shown by code; those the code hides itself start shown); auto = flows its
/// children. Components are added once the whole tree stands, parents first.
/// </summary>
public static partial class Scenes
{
	/// <summary>
	/// Groups: 1 leading spaces (depth), 2 name, 3 control kind, 4 geometry after '@', 5 any run of
	/// " hidden"/" auto" flags, 6 quoted text (it cannot contain a quote), 7 the " +Component"
	/// list; trailing whitespace is allowed, and any other shape fails the match.
	/// </summary>
	private static readonly Regex s_outlineLine = new Regex("^( *)(\\S+) (\\w+)(?: @(\\S+))?((?: hidden| auto)*)(?: \"([^\"]*)\")?((?: \\+\\w+)*)\\s*$");

	/// <summary>GUI pixels of the screen: the manager's fixed height and the width the screen's aspect gives.</summary>
	private static Vector2 s_gui;

	/// <summary>"UI Root" with the DF manager.</summary>
	private static Transform BuildUIRoot()
	{
		// The root gets no parent, so it sits at the top of the scene and every screen outline
		// below hangs from it.
		GameObject root = Obj("UI Root", null, null);
		// Every later placement reads s_gui; Gui treats a zero screen size as "not W/H", so
		// building an outline before this line would misread every W and H.
		s_gui = root.AddComponent<dfGUIManager>().GetScreenSize();
		return root.transform;
	}

	/// <summary>The screens but the game's, the dialogs, the FPS and debug labels and the fader, in front.</summary>
	private static void BuildUI(Transform ui)
	{
		// The returned first control is not needed here; each call builds one independent tree
		// whose depth-0 lines hang directly from ui.
		Ui(ui, @"
MainMenu panel @0,0,W,H +MainMenuEvents
  ButtonMap button @190,400,300,90 ""Map""
  ButtonLevels button @190,520,300,90 ""Levels""
  ButtonLS button @20,660,310,70 ""Lines Survival""
  ButtonLT button @20,740,310,70 ""Lines Terminator""
  ButtonLP button @20,820,310,70 ""Lines Plates""
  ButtonSS button @350,660,310,70 ""Shapes Survival""
  ButtonST button @350,740,310,70 ""Shapes Terminator""
  ButtonSP button @350,820,310,70 ""Shapes Plates""
  ButtonSF button @350,900,310,70 ""Shapes Figures""");

		Ui(ui, @"
LevelsMenu panel @0,0,W,H +DFLevelsMenuEvents
  LabelGameType label @20,20,400,40
  ButtonMainMenu button @20,80,150,60 ""Menu""
  ButtonEditor button @180,80,150,60 ""Editor""
  ButtonRefresh button @340,80,150,60 ""Refresh""
  ButtonPlay button @500,80,150,60 ""Play""
  CheckboxEditableLevels checkbox @20,160,300,40
  TextboxFilter textbox @20,220,500,50
  SpriteFilter sprite @530,220,50,50
  ButtonClearFilter button @590,220,60,50 ""X""
  ListboxMainLevels listbox @20,300,620,800
    Scrollbar scrollbar @600,0,20,800
  ListboxEditableLevels listbox @20,300,620,800
    Scrollbar scrollbar @600,0,20,800");

		Ui(ui, @"
Shop panel @0,0,W,H +ShopEvents
  ButtonBack button @20,1040,200,80 ""Back""");

		// BottomLeftMenu starts with a newline and indents its lines four spaces, so it lands at
		// depth 2 under PanelBottomBarMain; PanelRightMenu after it, also at four spaces, becomes
		// that panel's second child.
		dfControl map = Ui(ui, @"
MapMenu panel @0,0,W,H +DFMapEvents
  LabelXP label @20,20,200,40
  PanelLives panel @240,10,200,60 +DFLivesSystem
    SpriteHeart sprite @0,0,60,60
    LabelLives label @15,10,40,40
    LabelTime label @70,10,120,40
  PanelRubies panel @460,10,100,60 +DFPanelRubies
  LabelProgress label @560,20,100,40
  ButtonPlay button @220,900,240,90
  LabelVersion label @560,1000,100,30
  PanelBottomBarMain panel @0,1040,W,96" + BottomLeftMenu + @"
    PanelRightMenu panel @W-110,0,110,96 +DFBottomRightMenu
      ButtonMenu button @10,10,90,80 ""Social""
      SpriteBg sprite @0,-330,110,320
        Button1 button @10,10,90,90 ""Achievements""
        Button2 button @10,115,90,90 ""Leaderboard""
        Button3 button @10,220,90,90 ""Level top""
  PanelEdit panel @0,120,W,200
    LabelCycle label @10,0,200,40
    LabelRegGift label @220,0,200,40
    LabelSetup label @430,0,250,40
    ButtonBuildMap button @10,50,150,60 ""Build""
    ButtonPlayMap button @10,50,150,60 ""Play map""
    ButtonMap button @170,50,150,60 ""Map""
    ButtonEditableMap button @170,50,150,60 ""Editable map""
    ButtonEdit button @330,50,150,60 ""Levels""
    ButtonIntro button @10,120,150,60 ""Intro""
    ButtonEnding button @170,120,150,60 ""Ending""
  PanelPwd panel @90,300,500,200 hidden
    TextboxPwd textbox @20,20,460,60
    ButtonClosePwd button @340,110,140,60 ""Close""
  PanelCode panel @140,300,400,420 +MapCode
    LabelCode label @20,10,360,50
    Button1 button @20,70,110,80 ""1""
    Button2 button @145,70,110,80 ""2""
    Button3 button @270,70,110,80 ""3""
    Button4 button @20,155,110,80 ""4""
    Button5 button @145,155,110,80 ""5""
    Button6 button @270,155,110,80 ""6""
    Button7 button @20,240,110,80 ""7""
    Button8 button @145,240,110,80 ""8""
    Button9 button @270,240,110,80 ""9""
    ButtonClear button @20,325,110,80 ""C""
    Button0 button @145,325,110,80 ""0""
    ButtonClose button @270,325,110,80 ""X""
  DialogBg panel @0,0,W,H
  WindowExit panel @90,380,500,320 +DFWindowExit
    LabelName label @20,20,460,50
    LabelText label @20,80,460,100
    ButtonYes button @40,220,180,80
    ButtonNo button @280,220,180,80
    ButtonClose button @430,0,70,70 ""X""
  PanelIntroShield panel @0,0,W,H
  PanelTutorText panel @40,760,600,260 hidden +DFPanelTutorText
    LabelText label @20,20,440,220
    ButtonContinue button @460,180,130,60 ""Continue""
    WizardPoint panel @480,40,80,80");
		// Ui has already added the +Components before returning, so DFPanelTutorText exists on
		// PanelTutorText by this point.
		SetAvatars(map.Find("PanelTutorText").GetComponent<DFPanelTutorText>());

		Ui(ui, @"
Options panel @90,300,500,400 +DFOptions
  ButtonLogin button @100,60,300,80 ""Log in""
  ButtonLogout button @100,60,300,80 ""Log out""
  LabelLoginError label @20,170,460,60 hidden ""Could not log in""
  ButtonClose button @150,280,200,80 ""Close""");

		Ui(ui, @"
Buy panel @0,0,W,H +DFBuy
  WindowBuy panel @60,250,560,600
    LabelName label @20,20,520,50
    Sprite sprite @200,90,160,160
    SpriteLight sprite @160,50,240,240
    LabelTitle label @20,270,520,50
    LabelDesc label @20,330,520,80
    LabelText label @20,420,520,50
    ButtonBuy button @40,500,220,80
    ButtonCancel button @300,500,220,80 ""Cancel""");

		// The result is kept because FriendsView's component needs a prefab assigned after the
		// tree is built.
		dfControl friends = Ui(ui, @"
Friends panel @0,0,W,H +DFFriends
  FriendsView panel @20,300,640,300 +DFFriendsView
    ScrollPanel scrollpanel @0,0,640,280
    Scrollbar scrollbar @0,285,640,15
  LabelLoginError label @20,620,640,60 hidden ""Could not log in""
  ButtonClose button @240,700,200,80 ""Close""");
		// The friend entry is a separate detached tree; its root button is only sized, and gets
		// its place when the view adds it.
		friends.Find("FriendsView").GetComponent<DFFriendsView>().prefabFriend = DfPrefab(@"
Friend button @0,0,120,160
  WebSprite websprite @10,10,100,100
  LabelFirstName label @0,110,120,20
  LabelLastName label @0,130,120,20
  LabelLevel label @0,0,40,20
  LabelStars label @80,0,40,20");

		Ui(ui, @"
RegularGift panel @0,0,W,H +DFRegularGift
  WindowRegularGift panel @60,250,560,600
    LabelName label @20,20,520,50
    SpriteGift sprite @200,90,160,160
    SpriteLight sprite @160,50,240,240
    LabelTitle label @20,270,520,50
    LabelDesc label @20,330,520,80
    LabelGiftNum label @20,420,520,50
    ButtonOk button @40,500,220,80
    ButtonCancel button @300,500,220,80 ""Cancel""");

		Ui(ui, @"
ToolTip panel @40,400,600,200 +DFToolTip
  LabelToolTipText label @20,20,560,160
  SpriteArrow sprite @280,190,40,40");

		// Three depth-0 lines make three sibling trees under ui; Ui returns only LabelFPS, which
		// is not needed here.
		Ui(ui, @"
LabelFPS label @W-150,0,150,30 +DFFPSLabel
LabelDebug label @0,0,400,30
PanelFader panel @0,0,W,H +DFPanelFader");
	}

	/// <summary>The bottom-left menu of the map and of the game screen (music and sound, exit, developer buttons).</summary>
	private const string BottomLeftMenu = @"
    PanelLeftMenu panel @0,0,110,96 +DFBottomLeftMenu
      ButtonMenu button @10,10,90,80 ""Menu""
      SpriteBg sprite @0,-560,110,550
        ButtonExit button @10,10,90,80 ""Exit""
        CheckboxMusic checkbox @10,100,90,80
        CheckboxSound checkbox @10,190,90,80
        ButtonDev button @10,280,90,80 ""Options""
        ButtonEdit button @10,370,90,80 ""Edit""
        ButtonRestart button @10,460,90,40 ""Restart""
        ButtonPass button @10,505,90,40 ""Pass""";

	/// <summary>The game screen: header, score bar, targets, boosters, dialogs and the tutorial text.</summary>
	private static void BuildGameUI(Transform ui)
	{
		// BottomLeftMenu is spliced in after LabelTime, which is at four spaces, so PanelLeftMenu
		// again becomes a child of PanelBottomBarMain.
		dfControl game = Ui(ui, @"
Game panel @0,0,W,H +DFGameEvents +DFSpriteArrowDown
  LabelName label @20,10,300,40
  LabelMoves label @W-200,10,180,30
  LabelAttempts label @W-200,40,180,50
  PanelShield panel @20,60,160,60 hidden
    LabelShield label @60,10,100,40
  PanelFutureCombo panel @200,60,120,40 hidden
  PanelFutureComboShield panel @330,60,120,40 hidden
  PanelScore panel @0,90,W,80
    LabelTarget1 label @80,20,100,40
    LabelTarget2 label @290,20,100,40
    LabelTarget3 label @500,20,100,40
  ProgressScore progress @40,175,W-80,30
    StarBg1 sprite @0,0,30,30
    StarBg2 sprite @0,0,30,30
    StarBg3 sprite @0,0,30,30
    StarBg4 sprite @0,0,30,30
    Star1 sprite @0,0,30,30
    Star2 sprite @0,0,30,30
    Star3 sprite @0,0,30,30
    Star4 sprite @0,0,30,30
    Sign1 sprite @0,0,30,30
    Sign2 sprite @0,0,30,30
    Sign3 sprite @0,0,30,30
    Sign4 sprite @0,0,30,30
    LabelScore label @0,0,200,30
    LabelScorePercent label @220,0,100,30
    LabelScoreTitle label @340,0,200,30
  LabelHelp label @20,780,640,40 hidden
  SpriteCircles sprite @0,0,120,120
  SpriteArrowDown sprite @0,0,60,80
  PanelInventory panel @20,850,W-40,180 +DFPanelInventory
    LabelInventoryInfo label @0,0,640,30
    PanelSubInventory panel @0,-110,640,100 auto
    ScrollPanelInventory scrollpanel @0,40,W-40,110 auto
    Scrollbar scrollbar @0,160,W-40,15
    PanelSelectedInventory panel @W-150,40,110,110
      Button button @0,0,110,110
        Sprite sprite @5,5,100,100
      LabelCount label @70,75,40,30
  PanelBottomBarMain panel @0,1040,W,96 +DFBottomBarMain
    LabelInfo label @120,10,420,40
    LabelTime label @120,50,200,40" + BottomLeftMenu + @"
  PanelBottomBar panel @0,980,W,60 +DFBottomBar
    LabelInfo label @0,0,300,60
    PanelButtons panel @300,0,380,60
      ButtonBack button @0,0,60,60
      ButtonEdit button @64,0,60,60 ""Edit""
      ButtonHelp button @128,0,60,60
      ButtonPlay button @192,0,60,60
      ButtonShop button @256,0,60,60 ""Shop""
      ButtonOptions button @320,0,60,60 ""Options""
  PanelMask panel @0,0,W,H hidden +DFPanelMask
    HSprite hsprite @0,0,W,H
  DialogBg panel @0,0,W,H
  PanelTutorText panel @40,690,600,260 hidden +DFPanelTutorText
    LabelText label @20,20,440,220
    ButtonContinue button @460,180,130,60 ""Continue""
    WizardPoint panel @480,40,80,80
  LevelIntro panel @40,200,600,700 +DFLevelIntro
    LabelName label @20,20,560,50
    PanelTargets panel @0,100,560,200 +DFPanelTargets
      PanelMovesTarget panel @0,0,150,200
        LabelMoves label @0,10,150,40
      LabelAttemptsTarget label @0,60,150,60
    LevelScoresView panel @20,320,560,220 +DFLevelScoresView
      ScrollPanel scrollpanel @0,0,560,200
      Scrollbar scrollbar @0,205,560,15
    ButtonMap button @40,580,220,90 ""Map""
    ButtonPlay button @340,580,220,90
  PanelWin panel @40,150,600,800 +DFPanelWin
    LabelName label @20,20,560,50
    PanelScore panel @20,90,270,120 +DFPanelScore
      LabelTitle label @0,0,270,40
      LabelScore label @0,50,270,60
    PanelLastScore panel @310,90,270,120 +DFPanelScore
      LabelTitle label @0,0,270,40
      LabelScore label @0,50,270,60
    ButtonFBConnect button @20,230,560,80 ""Connect""
      LabelDesc label @0,50,560,30
    LevelScoresView panel @20,330,560,220 +DFLevelScoresView
      ScrollPanel scrollpanel @0,0,560,200
      Scrollbar scrollbar @0,205,560,15
    ButtonMap button @20,580,130,90 ""Map""
    ButtonRestart button @160,580,130,90 ""Restart""
    ButtonEdit button @300,580,130,90 ""Edit""
    ButtonNext button @440,580,140,90
  PanelLoose panel @0,0,W,H +DFPanelLoose
    WindowLoose panel @40,150,600,800
      LabelName label @20,20,560,50
      LabelReason label @20,80,560,50
      PanelTargets panel @0,150,560,200 +DFPanelTargets
        PanelMovesTarget panel @0,0,150,200
          LabelMoves label @0,10,150,40
        LabelAttemptsTarget label @0,60,150,60
      PanelBuy panel @20,370,560,180
        SpriteGlow1 sprite @0,0,120,120
        SpriteGlow2 sprite @0,0,120,120
        SpriteInventoryAdd sprite @20,20,80,80
        LabelMoves label @120,20,200,40
        ButtonBuy button @340,40,200,90
      ButtonMap button @20,600,130,90 ""Map""
      ButtonGiveUp button @160,600,130,90
      ButtonRestart button @300,600,130,90 ""Restart""
      ButtonEdit button @440,600,140,90 ""Edit""
    WindowRetry panel @40,300,600,400 hidden
      LabelName label @20,20,560,50
      ButtonRetry button @60,250,220,90
      ButtonClose button @320,250,220,90 ""Close""
  PanelGiveUp panel @0,0,W,H hidden +DFPanelGiveUp
    LabelName label @60,400,560,60
    ButtonYes button @90,560,220,90
    ButtonNo button @370,560,220,90
    ButtonCloseGiveUp button @560,340,80,80 ""X""");

		// Tooltips go on after Ui returns, because the controls named here only exist once the
		// outline is built.
		Tip(game.Find("LabelMoves"), ToolTipType.Moves);
		Tip(game.Find("PanelShield"), ToolTipType.Monster);
		Tip(game.Find("PanelScore"), ToolTipType.Score);
		Tip(game.Find("PanelInventory"), ToolTipType.Bonus);
		SetAvatars(game.Find("PanelTutorText").GetComponent<DFPanelTutorText>());

		// DFGameEvents was added by the "+DFGameEvents" part of the root line before Ui returned,
		// so GetComponent finds it.
		DFGameEvents events = game.GetComponent<DFGameEvents>();
		events.figureViewPrefab = DfPrefab(@"
FigureView panel @0,0,160,160 +DFFigureView
  Panel panel @0,0,160,160
    Cell sprite @0,0,40,40");
		events.noPathEffectPrefab = DfPrefab(@"
NoPathEffect panel @0,0,120,120
  SpriteNoPath sprite @0,0,120,120 hidden
  SpriteNoMove sprite @0,0,120,120 hidden");
		events.flyingShieldPrefab = DfPrefab(@"
FlyingShield panel @0,0,120,60
  SpriteChain sprite @0,0,60,60
  Label label @60,10,60,40");
		events.flyingScorePrefab = DfPrefab(@"
FlyingScore label @0,0,120,40");

		// The inventory's item prefabs are built here, after the +DFPanelInventory component has
		// already been added during Ui.
		DFPanelInventory inventory = game.Find("PanelInventory").GetComponent<DFPanelInventory>();
		inventory.inventoryItemPrefab = DfPrefab(@"
InventoryItem panel @0,0,100,110 +DFInventoryItem
  Sprite sprite @5,5,90,90
  Lock sprite @60,5,35,35
  SpriteBuy sprite @60,60,35,35
  LabelCount label @5,80,90,30");
		inventory.subInventoryItemPrefab = DfPrefab(@"
SubInventoryItem panel @0,0,80,90 +DFSubInventoryItem
  Sprite sprite @5,5,70,70");

		// One prefab object serves both LevelScoresView instances, the one in LevelIntro and the
		// one in PanelWin.
		GameObject friendScore = DfPrefab(@"
FriendLevelScore button @0,0,120,160
  WebSprite websprite @10,10,100,100
  LabelFirstName label @0,110,120,20
  LabelLastName label @0,130,120,20
  LabelScore label @0,0,120,20");
		GameObject target = DfPrefab(@"
Target panel @0,0,120,200
  Label label @0,150,120,40
  PanelPoint panel @30,40,60,60");
		// The true argument also collects components on inactive objects, so views under panels
		// that are not shown yet still get their prefab.
		foreach (DFLevelScoresView view in game.GetComponentsInChildren<DFLevelScoresView>(true))
		{
			view.friendLevelScorePrefab = friendScore;
		}
		// This matches the targets panels in both LevelIntro and WindowLoose; both share the one
		// target prefab.
		foreach (DFPanelTargets targets in game.GetComponentsInChildren<DFPanelTargets>(true))
		{
			targets.targetPrefab = target;
			SetAvatars(targets);
		}
	}

	/// <summary>A tooltip on a control (DFToolTipHandler with its type).</summary>
	private static void Tip(dfControl control, ToolTipType type)
	{
		// The type set here is the only setting the handler receives from the outline builder.
		control.gameObject.AddComponent<DFToolTipHandler>().m_toolTipType = type;
	}

	/// <summary>A DF prefab: the outline's root control is the prefab's root, placed at its parent's corner when added.</summary>
	private static GameObject DfPrefab(string outline)
	{
		// Passing go as root makes the outline's first control live on the prefab object itself.
		// With a null parent, Place only sizes that root, while its children are still placed
		// relative to it.
		return Engine.CreatePrefab("prefab", go => Ui(null, outline, go)).gameObject;
	}

	/// <summary>Builds an outline under parent (into root for its first control, if given) and returns its first control.</summary>
	private static dfControl Ui(Transform parent, string outline, GameObject root = null)
	{
		// Components are collected as (object, "+A +B") pairs and added only after the loop, so
		// each one is attached once every control of the outline already exists.
		List<KeyValuePair<GameObject, string>> scripts = new List<KeyValuePair<GameObject, string>>();
		// stack[i] holds the most recent control at depth i, so a line at depth d hangs under
		// stack[d - 1].
		List<Transform> stack = new List<Transform>();
		// The first control is both the one returned and the one that takes root's object.
		dfControl first = null;
		foreach (string line in outline.Split('\n'))
		{
			// Blank lines are skipped, including the empty first line that each verbatim outline
			// starts with.
			if (line.Trim().Length == 0)
			{
				continue;
			}
			// Stripping '\r' lets the regex match when the source text has CRLF line ends.
			Match m = s_outlineLine.Match(line.TrimEnd('\r'));
			if (!m.Success)
			{
				throw new FormatException("outline: " + line);
			}
			// Two spaces per level, for example four spaces give depth 2. An odd count rounds
			// down, so three spaces also mean depth 1.
			int depth = m.Groups[1].Length / 2;
			// The stack is cut back to this line's depth. A line may go at most one level deeper
			// than the line before it; a bigger jump makes depth exceed the stack's count and
			// RemoveRange throws.
			stack.RemoveRange(depth, stack.Count - depth);
			Transform up = depth > 0 ? stack[depth - 1] : parent;
			// root is used only for the first control; every later control gets a new object under
			// its parent.
			GameObject go = first == null && root != null ? root : Obj(m.Groups[2].Value, up, null);
			// The name is set again so that a supplied root object also takes the outline's name.
			go.name = m.Groups[2].Value;
			dfControl c = (dfControl)go.AddComponent(ControlType(m.Groups[3].Value));
			// The control is placed against up, which is null for a DfPrefab root, so the root
			// keeps its position.
			Place(c, up, m.Groups[4].Value);
			// The flags group is searched as one string, so "hidden auto" in either order sets
			// both.
			if (m.Groups[5].Value.Contains("hidden")) c.IsVisible = false;
			if (m.Groups[5].Value.Contains("auto")) Flow(c);
			// An empty quoted text "" still matches and sets an empty text.
			if (m.Groups[6].Success) SetText(c, m.Groups[6].Value);
			// Controls with no components are listed too; an empty list adds nothing below.
			scripts.Add(new KeyValuePair<GameObject, string>(go, m.Groups[7].Value));
			stack.Add(go.transform);
			// The first control is recorded only once; later lines never replace it.
			first = first ?? c;
		}
		// The pairs follow outline order, so a parent's components are added before its
		// children's.
		foreach (KeyValuePair<GameObject, string> s in scripts)
		{
			// Splitting on both ' ' and '+' turns " +DFGameEvents +DFSpriteArrowDown" into the two
			// names.
			foreach (string name in s.Value.Split(new char[] { ' ', '+' }, StringSplitOptions.RemoveEmptyEntries))
			{
				// Names are looked up in the assembly that holds MenuController, so a component
				// must be a type of that assembly.
				Type type = typeof(MenuController).Assembly.GetType(name);
				if (type == null)
				{
					throw new ArgumentException("outline: no component " + name);
				}
				s.Key.AddComponent(type);
			}
		}
		return first;
	}

	/// <summary>
	/// Maps the outline's kind word to a DF control type; an unknown word throws rather than
	/// building a wrong control.
	/// </summary>
	private static Type ControlType(string kind)
	{
		switch (kind)
		{
			case "panel": return typeof(dfPanel);
			case "label": return typeof(dfLabel);
			case "button": return typeof(dfButton);
			case "sprite": return typeof(dfSprite);
			case "checkbox": return typeof(dfCheckbox);
			case "textbox": return typeof(dfTextbox);
			case "listbox": return typeof(dfListbox);
			case "progress": return typeof(dfProgressBar);
			case "scrollpanel": return typeof(dfScrollPanel);
			case "scrollbar": return typeof(dfScrollbar);
			case "hsprite": return typeof(dfHSprite);
			case "websprite": return typeof(dfWebSprite);
		}
		throw new ArgumentException("outline: no control type " + kind);
	}

	/// <summary>
	/// Size and place from "x,y,w,h" (GUI pixels, y down from the parent's top-left corner; a top control's parent is the
	/// screen, whose centre is the manager's origin). Set on the transform directly: a control's place is its local
	/// position in units of 2 / FixedHeight per pixel.
	/// </summary>
	private static void Place(dfControl c, Transform parent, string geometry)
	{
		// A line without '@' keeps the new control's default size and position.
		if (geometry.Length == 0)
		{
			return;
		}
		string[] v = geometry.Split(',');
		// Size uses w and h, which may be "W", "H" or "W-n", so full-width bars follow the screen.
		c.Size = new Vector2(Gui(v[2]), Gui(v[3]));
		// Only a control directly under the object with dfGUIManager is measured from the screen's
		// centre; any other parent's own position is taken as its top-left corner, so the origin
		// is zero.
		Vector2 origin = parent != null && parent.GetComponent<dfGUIManager>() != null ? s_gui * 0.5f : Vector2.zero;
		if (parent != null)
		{
			// Taking a 720x1280 screen as an example, MainMenu at 0,0 gives (-360, 640) × 2/1280 =
			// (-0.5625, 1). Its child ButtonMap at 190,400 gives (190, -400) × 2/1280 = (0.297,
			// -0.625). Pixel y grows downward, so it is subtracted.
			c.transform.localPosition = new Vector3(Gui(v[0]) - origin.x, origin.y - Gui(v[1]), 0f) * (2f / s_gui.y);
		}
	}

	/// <summary>A number, or W / H (the screen's GUI width / height) minus an optional number.</summary>
	private static float Gui(string value)
	{
		// A zero full means the value starts with neither W nor H and is read as a plain
		// invariant-culture number.
		float full = value.StartsWith("W") ? s_gui.x : value.StartsWith("H") ? s_gui.y : 0f;
		if (full == 0f)
		{
			return float.Parse(value, CultureInfo.InvariantCulture);
		}
		// "W-110" skips the letter and the minus, giving s_gui.x - 110; a bare "W" or "H" returns
		// the full size.
		return value.Length > 1 ? full - float.Parse(value.Substring(2), CultureInfo.InvariantCulture) : full;
	}

	/// <summary>
	/// Only panels and scroll panels take "auto"; on any other kind the flag is ignored.
	/// </summary>
	private static void Flow(dfControl c)
	{
		if (c is dfPanel) ((dfPanel)c).AutoLayout = true;
		if (c is dfScrollPanel) ((dfScrollPanel)c).AutoLayout = true;
	}

	/// <summary>
	/// Only labels, buttons and textboxes take the quoted text; on other kinds, such as sprites or
	/// checkboxes, it is dropped.
	/// </summary>
	private static void SetText(dfControl c, string text)
	{
		if (c is dfLabel) ((dfLabel)c).Text = text;
		if (c is dfButton) ((dfButton)c).Text = text;
		if (c is dfTextbox) ((dfTextbox)c).Text = text;
	}
}
