/*
 * Runs one level of a line-matching board game as a state machine that Update advances once per
 * frame. When the loaded board has tutorial steps, it walks the TUTOR_* states. Otherwise it
 * cycles through opponent emission, the player's move, chain validation, and the win or loss
 * sequence. Board work goes to BoardBalls and BoardCells and screen work goes to DFGameEvents.
 * Many of those calls, and public callbacks such as OnEffectiveHit, can write m_state themselves,
 * so Update often re-checks the state after a call before choosing the next one. Progress for the
 * four game kinds lives in a ScoreValues object, which also feeds the RubyScoreSystem. InitGame
 * must run, through the START state, before any member that reads m_boardData.
 */
using UnityEngine;
using System;
using System.Collections;

using System.Collections.Generic;
public class GameController : MonoBehaviour
{
    /// <summary>
    /// Number of items of each newly opened inventory type that is granted when the player wins the
    /// current map level, in both the tutorial and the regular win paths.
    /// </summary>
    public const int PRESENTED_INVENTORY_COUNT = 2;
    /// <summary>
    /// The tutorial waits this long before the next opponent step. After a chain longer than
    /// chainLength, m_tutorWaitOpponentStepDuration switches to the SMALL value for a single wait
    /// and is then reset to this one.
    /// </summary>
    public const float TUTOR_WAIT_OPPONENT_STEP_DURATION = 2;
    public const float TUTOR_WAIT_OPPONENT_STEP_DURATION_SMALL = 0.5f;
    public const float TUTOR_OPPONENT_MOVING_DURATION = 1.6f;
    /// <summary>
    /// Pause after an opponent move before chains are validated. The same value is also reused as
    /// the delay before an avatar flag appears and as the vertical lift of the monster avatar.
    /// </summary>
    public const float OPPONENT_MOVING_DURATION = 1.2f;
    public const float TUTOR_MOVING_END_DURATION = 1;
    public const float TUTOR_SHOW_CHAINS_DURATION = 1;
    /// <summary>
    /// The durations below are in seconds. Most are added to Time.time to form an absolute deadline
    /// that a waiting state compares against each frame.
    /// </summary>
    public const float WAIT_MOVE_CELLS_DURATION = 0.5f;
    public const float PLATE_FLY_DURATION = 0.75f;
    public const float PLATE_REMOVE_DURATION = 0.5f;
    public const float BALL_FLY_DURATION = 1;
    public const float SHOW_FIGURE_DURATION = 0.4f;
    public const float WAIT_PLAYER_WON_DURATION = 1;
    /// <summary>
    /// Besides delaying the loss screen, this value is passed to RubyScoreSystem.AddScoreEffect in
    /// FlyAddedScore.
    /// </summary>
    public const float WAIT_OPPONENT_WON_DURATION = 1.4f;
    public const float WAIT_SHOW_NEW_FIGURE = 1;
    /// <summary>
    /// Also fixes the avatar flight in FlyAvatar: the flight lasts 2 - 0.5 - 0.3 = 1.2 seconds, so
    /// the animation ends before AVATARS_IDLE stops waiting.
    /// </summary>
    public const float WAIT_AVATARS_DURATION = 2;
    public const float WAIT_HINT_DURATION = 3;

    public GameObject avatarMonsterPrefab;
    public GameObject avatarPlatePrefab;
    public GameObject avatarDwellerSoulPrefab;
    /// <summary>
    /// Slot 0 serves the common target and slot i+1 serves target color i. If there are fewer
    /// prefabs than avatars needed, InitAvatarBalls uses element 0 for all of them.
    /// </summary>
    public GameObject[] avatarBallPrefabs;
    public GameObject avatarDiggerBwPrefab;
    public GameObject avatarDiggerColoredPrefab;
    public GameObject avatarJellyfishBwPrefab;
    public GameObject avatarJellyfishColoredPrefab;
    public GameObject avatarMonster1BwPrefab;
    public GameObject avatarMonster1ColoredPrefab;
    public GameObject avatarLizardBwPrefab;
    public GameObject avatarLizardColoredPrefab;
    public GameObject avatarStonePrefab;

    /// <summary>
    /// FlyText returns without doing anything when this is null.
    /// </summary>
    public GUIText flyingTextPrefab;

    public GameObject fireworkPrefab;
    public GameObject shieldEffectPrefab;
    

    private BoardData m_boardData;
    private GameObject m_board;
    private BoardCells m_boardCells;
    private BoardBalls m_boardBalls;
    private AudioSound m_audioSound;
    private MusicManager m_musicManager;

    /// <summary>
    /// Increased after each effective hit, set back to 0 by OnDummyHit and CreateGame, and saved
    /// under the key "hits". A value above 0 picks the Sequence combo and the LineCombo2 sound.
    /// </summary>
    private int m_countHitSeries; // tells if it is chain 2,3,... in a row

    private bool m_isMapGame;


    // player properties
    private ScoreValues m_scoreValues;

    /// <summary>
    /// While true, Save deletes the stored game instead of writing it, and ValidateNoMovables does
    /// nothing.
    /// </summary>
    private bool m_gameFinished;
    /// <summary>
    /// Loop flag read by MakeFireworks. Fireworks sets it to true, and StopFireworks or the spawn
    /// limit sets it to false.
    /// </summary>
    private bool m_fireworks;

    // Avatars
    private GameObject m_avatarMonster;
    private GameObject m_avatarPlate;
    /// <summary>
    /// Both arrays are created together in InitAvatarBalls with playerTargets.Length + 1 entries.
    /// Entry 0 is the common target and entry i+1 is color target i; the positions array remembers
    /// where each avatar was placed.
    /// </summary>
    private GameObject[] m_avatarBalls;
    private Vector3[] m_avatarBallPositions;
    /// <summary>
    /// Exactly three stone objects are created the first time InitAvatarStones is asked to show
    /// any; afterwards they are only toggled and repositioned.
    /// </summary>
    private GameObject[] m_avatarStones;

    //Tutorial
    private bool m_isTutorial;
    /// <summary>
    /// True when tutorial steps exist and the board is not a general view. Unlike m_isTutorial, it
    /// is not cleared when the tutorial hands over to normal play, so analytics still see it.
    /// </summary>
    private bool m_isTrueTutorial;
    private Tutorial m_tutorial;
    //Specific Tutorial Cases
    private bool m_isFirstStepAfterTutorial;

    // waiting and idle stuff
    private GameState m_state;
    /// <summary>
    /// Starts at the long wait. The validate states may shorten it, and TUTOR_UPDATE_PLAYER_STATE
    /// resets it right after using it.
    /// </summary>
    private float m_tutorWaitOpponentStepDuration = TUTOR_WAIT_OPPONENT_STEP_DURATION;
    /// <summary>
    /// These hold absolute Time.time deadlines that the matching waiting states compare against.
    /// </summary>
    private float m_tutorWaitOpponentStepTime;
    private float m_opponentMovedTime;
    private float m_waitEndTime;
    private float m_showChainsTime;
    private float m_waitAvatarsTime;
    private float m_cellsMovedTime;
    /// <summary>
    /// Measured with Time.unscaledTime, so the hint delay keeps counting even if the time scale
    /// changes.
    /// </summary>
    private float m_playerIdleStartTime;
    private float m_hintWaitTime;     // hint appears after this time of player inaction
    private bool m_isHintShown;       // true if hint is currently shown
    private bool m_isHintNotAllowed;  // true if no need to shown hint (increase m_playerIdleStartTime to delay)

    private RubyScoreSystem m_rubyScoreSystem;

    private DFGameEvents m_dfGameEvents;

    private LivesSystem m_livesSystem;

    /// <summary>
    /// The figure the player must currently build in Figures levels. It is null after ClearFigure,
    /// and its key is saved as "fm".
    /// </summary>
    private FMatrix m_figureMatrix;
    private FigureGenerator m_figureGenerator;

    /// <summary>
    /// The first PLAYER_STEP of an attempt takes a temporary life. Winning or giving up clears this
    /// flag and calls ReturnLifeLimit.
    /// </summary>
    private bool m_playerMadeMove; // true if player made some move
    private LooseReason m_looseReason;

    /// <summary>
    /// True only for a map level outside editor mode whose number equals the map model's current
    /// level. It gates gift inventory, retry counting and the lost-level record.
    /// </summary>
    private bool m_isCurrentLevel;

    /// <summary>
    /// Reset in InitGame and increased by Time.deltaTime at the end of every Update, in every
    /// state. BackOffice reports it.
    /// </summary>
    private float m_levelTimeSec;
    private int m_levelNum;

    /// <summary>
    /// Set when the tutorial runs out of steps during a chained player step rather than after an
    /// opponent step. It is read when the tutorial ends.
    /// </summary>
    private bool m_isTutorContinuePlayerStep;
    private bool m_isTutorNoSourcePlayerStep; //tutorial step when it is impossible to select source

    /// <summary>
    /// Time of the last effective hit, used by GetScoreFractionForTime to reward quick successive
    /// hits. OnDummyHit sets it to 0, which makes the next pause long enough to earn no bonus.
    /// </summary>
    private float m_lastEffectiveHitTime;
    /// <summary>
    /// Score gained during one OnEffectiveHit call, summed across the ruby system calls and shown
    /// by FlyAddedScore.
    /// </summary>
    private int m_addedScoreOnEffectiveHit;

    /// <summary>
    /// Stops ShowFigureFromTutorial from replacing the figure on every tutorial step.
    /// OnEffectiveHit clears it when a figure is picked, so the next step may show a new one.
    /// </summary>
    private bool m_isTutorialNewFigureShown;

    /// <summary>
    /// Progress captured just before a change, so the code can detect the moment progress crosses
    /// 50 percent and report it once.
    /// </summary>
    private float m_progressPercent;

    /// <summary>
    /// Set in InitGame when chainLength is below 4. It changes move costs, combo scoring and the
    /// figure generator. For example, a chainLength of 3 makes this true and also forces
    /// m_isOnLevelStrictFigures.
    /// </summary>
    private bool m_isSmallChain;
    private bool m_isOnLevelStrictFigures;

	public GameController()
	{
	}

    /// <summary>
    /// The score properties further down return the live arrays, whereas this returns the result of
    /// ScoreValues.Clone.
    /// </summary>
    public ScoreValues GetScoreValues()
    {
        return m_scoreValues.Clone();
    }

    /// <summary>
    /// Looks up collaborators by scene tag and menu singletons, so the tagged AudioSound,
    /// AudioMusic, Board and LivesSystem objects must already be in the scene when this component
    /// wakes.
    /// </summary>
    private void Awake()
    {
        // Makes touch input arrive as mouse events, so board input code can use the mouse API on
        // touch devices.
        Input.simulateMouseWithTouches = true;
        m_audioSound = GameObject.FindWithTag("AudioSound").GetComponent<AudioSound>();
        m_musicManager = GameObject.FindWithTag("AudioMusic").GetComponent<MusicManager>();

        m_board = GameObject.FindWithTag("Board");
        m_boardCells = m_board.GetComponent<BoardCells>();
        m_boardBalls = m_board.GetComponent<BoardBalls>();
        m_rubyScoreSystem = new RubyScoreSystem();

        // Takes the game screen's event component from the MenuController singleton, so that
        // singleton must be initialized before this Awake runs.
        m_dfGameEvents = MenuController.instance.dfGame.GetComponent<DFGameEvents>();
        m_livesSystem = GameObject.FindWithTag ("LivesSystem").GetComponent<LivesSystem>();

        m_scoreValues = new ScoreValues();

        InitAvatars();
    }

    /// <summary>
    /// Performs one step of the state machine per frame. START runs InitGame, which sets the next
    /// state itself. The m_isTutorial flag, read fresh every frame, chooses between the tutorial
    /// and gameplay switches, so clearing it in TUTOR_REQUEST_END moves play into the second switch
    /// on the next frame. The idle and *_IDLE cases do nothing; the machine leaves them only when
    /// another caller writes m_state through the state property or a callback.
    /// </summary>
    void Update()
    {
        if (m_state == GameState.START)
        {
            InitGame();
        }
        else
        {
            // While the tutorial runs, the opponent's and the player's moves are scripted by
            // m_tutorial.currentStep, and BoardCells shows where the player must drag.
            if (m_isTutorial)
            {
                switch (m_state)
                {
                    // The intro panel stays up until OnIntroClosedToPlay moves the state to
                    // TUTOR_AVATARS.
                    case GameState.TUTOR_INTRO:
                        BackOffice(m_state);
                        m_dfGameEvents.levelIntro.Show(m_boardData, true);
                        m_state = GameState.TUTOR_INTRO_IDLE;
                        break;

                    case GameState.TUTOR_INTRO_IDLE:
                        break;

                    // Deleting the stored game here means that quitting during the tutorial does
                    // not resume a half-played board.
                    case GameState.TUTOR_AVATARS:
                        Inventory.instance.ClearVirtualAndSave(); // clear temporary inventory
                        DeleteSavedGame();
                        BackOffice(m_state);
                        ShowRequiredAvatars(false);
                        FlyAvatars();
                        m_waitAvatarsTime = Time.time + WAIT_AVATARS_DURATION;
                        m_state = GameState.TUTOR_AVATARS_IDLE;
                        break;

                    case GameState.TUTOR_AVATARS_IDLE:
                        // FlyAvatars does nothing for Figures levels, so those levels do not wait
                        // out the avatar delay.
                        if (m_boardData.kind == GameKind.Figures
						    || Time.time >= m_waitAvatarsTime)
                        {
                            m_state = GameState.TUTOR_OPPONENT_FIRST_STEP;
                        }
                        break;

                    // Runs the first scripted opponent move. Whichever branch is taken below, the
                    // last assignment in this case leaves the machine in TUTOR_OPPONENT_MOVING,
                    // which arms the 1.6 second wait on the next frame.
                    case GameState.TUTOR_OPPONENT_FIRST_STEP:
                        m_tutorial.FirstStep();
                        BackOffice(m_state);
                        // do first tutor step
                        bool isBallMoving = m_boardBalls.UpdateFromTutorial();
                        if (isBallMoving)
                        {
                            m_audioSound.Emit();
                            m_state = GameState.TUTOR_OPPONENT_MOVING;
                        }
                        else
                        {
                            m_opponentMovedTime = 0;
                            m_state = GameState.TUTOR_OPPONENT_MOVED;
                        }
                        ShowFigureFromTutorial();
                        m_dfGameEvents.SetTutorialText(m_tutorial.currentStep.tutorText.GetTextOrDefault(TutorTextType.Info, TutorTextType.Step));
                        UpdateWizardAvatarPosition();
                        // Does nothing unless the level is a Terminator level.
                        SetMonsterCounters(m_boardBalls.totalMonstersToEmit,
						                   m_boardBalls.GetTotalMonstersToCatch(),
                                           false);

                        //Start additional tutorial steps
                        if (!m_isTrueTutorial && m_tutorial.Count == 1)
                        {
                            // For a general-view board with a single tutorial step, the regular
                            // opening emissions of artefacts, monsters and an extra opponent step
                            // also run.
                            m_boardBalls.EmitMonsterArtefacts(true);
                            m_boardBalls.EmitMonsters(true);
                            m_boardBalls.AdditionalOpponentStep(true);
                        }
                        //End additional tutorial steps

                        //validate after first move
                        m_state = GameState.TUTOR_OPPONENT_MOVING;
                        break;

                    // Advances the script. A null currentStep means the steps are exhausted, and
                    // the tutorial moves on to its end check.
                    case GameState.TUTOR_OPPONENT_STEP:
                        m_tutorial.NextStep();
                        BackOffice(m_state);

                        if (m_tutorial.currentStep == null)
                        {
                            m_state = GameState.TUTOR_REQUEST_END;
                        }
                        else
                        {
                            //Start custom scenarios  
                            m_isTutorNoSourcePlayerStep = false;
                            //End custom scenarios  

                            bool launched = m_boardBalls.UpdateFromTutorial();
                            if (launched)
                            {
                                m_audioSound.Emit();
                                m_state = GameState.TUTOR_OPPONENT_MOVING;
                            }
                            else
                            {
                                // do not waiting if ball did not move
                                m_opponentMovedTime = 0;
                                m_state = GameState.TUTOR_OPPONENT_MOVED;
                            }
                            ShowFigureFromTutorial();
                            m_dfGameEvents.SetTutorialText(m_tutorial.currentStep.tutorText.GetTextOrDefault(TutorTextType.Info, TutorTextType.Step));
                            UpdateWizardAvatarPosition();
                        }
                        break;

                    // Takes one frame to turn the moving state into a timed wait.
                    case GameState.TUTOR_OPPONENT_MOVING:
                        m_state = GameState.TUTOR_OPPONENT_MOVED;
                        m_opponentMovedTime = Time.time + TUTOR_OPPONENT_MOVING_DURATION;
                        break;

                    case GameState.TUTOR_OPPONENT_MOVED:
                        if (Time.time >= m_opponentMovedTime)
                        {
                            m_state = GameState.TUTOR_VALIDATE_OPPONENT_STEP;
                        }
                        break;

                    case GameState.TUTOR_VALIDATE_OPPONENT_STEP:
                        // MarkChains reports whether the opponent's move completed any chains. If
                        // it did, they are displayed for TUTOR_SHOW_CHAINS_DURATION before the
                        // player state is updated.
                        bool mark = m_boardBalls.MarkChains();
                        if (mark)
                        {
                            m_showChainsTime = Time.time + TUTOR_SHOW_CHAINS_DURATION;
                            int ball_count = m_boardBalls.ShowChains();
                            // A chain longer than the level's chain length shortens the following
                            // wait. For example, with chainLength 5, six balls give 0.5 seconds
                            // and five balls give 2 seconds.
                            m_tutorWaitOpponentStepDuration  = ball_count > m_boardData.parameters.chainLength ? TUTOR_WAIT_OPPONENT_STEP_DURATION_SMALL : TUTOR_WAIT_OPPONENT_STEP_DURATION;
                            // Sound priority: a running hit series plays LineCombo2, otherwise
                            // more than four balls play LineCombo1, otherwise the plain line sound
                            // plays. The same choice is repeated in the other validate states.
                            if (m_countHitSeries > 0)
                            {
                                m_audioSound.LineCombo2();
                            }
                            else if (ball_count > 4)
                            {
                                m_audioSound.LineCombo1();
                            }
                            else
                            {
                                m_audioSound.Line();
                            }
                            m_state = GameState.TUTOR_WAIT_UPDATE_PLAYER_STATE_WITHOUT_STEP;
                        }
                        else
                        {
                            // add additional balls after opponent's step
                            m_boardBalls.UpdateArtefactsAfterOpponentStep();
                            m_state = GameState.TUTOR_PLAYER_STEP_INFO;
                        }
                        break;

                    case GameState.TUTOR_WAIT_UPDATE_PLAYER_STATE_WITHOUT_STEP:
                        if (Time.time >= m_showChainsTime)
                        {
                            m_state = GameState.TUTOR_UPDATE_PLAYER_STATE_WITHOUT_STEP;
                        }
                        break;

                    case GameState.TUTOR_UPDATE_PLAYER_STATE_WITHOUT_STEP:
                        // These calls can change m_state, for example through OnEffectiveHit and
                        // OnGameFinished. The check below keeps any state they set and otherwise
                        // returns to the opponent.
                        m_boardBalls.UpdatePlayerState(false);
                        bool emitted = m_boardBalls.EmitAdditionalBalls();
                        m_boardBalls.UpdateArtefactsOnStep(true);

                        // opponent may miss due to full cells
                        if (m_state == GameState.TUTOR_UPDATE_PLAYER_STATE_WITHOUT_STEP)
                        {
                            m_state = GameState.TUTOR_OPPONENT_STEP;
                        }
                        break;

                    case GameState.TUTOR_PLAYER_STEP_INFO:
                        // Steps with an info element first highlight a screen area and wait in the
                        // idle state for the player to continue. Steps without one go straight to
                        // the player's move.
                        if (m_tutorial.currentStep.gameInfoElement == GameInfoElement.NoInfo)
                        {
                            m_state = GameState.TUTOR_PLAYER_STEP;
                        }
                        else
                        {
                            ShowTutorialInfoElement(m_tutorial.currentStep.gameInfoElement);
                            m_state = GameState.TUTOR_PLAYER_STEP_INFO_IDLE;
                        }
                        break;

                    case GameState.TUTOR_PLAYER_STEP_INFO_IDLE:
                        break;

                    case GameState.TUTOR_PLAYER_STEP:
                        // A step that names an inventory item asks the player to pick it from the
                        // panel. Otherwise the step must name a source cell for a ball drag.
                        if (m_tutorial.currentStep.inventory != null)
                        {
                            m_dfGameEvents.ShowTutorialInventory(m_tutorial.currentStep.inventory);
                            m_state = GameState.TUTOR_PLAYER_SELECT_INVENTORY;
                            m_dfGameEvents.SetTutorialText(m_tutorial.currentStep.tutorText.GetTextOrDefault(TutorTextType.Source, TutorTextType.Step));
                            UpdateWizardAvatarPosition();
                        }
                        else
                        {
                            // A null cell means this step gives no source to select. The step is
                            // marked and the opponent moves again instead.
                            CellModel cm = m_boardCells.GetCellTutorSource();

                            if (cm != null)
                            {
                                // If the scripted source ball is already selected, the source
                                // prompt is skipped and the target prompt shows at once.
                                if (m_boardBalls.IsBallSelected(cm.row, cm.col))
                                {
                                    m_state = GameState.TUTOR_PLAYER_SOURCE_SELECTED;
                                }
                                else
                                {
                                    m_boardCells.ShowTutorSourceTargetDrag(true);
                                    m_state = GameState.TUTOR_PLAYER_SELECT_SOURCE;
                                    m_dfGameEvents.SetTutorialText(m_tutorial.currentStep.tutorText.GetTextOrDefault(TutorTextType.Source, TutorTextType.Step));
                                    UpdateWizardAvatarPosition();

                                    // With the early path setting the drag path appears at the
                                    // source stage; without it the path appears once the source is
                                    // chosen, in TUTOR_PLAYER_SOURCE_SELECTED.
                                    if (Settings.instance.isEarlyTutorialPath)
                                    {
                                        m_boardCells.ShowSourceTargetPath(m_boardBalls);
                                    }
                                }
                            }
                            else
                            {
                                //Start custom scenario
                                m_isTutorNoSourcePlayerStep = true;
                                // The flag set above is read later in TUTOR_REQUEST_END and reset
                                // at the start of the next opponent step.
                                m_state = GameState.TUTOR_OPPONENT_STEP;
                                //End custom scenario
                            }
                        }
                        break;

                    case GameState.TUTOR_CONTINUE_PLAYER_STEP:
                        // Chains another scripted player action with no opponent move in between.
                        // Running out of steps here marks the flag that TUTOR_REQUEST_END reads.
                        m_tutorial.NextStep();
                        BackOffice(m_state);

                        if (m_tutorial.currentStep == null)
                        {
                            //Start custom scenario
                            m_isTutorContinuePlayerStep = true;
                            //End custom scenario

                            m_state = GameState.TUTOR_REQUEST_END;
                        }
                        else
                        {
                            bool launched = m_boardBalls.UpdateFromTutorial();
                            if (launched)
                            {
                            }
                            // Shows the drag path for the next chained step before prompting the
                            // player again.
                            m_boardCells.ShowSourceTargetPath(m_boardBalls);
                            ShowFigureFromTutorial();
                            m_state = GameState.TUTOR_PLAYER_STEP;
                            m_dfGameEvents.SetTutorialText(m_tutorial.currentStep.tutorText.GetTextOrDefault(TutorTextType.Info, TutorTextType.Step));
                            UpdateWizardAvatarPosition();
                        }
                        break;

                    case GameState.TUTOR_PLAYER_SELECT_INVENTORY:
                        break;

                    case GameState.TUTOR_PLAYER_INVENTORY_SELECTED:
                        m_dfGameEvents.ShowTutorialInventory(null); // hide all

                        // ShowTutorTarget returns false when the step has no target to pick, and
                        // then the inventory use is treated as complete.
                        if (m_boardCells.ShowTutorTarget(true))
                        {
                            m_state = GameState.TUTOR_PLAYER_SELECT_INVENTORY_TARGET;
                            m_dfGameEvents.SetTutorialText(m_tutorial.currentStep.tutorText.GetTextOrDefault(TutorTextType.Target, TutorTextType.Step));
                            UpdateWizardAvatarPosition();
                        }
                        else
                        {
                            m_state = GameState.TUTOR_CONTINUE_PLAYER_STEP;

                        }
                        break;

                    case GameState.TUTOR_PLAYER_SELECT_INVENTORY_TARGET:
                        break;

                    case GameState.TUTOR_PLAYER_INVENTORY_TARGET_SELECTED:
                        m_boardCells.ShowTutorTarget(false);
                        m_state = GameState.TUTOR_CONTINUE_PLAYER_STEP;
                        break;

                    case GameState.TUTOR_INVENTORY_START_MOVE:
                        m_boardCells.ShowTutorTarget(false);
                        // Of the inventory items, only recolor items cost a player move here.
                        // DecreasePlayerMoves itself charges only in small-chain levels with no
                        // hit series.
                        m_boardBalls.MoveInventory();

                        // recolor consumes player move
                        if (Inventory.instance.selectedItem != null && Inventory.instance.selectedItem.isRecolor)
                        {
                            DecreasePlayerMoves();
                        }

                        break;

                    case GameState.TUTOR_INVENTORY_MOVING:
                        break;

                    case GameState.TUTOR_INVENTORY_MOVED:
                        // Progress is captured before the item is used so that crossing 50 percent
                        // can be reported once. In the full version GetProgressPercent returns -1,
                        // so the report condition is never met.
                        m_progressPercent = GetProgressPercent();

                        m_boardBalls.UseInventory();
                        // The progress is compared before and after, and the event is sent only on
                        // the move that lifts it from below 50 to 50 or more.
                        if (Settings.isPlayerVersion && m_progressPercent < 50 && GetProgressPercent() >= 50)
                        {
                            CommonSpace.instance.backOffice.GameAnaliticsPass50(m_levelNum);
                        }

                        if (m_state == GameState.TUTOR_INVENTORY_MOVED)
                        {
                            m_state = GameState.TUTOR_CONTINUE_PLAYER_STEP;
                        }
                        break;

                    case GameState.TUTOR_PLAYER_RESELECT_SOURCE:
                        // Drops the current selection and returns to the source prompt with the
                        // drag hint shown again.
                        m_boardBalls.UnselectBall();
                        m_boardCells.ShowTutorTargetCircles(false);
                        m_boardCells.ShowTutorSourceTargetDrag(true);
                        m_state = GameState.TUTOR_PLAYER_SELECT_SOURCE;
                        break;

                    case GameState.TUTOR_PLAYER_SELECT_SOURCE:
                        break;

                    case GameState.TUTOR_PLAYER_SOURCE_SELECTED:
                        // Switches from the source-drag hint to the target circles and updates the
                        // tutorial text for the target.
                        BackOffice(m_state);
                        m_boardCells.ShowTutorSourceTargetDrag(false);
                        m_boardCells.ShowTutorTargetCircles(true);
                        m_state = GameState.TUTOR_PLAYER_SELECT_TARGET;
                        m_dfGameEvents.SetTutorialText(m_tutorial.currentStep.tutorText.GetTextOrDefault(TutorTextType.Target, TutorTextType.Step));
                        UpdateWizardAvatarPosition();

                        // Mirror of the early path setting: without it, the path is first shown at
                        // this stage.
                        if (!Settings.instance.isEarlyTutorialPath)
                        {
                            m_boardCells.ShowSourceTargetPath(m_boardBalls);
                        }
                        break;

                    case GameState.TUTOR_PLAYER_SELECT_TARGET:
                        break;

                    case GameState.TUTOR_PLAYER_TARGET_NOT_REACHABLE_SELECTED:
                        BackOffice(m_state);
                        m_boardCells.ShowTutorTargetCircles(false);
                        m_state = GameState.TUTOR_CONTINUE_PLAYER_STEP;
                        break;

                    case GameState.TUTOR_PLAYER_TARGET_SELECTED:
                        // Charges the move before the ball starts moving. BackOffice then logs
                        // this state, and the wizard avatar is repositioned.
                        DecreasePlayerMoves();
                        BackOffice(m_state);
                        UpdateWizardAvatarPosition();

                        m_boardCells.ShowTutorTargetCircles(false);
                        m_boardBalls.Move();
                        m_state = GameState.TUTOR_MOVING;
                        break;

                    case GameState.TUTOR_MOVING:
                        break;

                    case GameState.TUTOR_MOVED:
                        m_boardCells.HideSourceTargetPath();
                        // Moved can set a different state, for example when the move ends the
                        // level. Validation runs only if nothing else has claimed m_state.
                        m_boardBalls.Moved();
                        if (m_state == GameState.TUTOR_MOVED)
                        {
                            m_state = GameState.TUTOR_VALIDATE_PLAYER_STEP;
                        }
                        break;

                    case GameState.TUTOR_VALIDATE_PLAYER_STEP:
                        // After the player's move: a new chain is displayed; otherwise a selected
                        // Repeater item is spent and the opponent moves; otherwise the move counts
                        // as a miss and the board may shift its cells.
                        bool validateMark = m_boardBalls.MarkChains();
                        if (validateMark)
                        {
                            m_showChainsTime = Time.time + TUTOR_SHOW_CHAINS_DURATION;
                            int ball_count = m_boardBalls.ShowChains();
                            m_tutorWaitOpponentStepDuration  = ball_count > m_boardData.parameters.chainLength ? TUTOR_WAIT_OPPONENT_STEP_DURATION_SMALL : TUTOR_WAIT_OPPONENT_STEP_DURATION;
                            if (m_countHitSeries > 0)
                            {
                                m_audioSound.LineCombo2();
                            }
                            else if (ball_count > 4)
                            {
                                m_audioSound.LineCombo1();
                            }
                            else
                            {
                                m_audioSound.Line();
                            }
                            m_state = GameState.TUTOR_WAIT_UPDATE_PLAYER_STATE;
                        }
                        else
                        {
                            // With a Repeater selected, a move that forms no chain spends the item
                            // instead of going through OnDummyHit's miss handling.
                            if (Inventory.instance.selected == InventoryType.Repeater)
                            {
                                UseSelectedInventory();
                                m_boardBalls.UpdateArtefactsOnStep(true);
                                m_state = GameState.TUTOR_OPPONENT_STEP;
                            }
                            else
                            {
                                // OnDummyHit can end the level and set m_state. The check below
                                // continues only if it did not.
                                OnDummyHit();
                                if (m_state == GameState.TUTOR_VALIDATE_PLAYER_STEP) // may be changed inside
                                {
                                    // MoveCells returns true when cells actually moved. The state
                                    // then waits WAIT_MOVE_CELLS_DURATION so the movement can play
                                    // before chains are checked again.
                                    if (m_boardCells.MoveCells(m_boardBalls))
                                    {
                                        m_audioSound.MovingCells();
                                        m_cellsMovedTime = Time.time + WAIT_MOVE_CELLS_DURATION;
                                        m_state = GameState.TUTOR_WAIT_MOVING_CELLS;
                                    }
                                    else
                                    {
                                        m_state = GameState.TUTOR_UPDATE_ARTEFACTS_BEFORE_OPPONENT_STEP;
                                    }
                                }
                            }
                        }
                        break;

                    case GameState.TUTOR_WAIT_MOVING_CELLS:
                        if (Time.time >= m_cellsMovedTime)
                        {
                            m_state = GameState.TUTOR_CELLS_MOVED;
                        }
                        break;

                    case GameState.TUTOR_CELLS_MOVED:
                        bool needMark = m_boardBalls.MarkChains(); // validate chains after space is added
                        if (needMark)
                        {
                            m_showChainsTime = Time.time + TUTOR_SHOW_CHAINS_DURATION;
                            int ball_count = m_boardBalls.ShowChains();
                            if (m_countHitSeries > 0)
                            {
                                m_audioSound.LineCombo2();
                            }
                            else if (ball_count > 4)
                            {
                                m_audioSound.LineCombo1();
                            }
                            else
                            {
                                m_audioSound.Line();
                            }
                            m_state = GameState.TUTOR_WAIT_UPDATE_PLAYER_STATE_WITHOUT_STEP;
                        }
                        else
                        {
                            m_state = GameState.TUTOR_UPDATE_ARTEFACTS_BEFORE_OPPONENT_STEP;
                        }
                        break;

                    case GameState.TUTOR_UPDATE_ARTEFACTS_BEFORE_OPPONENT_STEP:
                        // Updates artefacts with false before the opponent moves, compared with
                        // true after the player's state is updated.
                        m_boardBalls.UpdateArtefactsOnStep(false);
                        m_state = GameState.TUTOR_OPPONENT_STEP;
                        break;

                    case GameState.TUTOR_WAIT_UPDATE_PLAYER_STATE:
                        if (Time.time >= m_showChainsTime)
                        {
                            m_state = GameState.TUTOR_UPDATE_PLAYER_STATE;
                        }
                        break;

                    case GameState.TUTOR_UPDATE_PLAYER_STATE:
                        // Applies the player's chain results. EmitAdditionalBalls and
                        // UpdateArtefactsOnStep can change m_state, which the check below
                        // respects.
                        m_boardBalls.UpdatePlayerState(true);
                        emitted = m_boardBalls.EmitAdditionalBalls();
                        m_boardBalls.UpdateArtefactsOnStep(true);
                        if (m_state == GameState.TUTOR_UPDATE_PLAYER_STATE)
                        {
                            m_state = GameState.TUTOR_WAIT_OPPONENT_STEP;
                            // The wait uses the duration picked during validation, then the field
                            // is reset so the shortened wait applies only once.
                            m_tutorWaitOpponentStepTime = Time.time + m_tutorWaitOpponentStepDuration;
                            m_tutorWaitOpponentStepDuration = TUTOR_WAIT_OPPONENT_STEP_DURATION;
                        }
                        break;

                    case GameState.TUTOR_WAIT_OPPONENT_STEP:
                        if (Time.time >= m_tutorWaitOpponentStepTime)
                        {
                            m_state = GameState.TUTOR_OPPONENT_STEP;
                        }
                        break;

                    case GameState.TUTOR_REQUEST_END:
                        m_boardBalls.ClearTutorStepCounter(); // for tutorial level 5
                        // On a win the tutorial ends like a normal victory. Otherwise the tutorial
                        // hands over to regular play on the same board, starting from
                        // PLAYER_IDLE_START.
                        if (IsPlayerWon())
                        {
                            m_state = GameState.TUTOR_WAIT_END;
                            m_waitEndTime = Time.time + WAIT_PLAYER_WON_DURATION;
                            SetPlayerWon(true);
                            SetGameFinished(true);
                            UpdateLevelsRubiesSystem(true);
                        }
                        else
                        {
                            //Start custom backoffice scenario
                            if (Settings.isPlayerVersion)
                            {
                                if (!m_boardData.isGeneralView)
                                {
                                    CommonSpace.instance.backOffice.GameAnaliticsTutorFree(m_levelNum);
                                }
                            }
                            bool show_intro = 
                                m_countHitSeries == 0 
                                && !m_isTutorContinuePlayerStep 
                                && !m_isTutorNoSourcePlayerStep;
                            //End custom backoffice scenario

                            m_isTutorial = false;
                            // Set before ValidateNoMovables so that a board with no movable ball
                            // can replace it with OPPONENT_STEP, or with a finish state if there
                            // is no free cell.
                            m_state = GameState.PLAYER_IDLE_START;
                            InitAvatarWizard(false);
                            m_dfGameEvents.HideTutorialText();
                            // ValidateNoMovables does nothing while m_isTutorial is true, which is
                            // why the flag is cleared above first.
                            ValidateNoMovables();

                            // If the opponent must move first, the first regular opponent step
                            // uses FirstOpponentStep instead of NextOpponentStep; the
                            // OPPONENT_STEP case reads and clears this flag.
                            if (m_state == GameState.OPPONENT_STEP)
                            {
                                m_isFirstStepAfterTutorial = true;
                            }
                        }
                        break;

                    case GameState.TUTOR_WAIT_END:
                        // Waits for the timer and also for any delayed ruby award and ruby collect
                        // effect to finish, so the win screen does not cover them.
                        if (Time.time >= m_waitEndTime && !m_rubyScoreSystem.isRubyDelayed  && !m_boardBalls.boardEffects.isCollectRubyEffect)
                        {
                            m_state = GameState.TUTOR_END;
                        }
                        break;

                    case GameState.TUTOR_END:
                        InitAvatarWizard(false);
                        m_dfGameEvents.HideTutorialText();
                        UpdateSocial();
                        BackOffice(m_state);
                        // Only the current map level grants inventory that was newly opened at
                        // that level. Each type is added and one gift dialog is shown per type;
                        // ShowInventoryGiftDialog sets the next state after the last dialog.
                        if (m_isCurrentLevel)
                        {
                            IList<InventoryType> giftedInventory = Inventory.instance.GetNewOpenedTypes(m_levelNum);
                            if (giftedInventory == null || giftedInventory.Count == 0)
                            {
                                m_state = GameState.TUTOR_SHOW_WIN;
                            }
                            else
                            {
                                // add 2 inventory and show dialogs
                                foreach(InventoryType giftType in giftedInventory)
                                {
                                    Inventory.instance.AddAndSave(giftType, PRESENTED_INVENTORY_COUNT, false);
                                }
                                m_state = GameState.TUTOR_PRESENT_NEW_INVENTORY_IDLE;
                                // The IDLE state holds the machine while the dialogs are open. The
                                // last dialog's callback sets TUTOR_SHOW_WIN.
                                ShowInventoryGiftDialog(giftedInventory, 0, GameState.TUTOR_SHOW_WIN);
                            }
                        }
                        else
                        {
                            m_state = GameState.TUTOR_SHOW_WIN;
                        }
                        break;

                    case GameState.TUTOR_PRESENT_NEW_INVENTORY_IDLE:
                        break;

                    case GameState.TUTOR_SHOW_WIN:
                        // show combo with count 1
                        m_dfGameEvents.ShowFutureCombo(false);
                        m_dfGameEvents.ShowWin();

                        m_audioSound.Win();
                        m_musicManager.state = MusicState.Win;

                        ShowFireworks();
                        m_state = GameState.TUTOR_GAME_IDLE;
                        break;

                    case GameState.TUTOR_GAME_IDLE:
                        break;

                    case GameState.TUTOR_GAME_INFO_GAME_IDLE:
                        break;
                }
            }
            else // game play
            {
                switch (m_state)
                {
                    case GameState.INTRO:
                        // The intro panel stays until OnIntroClosedToPlay sets AVATARS.
                        BackOffice(m_state);
                        m_dfGameEvents.levelIntro.Show(m_boardData, false);
                        m_state = GameState.INTRO_IDLE;
                        break;

                    case GameState.INTRO_IDLE:
                        break;

                    case GameState.AVATARS:
                        // Any stored game is removed when play starts, so a restart from the intro
                        // does not resume an older save.
                        Inventory.instance.ClearVirtualAndSave(); // clear temporary inventory
                        DeleteSavedGame();
                        BackOffice(m_state);
                        ShowRequiredAvatars(false);
                        FlyAvatars();
                        m_waitAvatarsTime = Time.time + WAIT_AVATARS_DURATION;
                        m_state = GameState.AVATARS_IDLE;
                        break;

                    case GameState.AVATARS_IDLE:
                        // Figures levels have no avatar flight, so they skip the wait.
                        if (m_boardData.kind == GameKind.Figures
						    || Time.time >= m_waitAvatarsTime)
                        {
                            m_state = GameState.OPPONENT_FIRST_STEP;
                        }
                        break;

                    case GameState.OPPONENT_FIRST_STEP:
                        // Opening opponent move: plates, monster artefacts, monsters and the first
                        // ball emission. Any emission plays a sound and leads to the timed
                        // OPPONENT_MOVING wait.
                        EmitPlates();
                        int emittedArtefacts = m_boardBalls.EmitMonsterArtefacts(true);
                        bool emittedFirstMonsters = m_boardBalls.EmitMonsters(true);
                        int nextMoveFirst = m_boardBalls.FirstOpponentStep(true);
                        SetMonsterCounters(m_boardBalls.totalMonstersToEmit, 
						                   m_boardBalls.GetTotalMonstersToCatch(),
                                           false);
                        // If nothing was emitted and no cell can take a ball, OnGameFinished sets
                        // a finish state, which the check at the end of this case leaves in place.
                        if (emittedFirstMonsters 
						    || nextMoveFirst > 0
						    || emittedArtefacts > 0)
                        {
                            // something was emitted
                            m_audioSound.Emit();
                        }
                        else if (!m_boardBalls.IsCellForBallExists())
                        {
                            // OnGameFinished sets REQUEST_PLAYER_WON or REQUEST_PLAYER_LOOSE, so
                            // the check below leaves that state alone.
                            OnGameFinished();
                        }
                        else
                        {
                            m_state = GameState.VALIDATE_OPPONENT_STEP;
                        }
                        // Reached only when neither branch above changed m_state, that is, after
                        // something was emitted.
                        if (m_state == GameState.OPPONENT_FIRST_STEP)
                        {
                            m_state = GameState.OPPONENT_MOVING;
                        }
                        break;

                    case GameState.OPPONENT_STEP:
                        // The level's isNoAutoCollect flag is passed to both emission calls.
                        bool emitted = m_boardBalls.EmitMonsters(m_boardData.isNoAutoCollect);
                        int nextMove = 0;
                        // The first opponent step after a tutorial hand-over uses
                        // FirstOpponentStep, and then the flag is cleared.
                        if (!m_isFirstStepAfterTutorial)
                        {
                            nextMove = m_boardBalls.NextOpponentStep(m_boardData.isNoAutoCollect);
                        }
                        else
                        {
                            nextMove = m_boardBalls.FirstOpponentStep(true);
                            m_isFirstStepAfterTutorial = false;
                        }
                        // Same three outcomes as the first step: emission leads to
                        // OPPONENT_MOVING, a full board ends the level, and otherwise chains are
                        // validated at once.
                        if (emitted || nextMove > 0)
                        {
                            // sth is emitted
                            if (emitted || nextMove > 0)
                            {
                                // sth is moved
                                m_audioSound.Emit();
                            }
                        }
                        else if (!m_boardBalls.IsCellForBallExists())
                        {
                            OnGameFinished();
                        }
                        else
                        {
                            m_state = GameState.VALIDATE_OPPONENT_STEP;
                        }
                        if (m_state == GameState.OPPONENT_STEP)
                        {
                            m_state = GameState.OPPONENT_MOVING;
                        }
                        break;

                    case GameState.OPPONENT_MOVING:
                        // Saves the game once per opponent move, before the pause, so a resumed
                        // game starts from the board as it stands after that move.
                        this.Save();
                        m_state = GameState.OPPONENT_MOVED;
                        m_opponentMovedTime = Time.time + OPPONENT_MOVING_DURATION;
                        break;

                    case GameState.OPPONENT_MOVED:
                        if (Time.time >= m_opponentMovedTime)
                        {
                            m_state = GameState.VALIDATE_OPPONENT_STEP;
                        }
                        break;

                    case GameState.VALIDATE_OPPONENT_STEP:
                        // Chains formed by the opponent's move are scored without spending a
                        // player move. With no chain, ValidateNoMovables may end the level or give
                        // the opponent another step.
                        bool mark = m_boardBalls.MarkChains();
                        if (mark)
                        {
                            m_state = GameState.UPDATE_PLAYER_STATE_WITHOUT_STEP;
                        }
                        else
                        {
                            // Comparing with the old state shows whether ValidateNoMovables
                            // changed it. Only an unchanged state hands the turn to the player.
                            GameState oldState = m_state;
                            ValidateNoMovables();
                            if (m_state == oldState)
                            {
                                m_boardBalls.UpdateArtefactsAfterOpponentStep();
                                m_state = GameState.PLAYER_IDLE_START;
                            }
                        }
                        break;

                    case GameState.UPDATE_PLAYER_STATE_WITHOUT_STEP:
                        // Applies chain results, emits follow-up balls, plates and cell artefacts,
                        // then saves. Any of these can change m_state, so further monster emission
                        // happens only if the state still matches.
                        m_boardBalls.UpdatePlayerState(false);
                        emitted = m_boardBalls.EmitAdditionalBalls();
                        m_boardBalls.UpdateArtefactsOnStep(true);
                        EmitPlates();
                        m_boardBalls.AddCellArtefacts();
                        Save();

                        // Newly emitted balls or monsters get another timed OPPONENT_MOVING pass;
                        // otherwise the board is checked for movable balls before the player's
                        // turn.
                        if (m_state == GameState.UPDATE_PLAYER_STATE_WITHOUT_STEP)
                        {
                            bool emittedMonsters = m_boardBalls.EmitAdditionalMonsters(m_boardData.isNoAutoCollect);
                            if (emittedMonsters || emitted)
                            {
                                m_audioSound.Emit();
                                m_state = GameState.OPPONENT_MOVING;
                            }
                            else
                            {
                                GameState oldState = m_state;
                                ValidateNoMovables();
                                if (m_state == oldState)
                                {
                                    m_state = GameState.PLAYER_IDLE_START;
                                }
                            }
                        }
                        // Runs whatever branch was taken above, including when a call inside
                        // changed m_state.
                        m_boardBalls.ClearMovePosition();
                        break;

                    case GameState.PLAYER_IDLE_START:
                        // Restarts the hint timer with unscaled time whenever the player's turn
                        // begins or a selection returns here.
                        m_playerIdleStartTime = Time.unscaledTime;
                        m_state = GameState.PLAYER_IDLE;
                        break;

                    case GameState.PLAYER_IDLE:
                        // Shows the hint once the player has been idle for m_hintWaitTime seconds.
                        // It is not shown while hints are disallowed or while one is already
                        // shown.
                        if (!m_isHintNotAllowed && !m_isHintShown && Time.unscaledTime - m_playerIdleStartTime >= m_hintWaitTime)
                        {
                            ShowHint();
                        }
                        break;

                    case GameState.PLAYER_SELECT_SOURCE:
                        // Selecting a source cancels any hint and goes back through
                        // PLAYER_IDLE_START, so the hint timer starts over.
                        BackOffice(m_state);
                        HideHint();
                        m_state = GameState.PLAYER_IDLE_START; // for hint
                        break;

                    case GameState.GAME_INFO_PLAYER_IDLE:
                        break;


                   case GameState.PLAYER_BUYING_INVENTORY:
                        break;

                    case GameState.PLAYER_STEP:
                        // The move is charged before the ball moves. DecreasePlayerMoves charges
                        // only in small-chain levels with no hit series; other levels charge in
                        // OnDummyHit when the move forms no chain.
                        DecreasePlayerMoves();
                        // Only the attempt's first move takes the temporary life.
                        // REQUEST_PLAYER_WON and PLAYER_GAVE_UP clear the flag again.
                        if (!m_playerMadeMove)
                        {
                            LooseLifeTemporary();
                        }
                        m_playerMadeMove = true;
                        BackOffice(m_state);
                        m_boardBalls.Move();
                        m_state = GameState.MOVING;
                        break;

                    case GameState.MOVING:
                        break;

                    case GameState.MOVED:
                        // Moved can set PLAYER_IDLE, for example when the move is undone or has no
                        // effect. That case still saves the board.
                        m_boardBalls.Moved();
                        if (m_state == GameState.MOVED)
                        {
                            m_state = GameState.VALIDATE_PLAYER_STEP;
                        }
                        else if (m_state == GameState.PLAYER_IDLE)
                        {
                            this.Save();
                        }
                        break;

                    case GameState.VALIDATE_PLAYER_STEP:
                        // A chain leads to the player's score update. Otherwise, a selected
                        // Repeater is spent without penalty; with no Repeater, OnDummyHit applies
                        // the miss penalty and the cells may move.
                        bool validate = m_boardBalls.MarkChains();
                        if (validate)
                        {
                            m_state = GameState.UPDATE_PLAYER_STATE;
                        }
                        else
                        {
                            // The Repeater path saves and then returns to the player's turn unless
                            // ValidateNoMovables changes the state.
                            if (Inventory.instance.selected == InventoryType.Repeater)
                            {
                                UseSelectedInventory();
                                m_boardBalls.UpdateArtefactsOnStep(true);
                                Save();
                                GameState oldState = m_state;
                                ValidateNoMovables();
                                if (m_state == oldState)
                                {
                                    m_state = GameState.PLAYER_IDLE_START;
                                }
                            }
                            else
                            {
                                // OnDummyHit may end the level when no moves remain. The check
                                // below stops cell movement in that case.
                                OnDummyHit();
                                if (m_state == GameState.VALIDATE_PLAYER_STEP) // may be changed inside
                                {
                                    if (m_boardCells.MoveCells(m_boardBalls))
                                    {
                                        m_audioSound.MovingCells();
                                        m_cellsMovedTime = Time.time + WAIT_MOVE_CELLS_DURATION;
                                        m_state = GameState.WAIT_MOVING_CELLS;
                                    }
                                    else
                                    {
                                        m_state = GameState.UPDATE_ARTEFACTS_BEFORE_OPPONENT_STEP;
                                    }
                                }
                            }
                        }
                        break;

                    case GameState.WAIT_MOVING_CELLS:
                        if (Time.time >= m_cellsMovedTime)
                        {
                            m_state = GameState.CELLS_MOVED;
                        }
                        break;

                    case GameState.CELLS_MOVED:
                        mark = m_boardBalls.MarkChains(); // validate chains after space is added and artefact is converted from monster
                        if (mark)
                        {
                            m_state = GameState.UPDATE_PLAYER_STATE_WITHOUT_STEP;
                        }
                        else
                        {
                            m_state = GameState.UPDATE_ARTEFACTS_BEFORE_OPPONENT_STEP;
                        }
                        break;

                    case GameState.UPDATE_ARTEFACTS_BEFORE_OPPONENT_STEP:
                        m_boardBalls.UpdateArtefactsOnStep(false);
                        m_state = GameState.OPPONENT_STEP;
                        break;

                    case GameState.UPDATE_PLAYER_STATE:
                        // Same sequence as UPDATE_PLAYER_STATE_WITHOUT_STEP with the player-step
                        // flag set. Unlike that case, new emissions here go to OPPONENT_MOVING
                        // without playing the emit sound.
                        m_boardBalls.UpdatePlayerState(true);
                        emitted = m_boardBalls.EmitAdditionalBalls();
                        m_boardBalls.UpdateArtefactsOnStep(true);
                        EmitPlates();
                        m_boardBalls.AddCellArtefacts();
                        Save();

                        if (m_state == GameState.UPDATE_PLAYER_STATE)
                        {
                            bool emittedMonsters = m_boardBalls.EmitAdditionalMonsters(m_boardData.isNoAutoCollect);
                            if (emittedMonsters || emitted)
                            {
                                m_state = GameState.OPPONENT_MOVING;
                            }
                            else
                            {
                                GameState oldState = m_state;
                                ValidateNoMovables();
                                if (m_state == oldState)
                                {
                                    m_state = GameState.PLAYER_IDLE_START;
                                }
                            }
                        }
                        m_boardBalls.ClearMovePosition();
                        break;

                    case GameState.INVENTORY_START_MOVE:
                        // Recolor items cost a move at this point. The item itself is used later,
                        // in INVENTORY_MOVED.
                        m_boardBalls.MoveInventory();

                        // recolor consumes player move
                        if (Inventory.instance.selectedItem != null && Inventory.instance.selectedItem.isRecolor)
                        {
                            DecreasePlayerMoves();
                        }

                        break;

                    case GameState.INVENTORY_MOVING:
                        break;

                    case GameState.INVENTORY_MOVED:
                        // Progress is captured before UseInventory so that an item pushing
                        // progress past 50 percent is reported.
                        m_progressPercent = GetProgressPercent();

                        m_boardBalls.UseInventory();
                        if (Settings.isPlayerVersion && m_progressPercent < 50 && GetProgressPercent() >= 50)
                        {
                            CommonSpace.instance.backOffice.GameAnaliticsPass50(m_levelNum);
                        }

                        if (m_state == GameState.INVENTORY_MOVED)
                        {
                            this.Save();
                            m_state = GameState.PLAYER_IDLE_START;
                        }
                        break;

                    case GameState.REQUEST_PLAYER_WON:
                        // The temporary life taken on the first move is returned with a life, and
                        // the level's rubies and score are stored before saving and committing the
                        // backup.
                        m_playerMadeMove = false;
                        // Passing true returns the life taken when the player made the first move,
                        // because the attempt succeeded.
                        ReturnLifeLimit(true);
                        // remove limit after success
                        UpdateLevelsRubiesSystem(true);
                        Save();
                        Backup.instance.Commit();
                        BackOffice(m_state);
                        m_state = GameState.WAIT_PLAYER_WON;
                        m_waitEndTime = Time.time + WAIT_PLAYER_WON_DURATION;
                        break;

                    case GameState.WAIT_PLAYER_WON:
                        // Waits the win delay and for any pending ruby award or ruby collect
                        // effect before the win screen.
                        if (Time.time >= m_waitEndTime && !m_rubyScoreSystem.isRubyDelayed && !m_boardBalls.boardEffects.isCollectRubyEffect)
                        {
                            m_state = GameState.PLAYER_WON;
                        }
                        break;

                    case GameState.PLAYER_WON:
                        InitAvatarWizard(false);
                        m_dfGameEvents.HideTutorialText();

                        // Social data is updated first so that the commit below also persists the
                        // rubies it may change.
                        UpdateSocial();
                        Backup.instance.Commit(); // Save star & rubies after update friend system
                        BackOffice(m_state);

                        // Newly opened inventory is granted only on the current map level. Each
                        // gifted type is added PRESENTED_INVENTORY_COUNT times and shown in its
                        // own dialog, one after another.
                        if (m_isCurrentLevel)
                        {
                            IList<InventoryType> giftedInventory = Inventory.instance.GetNewOpenedTypes(m_levelNum);
                            if (giftedInventory == null || giftedInventory.Count == 0)
                            {
                                m_state = GameState.SHOW_WIN;
                            }
                            else
                            {
                                // add 2 inventory and show dialogs
                                foreach(InventoryType giftType in giftedInventory)
                                {
                                    Inventory.instance.AddAndSave(giftType, PRESENTED_INVENTORY_COUNT, false);
                                }
                                m_state = GameState.PRESENT_NEW_INVENTORY_IDLE;
                                ShowInventoryGiftDialog(giftedInventory, 0, GameState.SHOW_WIN);
                            }
                        }
                        else
                        {
                            m_state = GameState.SHOW_WIN;
                        }
                        break;

                    case GameState.PRESENT_NEW_INVENTORY_IDLE:
                        break;

                    case GameState.SHOW_WIN:
                        // show combo with count 1
                        m_dfGameEvents.ShowFutureCombo(false);
                        m_dfGameEvents.ShowWin();

                        m_audioSound.Win();
                        m_musicManager.state = MusicState.Win;

                        ShowFireworks();
                        m_state = GameState.GAME_IDLE;
                        break;

                    case GameState.REQUEST_PLAYER_LOOSE:
                        // The board is saved before the loss delay, so a continue after losing
                        // resumes from this position.
                        InitAvatarWizard(false);
                        m_dfGameEvents.HideTutorialText();
                        Save();
                        Backup.instance.Commit();
                        m_state = GameState.WAIT_PLAYER_LOOSE;
                        m_waitEndTime = Time.time + WAIT_OPPONENT_WON_DURATION;
                        break;

                    case GameState.WAIT_PLAYER_LOOSE:
                        if (Time.time >= m_waitEndTime)
                        {
                            m_state = GameState.PLAYER_LOOSE;
                        }
                        break;

                    case GameState.PLAYER_LOOSE: 
                        // show game over after delay
                        m_dfGameEvents.ShowFutureCombo(false);
                        // Shows the loss panel and then waits in WAIT_PLAYER_GAVE_UP.
                        // OnPlayerGaveUp or OnContinueAfterLost decides what happens next.
                        m_dfGameEvents.ShowLoose();

                        m_audioSound.Loose();
                        m_musicManager.state = MusicState.Loose;

                        BackOffice(m_state);
                        // The machine stays here until the player gives up or buys a continue.
                        m_state = GameState.WAIT_PLAYER_GAVE_UP;
                        break;

                    case GameState.WAIT_PLAYER_GAVE_UP:
                        break;

                    case GameState.PLAYER_GAVE_UP:
                        // Records the lost current level once. StartMapBoard later uses this
                        // record to load the alternative level name for that level.
                        if(m_isCurrentLevel && Backup.instance.currLostLevelNum != m_levelNum)
                        {
                            Backup.instance.currLostLevelNum = m_levelNum;
                            Backup.instance.Commit();
                        }
                        m_playerMadeMove = false;
                        ReturnLifeLimit(false);
                        BackOffice(m_state);
                        m_state = GameState.GAME_IDLE;
                        break;

                    case GameState.HELP:
                        break;

                    case GameState.CLEAR:
                        // Set by ShowMapOrLevelsMenu when leaving a finished map game. It clears
                        // the inventory selection and the board balls before idling.
                        m_dfGameEvents.ShowFutureCombo(false);
                        Inventory.instance.ClearSelection();
                        m_boardBalls.Clear();
                        m_state = GameState.GAME_IDLE;
                        break;

                    case GameState.GAME_IDLE:
                        break;

                    case GameState.GAME_INFO_GAME_IDLE:
                        break;
                }
            }
        }
        // Counted in every state, including intro, idle and dialog states.
        m_levelTimeSec += Time.deltaTime;
    }

    // Hints
    public bool isHintNotAllowed
    {
        get { return m_isHintNotAllowed; }
        // Changing the permission also restarts the idle timer, so re-allowing hints gives the
        // player the full delay again.
        set { m_isHintNotAllowed = value; m_playerIdleStartTime = Time.unscaledTime; }
    }

    private void ShowHint()
    {
        // The flag is set before evaluating, so when the evaluator finds no move the hint is not
        // retried until HideHint resets the flag.
        m_isHintShown = true;
        m_boardCells.HideHintPath(); // clear previous show
        CellModel cmFrom;
        CellModel cmTo;
        HintEvaluator hintEvaluator = new HintEvaluator(m_boardData, m_boardCells, m_boardBalls);
        hintEvaluator.Evaluate(out cmFrom, out cmTo);
        // Only a complete pair of cells is drawn. A null from either output leaves the board
        // without a hint.
        if (cmFrom != null && cmTo != null)
        {
            m_boardCells.ShowHintPathFromTo(m_boardBalls, cmFrom, cmTo);
        }
    }

    private void HideHint()
    {
        // Restarting the idle timer here means a hidden hint reappears only after another full
        // delay.
        if (m_isHintShown)
        {
            m_playerIdleStartTime = Time.unscaledTime;
            m_isHintShown = false;
            m_boardCells.HideHintPath();
        }
    }

    private void ShowInventoryGiftDialog(IList<InventoryType> gifts, int index, GameState nextState)
    {
        // Shows gifts[index] and, from the dialog's close callback, recursively shows the next
        // gift 0.05 seconds later. After the last one, m_state is set to nextState. For two gifts:
        // dialog 0, dialog 1, then nextState. Callers pass a non-empty list.
        DFRegularGift dfRegularGift = MenuController.instance.dfRegularGift.GetComponent<DFRegularGift>();
        dfRegularGift.Init(gifts[index], 0, delegate() {
            Inventory.instance.EventCountChanged(gifts[index]);
            // The short delay runs the next dialog after the current close callback has finished.
            LeanTween.delayedCall(0.05f, delegate() {
                if (index < gifts.Count - 1)
                {
                    ShowInventoryGiftDialog(gifts, index + 1, nextState);
                }
                else
                {
                    m_state = nextState;
                }
            });
        });
        MenuController.instance.dfRegularGift.Show();
    }

    private void BackOffice(GameState state, int inventory = 0)
    {
        // Analytics and logging run only in the player version. Score and rubies are logged as 0
        // when the level has no stored score yet.
        if (Settings.isPlayerVersion)
        {
            LevelScore levelScore = CommonSpace.instance.levelsRubySystem.GetLevelScore(m_levelNum);
            int score = 0;
            int rubies = 0;
            if (levelScore != null)
            {
                score = levelScore.score;
                rubies = levelScore.rubies;
            }
            CommonSpace.instance.backOffice.GameAnalytics(state, m_levelNum, inventory, m_scoreValues.playerAttempts, m_levelTimeSec, m_isCurrentLevel, m_isTrueTutorial);
            // Fires an extra tracker event when the current level 5 is won.
            if (state == GameState.REQUEST_PLAYER_WON && m_isCurrentLevel && m_levelNum == 5)
            {
                TrackerAdX.instance.LevelReached();
            }
            CommonSpace.instance.gameLog.Log("s", state.ToString(), "l", m_levelNum, "lv", m_livesSystem.lives, "sc", score, "st", rubies, "m", m_scoreValues.playerTotalMoves, "sh", m_scoreValues.playerShield);
            // The collected log entries are sent only at final states: win, give up and tutorial
            // end.
            if (state == GameState.PLAYER_WON || state == GameState.PLAYER_GAVE_UP || state == GameState.TUTOR_END)
            {
                CommonSpace.instance.gameLog.Send();
            }
        }
    }

    public void OnPlayerGaveUp()
    {
        // Moves the machine out of WAIT_PLAYER_GAVE_UP. The next Update records the lost level and
        // returns the life limit.
        m_state = GameState.PLAYER_GAVE_UP;
    }

    public void OnContinueAfterLost(int movesToAdd, InventoryType inventoryToAdd, int inventoryCount)
    {
        // Adds the bought moves to both total moves and attempts. For example, 0 and 0 with
        // movesToAdd 5 becomes 5 and 5.
        SetPlayerMoves(m_scoreValues.playerTotalMoves + movesToAdd, m_scoreValues.playerAttempts + movesToAdd);
        Inventory.instance.AddAndSave(inventoryToAdd, inventoryCount, true);
        // Clearing the finished flag lets Save write the game again instead of deleting it.
        m_gameFinished = false;
        m_state = GameState.PLAYER_IDLE_START; // for hint
        m_musicManager.state = MusicState.Game;
    }

    public void OnIntroClosedToPlay()
    {
        // Called when the intro panel closes and starts the avatar stage of the tutorial or of
        // regular play.
        m_state = m_isTutorial ? GameState.TUTOR_AVATARS : GameState.AVATARS;
    }

    private void UpdateSocial()
    {
        // Social updates run only for map games in the player version.
        if (m_isMapGame && Settings.isPlayerVersion)
        {
            CommonSpace.instance.UpdateSocial();
        }
    }

    private void UpdateLevelsRubiesSystem(bool withScore)
    {
        // Outside map games and editor mode, nothing is stored. With withScore false the score
        // sent is 0, which is how rubies earned mid-level are saved without a final score.
        if (m_isMapGame && !CommonSpace.instance.mapModel.isEditorMode)
        {
            CommonSpace.instance.levelsRubySystem.SaveLevelAndAddRubies(m_levelNum, withScore ? m_rubyScoreSystem.score : 0, m_rubyScoreSystem.rubies);
            if (withScore)
            {
                CommonSpace.instance.friendsManager.UpdateLevelsScores(CommonSpace.instance.levelsRubySystem);
            }
        }
    }

    // Avatars
    private void InitAvatars()
    {
        // Called from Awake, so the generic monster avatar exists, inactive, from the start.
        // InitAvatarMonster later destroys it and creates one matching the level's first monster.
        if (m_avatarMonster == null)
        {
            m_avatarMonster = Instantiate(avatarMonsterPrefab) as GameObject;
            m_avatarMonster.SetActive(false);
            m_avatarMonster.transform.parent = transform.parent;
            Helper.SetGameEffectLayer(m_avatarMonster);
        }
    }

    public GameObject monsterAvatar
    {
        get {return m_avatarMonster;}
    }

    public GameObject GetBallAvatar(int colorType)
	{
		// Maps a ball color to its avatar: colorType 2 uses slot 3. Any color outside the
		// per-color range falls back to slot 0, the common target. m_avatarBalls must already be
		// created by InitAvatarBalls.
		if (colorType < 0 || colorType >= m_avatarBalls.Length - 1) {
			return m_avatarBalls[0];
		}
		return m_avatarBalls [colorType + 1];
	}

    public Vector3[] GetAllOpenTargetPositions()
    {
        // Collects the stored avatar positions of targets still unfinished: the common target
        // first, then each color whose remaining target is above 0.
        List<Vector3> ret = new List<Vector3>(10);
        if (m_scoreValues.lastCommonTarget > 0)
        {
            ret.Add(m_avatarBallPositions[0]);
        }
        for (int i = 0; i < m_scoreValues.playerTargets.Length; i++)
        {
            if (m_scoreValues.GetLastTarget(i) > 0)
            {
                ret.Add(m_avatarBallPositions[i + 1]);
            }
        }
        return ret.ToArray();
    }

    public Vector3 GetBallAvatarPosition(int colorType)
    {
        Vector3 ret = Vector3.zero;
        // A valid color with an active avatar uses its own position. Otherwise a ball flies to the
        // common avatar if there is a common target, or else to a color avatar chosen by the loop
        // below.
        if (colorType < 0 || colorType >= m_avatarBalls.Length - 1 || !m_avatarBalls[colorType + 1].activeSelf)
        {
            if (m_scoreValues.playerCommonTarget > 0)
            {
                ret = m_avatarBallPositions[0];
            }
            else
            {
                // Picks the first color with a target, but prefers the first color with a
                // remaining target. With targets {0, 3, 5}, color 1 finished and color 2 open, the
                // result is slot 3.
                int index  = -1;
                for (int i = 0; i < m_scoreValues.playerTargets.Length; i++)
                {
                    if (m_scoreValues.playerTargets[i] > 0)
                    {
                        if (index < 0)
                        {
                            index = i;
                        }
                        if (m_scoreValues.GetLastTarget(i) > 0)
                        {
                            index = i;
                            break;
                        }
                    }
                }
                ret = m_avatarBallPositions[index + 1];
            }
        }
        else
        {
            ret = m_avatarBallPositions[colorType + 1];
        }
        return ret;
    }

    public bool isOnLevelStrictFigures
    {
        get {return m_isOnLevelStrictFigures;}
    }

    public BoardBalls boardBalls
    {
        get { return m_boardBalls; }
    }

    public DFGameEvents gameEvents
    {
        get { return m_dfGameEvents; }
    }

    public bool isSmallChain
    {
        get { return m_isSmallChain; }
    }

    public bool isMapGame
    {
        get { return m_isMapGame; }
        set { m_isMapGame = value; }
    }

    public GameState state
    {
        get { return m_state; }
        set { m_state = value; }
    }

    public bool isTutorial
    {
        get { return m_isTutorial; }
    }

    public bool isTrueTutorial
    {
        get { return m_isTrueTutorial; }
    }

    public Tutorial tutorial
    {
        get { return m_tutorial; }
    }

    public float levelTimeSec
    {
        get { return m_levelTimeSec; }
    }

    public BoardData boardData
    {
        get { return m_boardData; }
    }

    public bool gameFinished
    {
        get { return m_gameFinished; }
    }

    public int levelNum
    {
        get { return m_levelNum; }
    }

    public int totalMonstersToCatch
    {
        get { return m_scoreValues.totalMonstersToCatch; }
    }

    public int[] playerTargets
    {
        get { return m_scoreValues.playerTargets; }
    }

    public int[] playerScore
    {
        get { return m_scoreValues.playerScore; }
    }

    public int playerCommonTarget
    {
        get { return m_scoreValues.playerCommonTarget; }
    }

    public int playerCommonScore
    {
        get { return m_scoreValues.playerCommonScore; }
    }

    public int totalPlates
    {
        get { return m_scoreValues.totalPlates; }
    }

    public int pickedPlates
    {
        get { return m_scoreValues.pickedPlates; }
    }

    public int totalFigures
    {
        get { return m_scoreValues.totalFigures; }
    }

    public int pickedFigures
    {
        get { return m_scoreValues.pickedFigures; }
    }

    public FMatrix figureMatrix
    {
        get { return m_figureMatrix; }
    }

    public RubyScoreSystem rubyScoreSystem
    {
        get { return m_rubyScoreSystem; }
    }

    public LooseReason looseReason
    {
        get { return m_looseReason;}
    }

    public void BuyInventory(InventoryItem item)
    {
        m_dfGameEvents.ShowBuyInventory(item);
    }

    public int chainLength
    {
        get { return m_boardData.parameters.chainLength; }
    }

    public bool hasLife
    {
        get
        {
            // Lives are checked only for map games in the player version; everywhere else a life
            // is always available.
            if (m_isMapGame && Settings.isPlayerVersion)
            {
                return m_livesSystem.lives > 0;
            }
            return true;
        }
    }

    public bool IsGiveUp()
    {
        // Giving up counts only in a map game outside editor mode, not in the tutorial, and only
        // after the player has made a move.
        return m_isMapGame && !CommonSpace.instance.mapModel.isEditorMode && !m_isTutorial && m_playerMadeMove;
    }

    public void LooseLifeTemporary()
    {
        // A temporary life is taken only for map games outside the tutorial in the player version.
        // ReturnLifeLimit has the same guard.
        if (m_isMapGame && !m_isTutorial && Settings.isPlayerVersion)
        {
            m_livesSystem.LooseLifeTemporary();
        }
    }

    public void ReturnLifeLimit(bool withLife)
    {
        if (m_isMapGame && !m_isTutorial && Settings.isPlayerVersion)
        {
            m_livesSystem.ReturnLifeLimit(withLife);
        }
    }

    // moves counter
    private void SetPlayerMoves(int total, int attempts)
    {
        // Stores both counters and updates the moves display. Total above attempts is what
        // DecreasePlayerMoves treats as a shield.
        m_scoreValues.playerTotalMoves = total;
        m_scoreValues.playerAttempts = attempts;
        m_dfGameEvents.SetPlayerMoves(total, attempts);
    }

    // score counter
    private void SetPlayerScore(int common, int[] scores, bool afterDelay)
    {
        // Survival levels are the only ones with a score counter. Before the first InitGame,
        // m_boardData is null and the values are still stored.
        if (m_boardData != null && m_boardData.kind != GameKind.Survival)
        {
            return; //no counter supported
        }
        m_scoreValues.playerCommonScore = common;
        m_scoreValues.playerScore = scores;
        // delay update on main game screen
        LeanTween.delayedCall(afterDelay ? 1.0f : 0.0f, delegate() {
            m_dfGameEvents.SetPlayerScore(m_scoreValues.playerCommonTarget, m_scoreValues.playerTargets, m_scoreValues.playerCommonScore, m_scoreValues.playerScore);
        });
    }

    // score counter
    private void SetPlayerTargets(int common, int[] targets)
    {
        // Targets are stored only for Survival levels, or when no board is loaded yet.
        if (m_boardData != null && m_boardData.kind != GameKind.Survival)
        {
            return; //no counter supported
        }
        m_scoreValues.playerCommonTarget = common;
        m_scoreValues.playerTargets = targets;
    }

    // monster counter
    private void SetMonsterCounters(int total, int toCatch, bool afterDelay)
    {
        // Runs only for Terminator levels or before a board is loaded. The display shows
        // totalMonsters and caughtMonsters; caughtMonsters is not set in this method.
        if (m_boardData != null && m_boardData.kind != GameKind.Terminator)
        {
            return; //no counter supported
        }
        m_scoreValues.totalMonsters = total;
        m_scoreValues.totalMonstersToCatch = toCatch;
        // delay update on game from animation sync
        LeanTween.delayedCall(afterDelay ? 1.7f : 0.0f, delegate() {
            m_dfGameEvents.SetMonsters(m_scoreValues.totalMonsters, m_scoreValues.caughtMonsters);
        });
    }

    private void SetPlates(int total, int picked, bool afterDelay)
    {
        // Runs only for Plates levels or before a board is loaded. It stores the counts and delays
        // the display by 1 second when requested.
        if (m_boardData != null && m_boardData.kind != GameKind.Plates)
        {
            return; //no counter supported
        }
        m_scoreValues.totalPlates = total;
        m_scoreValues.pickedPlates = picked;
        // delay update on game from animation sync
        LeanTween.delayedCall(afterDelay ? 1.0f : 0.0f, delegate() {
            m_dfGameEvents.SetPlates(m_scoreValues.totalPlates, m_scoreValues.pickedPlates);
        });
    }

    private void SetFigures(int total, int picked, bool afterDelay)
    {
        // Runs only for Figures levels or before a board is loaded, with the same optional 1
        // second display delay.
        if (m_boardData != null && m_boardData.kind != GameKind.Figures)
        {
            return; //no counter supported
        }
        m_scoreValues.totalFigures = total;
        m_scoreValues.pickedFigures = picked;
        // delay update on game from animation sync
        LeanTween.delayedCall(afterDelay ? 1.0f : 0.0f, delegate() {
            m_dfGameEvents.SetFigures(m_scoreValues.totalFigures, m_scoreValues.pickedFigures);
        });
    }

    private void SetGameFinished(bool value)
    {
        // Finishing also tells the game data that the current board is done, which clears its
        // in-progress mark for the menu.
        m_gameFinished = value;
        if (m_gameFinished)
        {
            // clear menu progress flag
            Settings.instance.GetGameData(m_isMapGame).FinishCurrentBoard();
        }
    }

    private void SetPlayerWon(bool value)
    {
        // The win flag is kept in the game data for the map or single-level mode currently in use.
        Settings.instance.GetGameData(m_isMapGame).SetPlayerWon(value);
    }

    public void OnBeforeStart()
    {
        // Hides the avatars before a level starts, so old avatars do not show during loading.
        HideAllAvatars();
    }

    public void OnReturnToGame()
    {
        // If the player left during the intro, the level is rebuilt from START on return.
        if (m_state == GameState.INTRO_IDLE || m_state == GameState.INTRO)
        {
            m_state = GameState.START;
        }

        // Restarts the fire sound only when the board has burning cells.
        m_boardBalls.boardEffects.FireSoundEffect(m_boardCells.fireCellCount > 0);
    }


    public void InitGame()
    {
        // Resets per-level state, loads the board, builds a fresh game and then either restores a
        // saved game or starts a new one. Restored games resume at the player's turn; new games
        // begin at the intro.
        HideHint();
        m_hintWaitTime = WAIT_HINT_DURATION;

        // Tutorial flags from the previous level must not carry over into this one.
        m_isFirstStepAfterTutorial = false; 
        m_isTutorialNewFigureShown = false;
        m_isTutorContinuePlayerStep = false;
        m_isTutorNoSourcePlayerStep = false;

        // Per-level analytics counters and the level timer start from zero.
        m_levelTimeSec = 0.0f;
        CommonSpace.instance.mapProgressFromLevel = 0;
        CommonSpace.instance.backOffice.ResetCounters();
        m_lastEffectiveHitTime = 0;

        m_dfGameEvents.highlightMask.HideInstantly();
        // Any temporary life from a previous attempt is released without granting a life.
        ReturnLifeLimit(false);
        m_boardCells.HideSourceTargetPath();
        CommonSpace.instance.usedInventories = 0;
        InitAvatarWizard(false);

        m_playerMadeMove = false;

        m_musicManager.state = MusicState.Game;

        m_looseReason = LooseReason.Unknown;

        m_dfGameEvents.HideTutorialText();
        m_dfGameEvents.ClearScore();
        SetMonsterCounters(0, 0, false);

        m_audioSound.StartLevel();

        Inventory.instance.ClearSelection();
        Inventory.instance.Load(true);

        Settings.instance.StartNewGame(m_isMapGame);
        // StartNewGame runs first, so gameData.boardData is the board for this attempt.
        GameData gameData = Settings.instance.GetGameData(m_isMapGame);
        m_boardData = gameData.boardData;
        // For example, chainLength 3 makes the chain small, which in turn makes figures strict
        // whatever the global setting.
        m_isSmallChain = m_boardData.parameters.chainLength < 4;
        m_isOnLevelStrictFigures = m_isSmallChain || Settings.instance.isStrictFigures;

        m_isCurrentLevel = false;
        m_levelNum = 0;
        // Map games take the level number from the game data; single levels look it up by board
        // name on the map.
        if (m_isMapGame)
        {
            m_levelNum = gameData.levelNum;
        }
        else
        {
            m_levelNum = CommonSpace.instance.mapModel.GetLevelNumForLevelName(m_boardData.fullName);
        }

        // Playing the current map level again increases its retry count. Moving to a new current
        // level resets the count to 1.
        if (m_isMapGame && !CommonSpace.instance.mapModel.isEditorMode)
        {
            int currentLevelNum = CommonSpace.instance.mapModel.GetCurrentLevelNum();
            m_isCurrentLevel = (m_levelNum == currentLevelNum);
            if (m_isCurrentLevel)
            {
                if (currentLevelNum == Backup.instance.currLevelNum)
                {
                    Backup.instance.currLevelRetries++;
                }
                else
                {
                    Backup.instance.currLevelNum = currentLevelNum;
                    Backup.instance.currLevelRetries = 1;
                }
            }
        }

        m_dfGameEvents.bottomBarMain.ShowInfo();

        Tutorial tutorial = new Tutorial(gameData.boardDataFile);
        // A board file that carries steps turns the level into a tutorial. The tutorial object is
        // kept only in that case.
        m_isTutorial = tutorial.Count > 0;
        m_isTrueTutorial = m_isTutorial && !m_boardData.isGeneralView;

        if (m_isTutorial)
        {
            m_dfGameEvents.SetTutorialText(string.Empty);
            UpdateWizardAvatarPosition();
        }

        // The previous level's tutorial is cleared before it is replaced.
        if (m_tutorial != null)
        {
            m_tutorial.Clear();
        }
        m_tutorial = m_isTutorial ? tutorial : null;

        InitRubyScoreSystem();
        BallView.ResetAnimationCounter(); // for Tutorial - not necessary, but for safity

        // The fresh board must be created before FromSavedGameData, so that saved cells, balls and
        // stars overwrite it rather than the reverse.
        CreateGame();

        // A saved game replaces the tutorial with normal play and restores counters per game kind
        // from the loaded score values. Saved data is consumed on this first read.
        if (FromSavedGameData())
        {
            m_isTutorial = false; // in case of exit or later continue

            switch (m_boardData.kind)
            {
                case GameKind.Survival:
                    SetPlayerTargets(m_boardData.parameters.playerCommonTarget, m_boardData.parameters.playerTargets);
                    m_scoreValues.InitPlayerScore(false);
                    SetPlayerScore(m_scoreValues.playerCommonScore, m_scoreValues.playerScore, false);
                    SetPlayerMoves(m_scoreValues.playerTotalMoves, m_scoreValues.playerAttempts);
                    break;
                case GameKind.Terminator:
                    m_boardBalls.InitTotalMonsters(); // need for continue when some balls were removed by magic etc.
                    SetMonsterCounters(m_boardBalls.totalMonstersToEmit, m_boardBalls.GetTotalMonstersToCatch(), false);
                    SetPlayerMoves(m_scoreValues.playerTotalMoves, m_scoreValues.playerAttempts);
                    break;
                case GameKind.Plates:
                    SetPlates(m_boardData.parameters.plates, m_scoreValues.pickedPlates, false);
                    SetPlayerMoves(m_scoreValues.playerTotalMoves, m_scoreValues.playerAttempts);
                    break;
                case GameKind.Figures:
                    InitFigureGenerator();
                    if (m_figureMatrix == null)
                    {
                        GenerateFigure();
                    }
                    SetFigures(m_boardData.parameters.figures, m_scoreValues.pickedFigures, false);
                    SetPlayerMoves(m_scoreValues.playerTotalMoves, m_scoreValues.playerAttempts);
                    break;
            }

            // Restored games show the full avatars at once, because the AVATARS state that would
            // normally show them is skipped.
            ShowRequiredAvatars(false);

            //Before restore level state from backup we must prepare correct cells to prevent accedental cell reset in PositionBoard()
            //After that object state will be restored form backup data
            m_boardCells.InitFlagsAndPlates(); //First prepare the way
            PlaceBackground();
            PositionBoard();
            SetGameFinished(false);

            // Resumes at the player's turn. ValidateNoMovables may switch to OPPONENT_STEP or end
            // the level if the restored board requires it.
            m_state = GameState.PLAYER_IDLE_START; // for hint
            ValidateNoMovables();
        }
        else // new game
        {
            // hide all avatars
            HideAllAvatars();
            // Load SignleLevel or Map
            switch (m_boardData.kind)
            {
                // New games show only the stones here. The avatars themselves appear and fly in
                // during the AVATARS state.
                case GameKind.Survival:
                    SetPlayerTargets(m_boardData.parameters.playerCommonTarget, m_boardData.parameters.playerTargets);
                    m_scoreValues.InitPlayerScore(true);
                    SetPlayerScore(0, m_scoreValues.playerScore, false);
                    SetPlayerMoves(m_boardData.parameters.playerMoves, m_boardData.parameters.playerMoves);
                    ShowRequiredAvatars(true);
                    break;
                case GameKind.Terminator:
                    m_boardBalls.InitTotalMonsters();
                    SetPlayerMoves(m_boardData.parameters.playerMoves, m_boardData.parameters.playerMoves);
                    SetMonsterCounters(m_boardBalls.totalMonstersToEmit, m_boardBalls.GetTotalMonstersToCatch(), false);
                    ShowRequiredAvatars(true);
                    break;
                case GameKind.Plates:
                    SetPlates(m_boardData.parameters.plates, 0, false);
                    SetPlayerMoves(m_boardData.parameters.playerMoves, m_boardData.parameters.playerMoves);
                    ShowRequiredAvatars(true);
                    break;
                case GameKind.Figures:
                    InitFigureGenerator();
                    // A tutorial figure comes from its steps through ShowFigureFromTutorial, so
                    // only regular play generates a random one.
                    ClearFigure();
                    if (!m_isTutorial)
                    {
                        GenerateFigure();
                    }
                    SetFigures(m_boardData.parameters.figures, 0, false);
                    SetPlayerMoves(m_boardData.parameters.playerMoves, m_boardData.parameters.playerMoves);
                    break;
            }
            PlaceBackground();
            PositionBoard();
            SetGameFinished(false);

            // New games start with the intro panel.
            m_state = m_isTutorial ? GameState.TUTOR_INTRO : GameState.INTRO;
        }
        m_boardBalls.boardEffects.FireSoundEffect(m_boardCells.fireCellCount > 0);
        m_dfGameEvents.OnStartLevel(m_levelNum);
        m_dfGameEvents.UpdateColorCount(m_boardData.parameters.numColors);
        // The combo indicator is shown only for a restored hit series in a small-chain level.
        m_dfGameEvents.ShowFutureCombo(m_countHitSeries > 0 && m_isSmallChain);
        m_dfGameEvents.ShowTutorialInventory(null); // hide all
        m_dfGameEvents.ShowButtonContinue(false);
        CommonSpace.instance.friendsManager.UpdateLevelDate(m_levelNum);
    }

    public void InitRubyScoreSystem()
    {
        // Board-specific ruby factors are used unless rubyFull is 0; in that case all four factors
        // and the full value come from the per-level factor table. The count always comes from the
        // table. rubyFactors needs at least four entries.
        float rubyFull = m_boardData.parameters.rubyFull;
        float ruby1 = m_boardData.parameters.rubyFactors[0];
        float ruby2 = m_boardData.parameters.rubyFactors[1];
        float ruby3 = m_boardData.parameters.rubyFactors[2];
        float ruby4 = m_boardData.parameters.rubyFactors[3];
        RubyFactorsData rfd = CommonSpace.instance.levelsRubySystem.levelsStarsFactorTable.GetRubyFactorsData(m_levelNum);
        int countM = rfd.count;
        if (rubyFull == 0)
        {
            ruby1 = rfd.factor1;
            ruby2 = rfd.factor2;
            ruby3 = rfd.factor3;
            ruby4 = rfd.factor4;
            rubyFull = rfd.full; // This should go to global constanst
        }

        int stars = CommonSpace.instance.levelsRubySystem.GetStarsForLevel(m_levelNum);

        // The ruby system is set up with the level's unit target, the starting moves and the stars
        // already earned on this level.
        m_rubyScoreSystem.Init(countM, GetUnitsToCollect(), m_boardData.parameters.playerMoves, ruby1, ruby2, ruby3, ruby4, rubyFull, stars);
        m_rubyScoreSystem.enable = true;
    }

    private void InitFigureGenerator()
    {
        // The generator is created once and reused across levels.
        if (m_figureGenerator == null)
        {
            m_figureGenerator = new FigureGenerator();
        }
    }
    
    private void ClearFigure()
    {
        m_figureMatrix = null;
    }
    
    private void GenerateFigure()
    {
        // Difficulty, strictness and small-chain mode shape the random figure.
        m_figureMatrix = m_figureGenerator.GetRandomFigure(m_boardData.parameters.difficulty, m_isOnLevelStrictFigures, m_isSmallChain);
    }
    
    private void ShowFigureFromTutorial()
    {
        // Replaces the figure only in Figures levels, only when the current step names a figure
        // key, and only once until a picked figure clears the flag.
        if (m_boardData.kind == GameKind.Figures
            && m_tutorial.currentStep.figureKey != null
            && !m_isTutorialNewFigureShown)
        {
            m_figureMatrix = m_figureGenerator.FromKey(m_tutorial.currentStep.figureKey);
            UpdateAvatarFigure();
            ShowNewFigure();
            m_isTutorialNewFigureShown = true;
        }
    }

    private int GetUnitsToCollect()
    {
        // Total number of units the level asks for. For Survival it is the common target plus
        // every color target: with common 10 and targets {3, 0, 5}, the total is 18.
        int ret = 0;
        switch (m_boardData.kind)
        {
            case GameKind.Plates:
                ret = m_boardData.parameters.plates;
                break;
            case GameKind.Figures:
                ret = m_boardData.parameters.figures;
                break;
            case GameKind.Survival:
                ret = m_boardData.parameters.playerCommonTarget;
                foreach (int onetarget in m_boardData.parameters.playerTargets)
                {
                    ret += onetarget;
                }
                break;
            case GameKind.Terminator:
                ret = m_boardData.parameters.monsterQueue.GetTotalMonstersCount();
                break;
        }
        return ret;
    }

    private void HideAllAvatars()
    {
        // Removes the monster avatar and disables the ball, plate, figure and stone avatars.
        InitAvatarMonster(false);
        InitAvatarBalls(false);
        InitAvatarPlate(false);
        InitAvatarFigure(false);
        InitAvatarStones(0);
    }

    private void ShowRequiredAvatars(bool stonesOnly)
    {
        // Passing true shows only the stones, and for Survival, Terminator and Plates leaves out
        // the main avatar. Figures shows its indicator either way. Survival uses one stone per
        // player target, and the other kinds use one stone.
        switch (m_boardData.kind)
        {
            case GameKind.Survival:
                InitAvatarMonster(false);
                if (!stonesOnly)
                {
                    InitAvatarBalls(true);
                }
                InitAvatarPlate(false);
                InitAvatarFigure(false);
                // The stone count follows the number of player targets that ScoreValues reports.
                InitAvatarStones(m_scoreValues.GetPlayerTargetsCount());
                break;
            case GameKind.Terminator:
                if (!stonesOnly)
                {
                    InitAvatarMonster(true);
                }
                InitAvatarBalls(false);
                InitAvatarPlate(false);
                InitAvatarFigure(false);
                InitAvatarStones(1);
                break;
            case GameKind.Plates:
                InitAvatarMonster(false);
                InitAvatarBalls(false);
                if (!stonesOnly)
                {
                    InitAvatarPlate(true);
                }
                InitAvatarFigure(false);
                InitAvatarStones(1);
                break;
            case GameKind.Figures:
                InitAvatarMonster(false);
                InitAvatarBalls(false);
                InitAvatarPlate(false); 
                InitAvatarFigure(true);
                InitAvatarStones(1);
                //Hide for tutorial since it will be shown by tutorial's step
                if (!m_isTutorial)
                {
                    UpdateAvatarFigure();
                    ShowNewFigure();
                }
                break;
        }
    }

    private void FlyAvatars()
    {
        switch (m_boardData.kind)
        {
            case GameKind.Survival:
                // calc offset
                float offset = 4.0f;
                // Counts the active ball avatars and lays them out 4 units apart, centered on x =
                // 0, starting from the right.
                int count = 0;
                foreach (GameObject oneBall in m_avatarBalls)
                {
                    if (oneBall.activeSelf)
                    {
                        count++;
                    }
                }
                // Integer division. Three avatars give 4, 0, -4; two give 4 - 2 = 2, so the
                // positions are 2 and -2.
                float xOffset = ((float)(count / 2)) * offset;
                if (count % 2 == 0)
                {
                    xOffset -= (offset * 0.5f);
                }
                // center to left
                foreach (GameObject oneBall in m_avatarBalls)
                {
                    if (oneBall.activeSelf)
                    {
                        // Each active avatar starts at its offset, then flies to the place that
                        // InitAvatarBalls gave it.
                        FlyAvatar(oneBall, xOffset);
                        xOffset -= offset;
                    }
                }
                break;
            case GameKind.Terminator:
                FlyAvatar(m_avatarMonster, 0f);
                break;
            case GameKind.Plates:
                FlyAvatar(m_avatarPlate, 0f);
                break;
            case GameKind.Figures:
                break;
        }
    }

    private void ShowFullPlate(GameObject plate, bool isFull)
    {
        if (m_boardData.kind == GameKind.Plates)
        {
            // Plate avatars have a partial tile and a full tile child. A missing child is skipped.
            Transform part = plate.transform.FindChild("AvatarSwordTile");
            Transform full = plate.transform.FindChild("AvatarSwordTileFull");
            if (part != null)
            {
                part.renderer.enabled = !isFull;
            }
            if (full != null)
            {
                full.renderer.enabled = isFull;
            }
        }
    }

    private void RotatePlate()
    {
        if (m_boardData.kind == GameKind.Plates)
        {
            // Starts the coin rotation on the plate avatar after it lands.
            Coin c = m_avatarPlate.GetComponent<Coin>();
            if (c != null)
            {
                c.animationType = CoinAnimationType.Rotate;
            }
        }
    }

    private void FlyAvatar(GameObject obj, float xOffset)
    {
        // The avatar remembers its laid-out position, then grows to four times its scale and flies
        // back to that position. The plate avatar shows its full tile while flying.
        ShowFullPlate(obj, true);
        float stayScaleTime = 0.5f;
        // With the constants, the scale-up takes 0.5 seconds, the scale-down 1.2 seconds, and the
        // move starts at 0.5 - 0.4 = 0.1 seconds and lasts 1.6 seconds, ending at 1.7 seconds.
        float flyDuration = WAIT_AVATARS_DURATION - stayScaleTime - 0.3f;
        float remainTime = SHOW_FIGURE_DURATION;
        Vector3 vPosDest = obj.transform.position;
        Vector3 vScale = obj.transform.localScale;
        Helper.SetGameEffectLayer(obj);
        obj.transform.localScale = Vector3.zero;
        obj.transform.position = new Vector3(xOffset, 1.5f, -3.0f);
        // The return to normal scale starts only when the scale-up completes.
        LeanTween.scale(obj, vScale * 4, stayScaleTime).setOnComplete(delegate(object x)
        {
            LeanTween.scale(obj, vScale, flyDuration).setEase(LeanTweenType.linear);
        });
        // When it lands, the avatar is put back on the default layer, its tile is shown as partial
        // and the plate starts rotating.
        LeanTween.move(obj, vPosDest, flyDuration + remainTime).setDelay(stayScaleTime - remainTime).setEase(LeanTweenType.easeInOutExpo).setOnComplete(
            delegate(object x)
            {
                Helper.SetDefaultLayer(obj);
                ShowFullPlate(obj, false);
                RotatePlate();
            }
        );

    }

    private void InitAvatarStones(int cnt)
    {
        if (avatarStonePrefab != null)
        {
            // A count of 0 hides all three stones. A count above 0 shows stones 0 to cnt-1 under
            // the matching score viewport points.
            if (cnt > 0)
            {
                // The three stones are created the first time a positive count is asked for.
                if (m_avatarStones == null)
                {
                    m_avatarStones = new GameObject[3];
                    for (int i = 0; i < 3; i++)
                    {
                        m_avatarStones[i] = Instantiate(avatarStonePrefab) as GameObject;
                        m_avatarStones[i].transform.parent = transform.parent;
                    }
                }
                for (int i = 0; i < 3; i++)
                {
                    
                    GameObject obj = m_avatarStones[i];
                    obj.SetActive(i < cnt);
                    if (i < cnt)
                    {
                        // Sizes come from the camera: one unit is orthographicSize / 12. For
                        // example, orthographicSize 6 gives a unit of 0.5, a 1 x 1 stone and a
                        // 0.05 lift.
                        float unit = Camera.main.orthographicSize / 12;
                        float offsetFromAbove = unit * 0.1f;
                        Vector3 pos = Camera.main.ViewportToWorldPoint(m_dfGameEvents.scoreViewportPoints[i]);
                        pos.z = obj.transform.position.z;
                        pos.y += offsetFromAbove;
                        obj.transform.position = pos;

                        float size = unit * 2;
                        obj.transform.localScale = new Vector3(size, size, 1);
                    }
                }
            }
            else if(m_avatarStones != null)
            {
                // Hides the stones only if they were ever created.
                foreach (GameObject obj in m_avatarStones)
                {
                    obj.SetActive(false);
                }
            }
        }
    }

    public void HideWizardAvatar()
    {
        InitAvatarWizard(false);
    }

    private void InitAvatarWizard(bool show)
    {
        m_dfGameEvents.InitAvatarWizard(show);
    }

    private void UpdateWizardAvatarPosition()
    {
        // The wizard goes above the inventory panel while the panel is in use: during inventory
        // selection, whenever an item is selected, or when the current tutorial step highlights
        // the inventory or names an item.
        bool abovePanel = m_state == GameState.TUTOR_PLAYER_SELECT_INVENTORY || Inventory.instance.selected != null
            || (m_tutorial != null && m_tutorial.currentStep != null
                && ((m_tutorial.currentStep.gameInfoElement == GameInfoElement.AllInventory)
                    || m_tutorial.currentStep.inventory != null));
        m_dfGameEvents.UpdateWizardAvatarPosition(abovePanel);
    }

    private void InitAvatarMonster(bool show)
    {
        // The monster avatar is destroyed on every call and recreated when shown, so it always
        // matches the current level's first monster.
        if (m_avatarMonster != null)
        {
            Destroy(m_avatarMonster);
            m_avatarMonster = null;
        }
        if (show && m_avatarMonster == null)
        {
            GameObject prefab = GetMonsterAvatarPrefab(m_boardData);
            m_avatarMonster = Instantiate(prefab) as GameObject;
            m_avatarMonster.transform.parent = transform.parent;
            AnimateAvatarMonster(prefab, m_avatarMonster);
            // The avatar goes above the first score point. The vertical offset reuses
            // OPPONENT_MOVING_DURATION, 1.2 world units.
            float unit = OPPONENT_MOVING_DURATION;
            Vector3 pos = Camera.main.ViewportToWorldPoint(m_dfGameEvents.scoreViewportPoints[0]);
            pos.z = m_avatarMonster.transform.position.z;
            pos.y += unit;
            m_avatarMonster.transform.position = pos;
        }
    }

    private GameObject GetMonsterAvatarPrefab(BoardData bd)
    {
        GameObject ret = null;
        // Reads the first monster in the level's queue, so that queue must not be empty. Types
        // without a dedicated avatar get the generic monster prefab.
        MonsterParam monster = bd.parameters.monsterQueue[0];
        switch (monster.type)
        {
            case ArtefactType.Digger:
                ret = avatarDiggerBwPrefab;
                break;
            case ArtefactType.ColorDigger:
                ret = avatarDiggerColoredPrefab;
                break;
            case ArtefactType.Turtle:
                ret = avatarJellyfishBwPrefab;
                break;
            case ArtefactType.ColorFrog:
                ret = avatarJellyfishColoredPrefab;
                break;
            case ArtefactType.Monster1:
                ret = avatarMonster1BwPrefab;
                break;
            case ArtefactType.ColorMonster1:
                ret = avatarMonster1ColoredPrefab;
                break;
            case ArtefactType.Lizard:
                ret = avatarLizardBwPrefab;
                break;
            case ArtefactType.ColorLizard:
                ret = avatarLizardColoredPrefab;
                break;
        }
        // Also covers prefab fields left unassigned for a type.
        if (ret == null)
        {
            ret = avatarMonsterPrefab;
        }
        return ret;
    }

    private void AnimateAvatarMonster(GameObject prefab, GameObject avatar)
	{
		// Only digger avatars get an animation trigger. Other monster avatars keep their default
		// animation.
		if (prefab == avatarDiggerBwPrefab || prefab == avatarDiggerColoredPrefab)
		{
			Animator animator = avatar.GetComponent<Animator>();
			if (animator != null)
			{
				animator.SetTrigger(AnimatorId.instance.left);
			}
		}
		else if (prefab == avatarJellyfishBwPrefab || prefab == avatarJellyfishColoredPrefab)
		{
		}
		else if (prefab == avatarMonster1BwPrefab || prefab == avatarMonster1ColoredPrefab)
		{
		}
	}

    private void InitAvatarBalls(bool show)
    {
        // Hiding stops each avatar's animation and deactivates it. Showing creates the avatars
        // once and then lays out those with a target.
        if (!show)
        {
            if (m_avatarBalls != null)
            {
                for (int i = 0; i < m_avatarBalls.Length; i++)
                {
                    AnimateBallAvatar(i, false, false);
                    m_avatarBalls[i].SetActive(false);
                }
            }
        }
        else if (avatarBallPrefabs.Length > 0)
        {
            // Avatars are created once, sized from the current target count, and reused for later
            // Survival levels.
            if (m_avatarBalls == null)
            {
                m_avatarBallPositions = new Vector3[m_scoreValues.playerTargets.Length + 1];
                BallMaterial ballMaterial = new BallMaterial(BallMaterial.MaterialsEnum.Dweller);
                m_avatarBalls = new GameObject[m_scoreValues.playerTargets.Length + 1];

                bool allowAnimation = !CommonSpace.instance.isSmallMemory;

                for (int i = 0; i < m_avatarBalls.Length; i++)
                {
                    // Uses one prefab per avatar only when there are enough prefabs.
                    GameObject prefab = avatarBallPrefabs.Length < m_avatarBalls.Length ? avatarBallPrefabs[0] : avatarBallPrefabs[i];
                    m_avatarBalls[i] = Instantiate(prefab) as GameObject;

                    RandomAnimation animation = m_avatarBalls[i].GetComponentInChildren<RandomAnimation>();
                    if (animation != null)
                    {
                        animation.enabled = allowAnimation;
                    }

                    ColorAvatarBall(i, i - 1, ballMaterial); // common="-1" - no color
                    m_avatarBalls[i].transform.parent = transform.parent;
                }
                ballMaterial.CleanUp();
            }
            // align avatars
            float unit = 1.0f;
            // gui_nu counts the avatars shown so far and picks the score viewport point for the
            // next avatar.
            int gui_nu = 0;
            int ball_nu = 0;
            float offsetFromAbove = 1.1F;
            // The common avatar comes first when there is a common target. It pulses while the
            // target is still open and shows the flag once it is complete.
            if (m_scoreValues.playerCommonTarget > 0)
            {
                m_avatarBalls[ball_nu].SetActive(true);
                Vector3 pos = Camera.main.ViewportToWorldPoint(m_dfGameEvents.scoreViewportPoints[gui_nu]);
                pos.z = m_avatarBalls[ball_nu].transform.position.z;
                pos.y += offsetFromAbove;
                m_avatarBalls[ball_nu].transform.position = pos;
                m_avatarBallPositions[ball_nu] = pos;
                AnimateBallAvatar(ball_nu, m_scoreValues.lastCommonTarget > 0, m_scoreValues.lastCommonTarget <= 0);
                gui_nu++;
            }
            else
            {
                AnimateBallAvatar(ball_nu, false, false);
                m_avatarBalls[ball_nu].SetActive(false);
            }
            for (int i = 1; i < m_avatarBalls.Length; i++)
            {
                if (m_scoreValues.playerTargets[i - 1] > 0)
                {
                    m_avatarBalls[i].SetActive(true);
                    // Avatars beyond the last score point are clamped to it and shifted left one
                    // unit per extra. With four points, the fifth visible avatar uses point 3 with
                    // x reduced by 1.
                    int gui_index = Mathf.Clamp(gui_nu, 0, m_dfGameEvents.scoreViewportPoints.Length - 1);
                    Vector3 pos = Camera.main.ViewportToWorldPoint(m_dfGameEvents.scoreViewportPoints[gui_index]);
                    pos.z = m_avatarBalls[i].transform.position.z;
                    pos.y += offsetFromAbove;
                    pos.x -= (gui_nu - gui_index) * unit;
                    m_avatarBalls[i].transform.position = pos;
                    m_avatarBallPositions[i] = pos;
                    AnimateBallAvatar(i, m_scoreValues.GetLastTarget(i - 1) > 0, m_scoreValues.GetLastTarget(i - 1) <= 0);
                    gui_nu++;
                }
                else
                {
                    AnimateBallAvatar(i, false, false);
                    m_avatarBalls[i].SetActive(false);
                }
            }
        }
    }

	private void ShowAvatarFlag(int index, bool show, float delay) {
		Action action = delegate() {            
            // The flag is the child named v_flag. Every renderer under it is toggled.
            Transform flag = m_avatarBalls[index].transform.FindChild("v_flag");
            foreach (Renderer r in flag.GetComponentsInChildren<Renderer>())
            {                    
                r.enabled = show;                     
            }				
		};

		// A positive delay shows the flag after a LeanTween delayed call; otherwise it changes at
		// once.
		if (delay > 0) {
			LeanTween.delayedCall(delay, action);
		} else {
			action();
		}
	}

    // NOTE: Avatar ball material * prefab hierarchy dependde
    private void ColorAvatarBall(int index, int colorType, BallMaterial ballMaterial)
	{
        // Negative colors, as for the common avatar at slot 0, keep the prefab's look. Other
        // avatars paint their dweller child with the given ball material.
        if (colorType < 0) return;
        Transform t = m_avatarBalls[index].transform.FindChild("dweller");
        BallView.PaintDweller2(ballMaterial, colorType, t.gameObject);
	}

    private void InitAvatarPlate(bool show)
    {
        // Hiding only deactivates the plate. Showing creates it the first time, or reactivates it
        // with its coin animation stopped and rotation reset, then places it above the first score
        // point.
        if (!show)
        {
            if (m_avatarPlate != null)
            {
                m_avatarPlate.SetActive(false);
            }
        }
        else if (avatarPlatePrefab != null)
        {
            if (m_avatarPlate == null)
            {
                m_avatarPlate = Instantiate(avatarPlatePrefab) as GameObject;
                m_avatarPlate.transform.parent = transform.parent;
            }
            else
            {
                m_avatarPlate.SetActive(true);
                Coin c = m_avatarPlate.GetComponent<Coin>();
                if (c != null)
                {
                    c.animationType = CoinAnimationType.None;
                    c.ResetRotation();
                }
            }
            // align ball avatar
            float offsetFromAbove = 1.35F;
            // The plate sits above the first score point at z 0.
            Vector3 pos = Camera.main.ViewportToWorldPoint(m_dfGameEvents.scoreViewportPoints[0]);
            pos.z = 0.0f;
            pos.y += offsetFromAbove; // good for Map 2D
            m_avatarPlate.transform.position = pos;
        }
    }

    private void InitAvatarFigure(bool show)
    {
        m_dfGameEvents.ShowFigureIndicator(show);
    }

    private void UpdateAvatarFigure()
    {
        m_dfGameEvents.UpdateFigureViewMatrix(m_figureMatrix);
    }

    private void ShowNewFigure()
    {
        m_dfGameEvents.ShowNewFigure(m_figureMatrix);
    }
    
    private void AnimateCollectPlate()
    {
        if (m_avatarPlate != null && m_avatarPlate.activeSelf)
        {
			// The punch scale waits for the plate's fly time, so it plays as the plate arrives.
			LeanTween.scale(m_avatarPlate, Vector3.one * 2f, 1.0f).setEase(LeanTweenType.punch).setDelay(PLATE_FLY_DURATION);
        }
    }

    public Vector3 GetAvatarPlatePosition()
    {
        // While the plate avatar is visible its position is used. Otherwise the position is
        // derived from the first score point, slightly right and above.
        if (m_avatarPlate != null && m_avatarPlate.activeSelf)
        {
            return m_avatarPlate.transform.position;
        }
        else
        {
            // align ball avatar
            float offsetX = 0.3F;
            float offsetFromAbove = 1.0f;
            Vector3 pos = Camera.main.ViewportToWorldPoint(m_dfGameEvents.scoreViewportPoints[0]);
            pos.z = 0.0f;
            pos.x += offsetX;
            pos.y += offsetFromAbove;
            return pos;
        }
    }

    private void AnimateCollectBallAvatar(int index)
    {
        // Nothing happens before the ball avatars exist or when the avatar has no AvatarCollect
        // component.
        if (m_avatarBalls == null)
        {
            return;
        }
        AvatarCollect ac = m_avatarBalls[index].GetComponentInChildren<AvatarCollect>();
        if (ac != null)
        {
            ac.Effect();
        }
    }

    private void AnimateBallAvatar(int index, bool anim, bool showFlag)
    {
        if (m_avatarBalls == null)
        {
            return;
        }
        AvatarCollect ac = m_avatarBalls[index].GetComponentInChildren<AvatarCollect>();
        if (ac != null) 
		{
			// When showFlag is true, the flag appears after OPPONENT_MOVING_DURATION; otherwise it
			// is hidden at once. The pulse follows anim.
			ShowAvatarFlag(index, showFlag, showFlag ? OPPONENT_MOVING_DURATION : 0);
            ac.Pulse(anim);
        }
    }

    private void CreateGame()
    {
        // Clears and rebuilds the board balls and cells and resets the hit series. InitGame calls
        // this before restoring any saved data.
        m_boardBalls.Clear();
        m_boardBalls.InitNewGame();
        m_boardCells.Create();
        m_countHitSeries = 0;
    }

    private void PlaceBackground()
    {
        // Positions the three tagged background strips from the left edge of the screen. The
        // literal sizes are multiplied by scale, world units per GUI pixel from the GUI fixed
        // height.
        GameObject bg_top = GameObject.FindWithTag("GameBgTop");
        float pixels = MenuController.instance.dfGame.GUIManager.FixedHeight;
        float height = Camera.main.orthographicSize * 2;
        float width = Camera.main.orthographicSize * Camera.main.aspect;
        // For example, orthographicSize 5 and a fixed height of 1000 give a scale of 0.01, so the
        // top strip is 2.1 world units tall.
        float scale = height / pixels;

        float height_top = 210 * scale;
        float width_top = 1638 * scale;
        bg_top.transform.localScale = new Vector3(width_top, height_top, 1);
        Vector3 pos = Vector3.zero;
        // width is half the visible world width, so x = w / 2 - width puts the strip's left edge
        // on the screen's left edge. The tiny y offsets and z values keep the strips apart.
        pos.x = width_top * 0.5f - width;
        pos.y = Camera.main.orthographicSize - height_top  * 0.5f + 0.001f;
        pos.z = 10;
        bg_top.transform.position = pos;

        GameObject bg_center = GameObject.FindWithTag("GameBgCenter");
        float height_center = 1260 * scale;
        float width_center = 1260 * scale;
        float offsetY = height_top;
        bg_center.transform.localScale = new Vector3(width_center, height_center, 1);
        pos = Vector3.zero;
        pos.x = width_center * 0.5f - width;
        pos.y = Camera.main.orthographicSize - height_center  * 0.5f - offsetY + 0.002f;
        pos.z = 11;
        bg_center.transform.position = pos;

        GameObject bg_bottom = GameObject.FindWithTag("GameBgBottom");
        float height_bottom = 688 * scale;
        float width_bottom = 1229 * scale;
        offsetY = 848 * scale;
        bg_bottom.transform.localScale = new Vector3(width_bottom, height_bottom, 1);
        pos = Vector3.zero;
        pos.x = width_bottom * 0.5f - width;
        pos.y = Camera.main.orthographicSize - height_bottom * 0.5f - offsetY; ;
        pos.z = 10;
        bg_bottom.transform.position = pos;
    }

    private void PositionBoard()
    {
        // boardStartYfraction is measured from the screen top. That height is converted to world
        // y, and the board is placed half its ambient size below it.
        float abmbientHalfSize = m_boardCells.ambientSize * 0.5f;
        // assume board rotated at 180 along X axis
        float screenOffsetY = Screen.height * (1.0f - m_dfGameEvents.boardStartYfraction);
        // Only the y of the converted point is used.
        float worldOffsetY = Camera.main.ScreenToWorldPoint(new Vector3(0.0f, screenOffsetY, 0.0f)).y;
        m_board.transform.position = new Vector3(0.0f, worldOffsetY - abmbientHalfSize, 0.0f);
    }

    /*
     * Sequence of actions on effective hit
     * - validate chain length for combo update
     * - monsters removed before monsters collected
     * - monsters are less then it was at drag move start - some monsters were collected
     */
    public void OnEffectiveHit(int ballsReturned, int ballsReturnedTotal, int ballsCollected, int[] colorTypesCollected, float multiplier, int monstersCellsRemoved, int pickedPlates, int pickedFigures, bool onPlayerMove, Vector3 collectedLocalCenter)
    {
        // Scores one completed chain. Progress is captured, the result is counted per game kind, a
        // combo is checked, and the hit series is increased. Then sounds and the chain highlight
        // play, added score flies, and the 50 percent progress report fires if this hit crossed
        // it. The level can end inside this method through OnGameFinished.
        m_progressPercent = GetProgressPercent();

        m_addedScoreOnEffectiveHit = 0;
        // sounds
        bool needSimpleLineSound = false;
        bool needLineCombo1 = false;
        bool needLineCombo2 = false;
        bool needFlyOut = false;
        bool needMonsterRemoved = false;
        ComboType comboType = ComboType.None;
        bool needShowChain = false;

        // return current combo, deferred
        m_dfGameEvents.ShowFutureCombo(m_isSmallChain);

        // player state change
        if (m_boardData.kind == GameKind.Survival)
        {
            // Per-color texts have priority: the common "+N" text appears only when no color text
            // was shown.
            bool flyPlus1 = false;
            for (int i = 0; i < m_scoreValues.playerTargets.Length; i++)
            {
                if (m_scoreValues.GetLastTarget(i) > 0 && colorTypesCollected[i] > 0)
                {
                    FlyText("+" + colorTypesCollected[i], false, true);
                    flyPlus1 = true;
                    needFlyOut = true;
                    needShowChain = true;
                }
            }
            if (!flyPlus1 && m_scoreValues.lastCommonTarget > 0 && ballsCollected > 0)
            {
                FlyText("+" + ballsCollected, false, true);
                needFlyOut = true;
                needShowChain = true;
            }
            // The score difference, not ballsCollected, is given to the ruby system, because
            // scores are capped at their targets. From 7 of 8, collecting 3 adds only 1.
            int oldScore = m_scoreValues.GetTotalPlayerScore();
            IncreasePlayerScore(ballsCollected, colorTypesCollected);
            comboType = CheckCombo(0, ballsReturned, ballsReturnedTotal, m_countHitSeries, collectedLocalCenter);
            m_countHitSeries++;
            UpdateStarScoreSystem(m_scoreValues.GetTotalPlayerScore() - oldScore);

            needSimpleLineSound = true;

            if (needShowChain && m_state == GameState.UPDATE_PLAYER_STATE)
            {
                BackOffice(m_state);
            }
            // A Survival level ends when moves run out or every target is reached.
            if (m_scoreValues.playerTotalMoves <= 0 || m_scoreValues.IsTargetsReached())
            {
                OnGameFinished();
            }
        }
        else if (m_boardData.kind == GameKind.Terminator)
        {
            // Monsters caught by this hit are the previously stored remaining count minus the
            // current remaining count. SetMonsterCounters then stores the new remaining count for
            // the next hit.
            int remainedMonsters = m_boardBalls.GetTotalMonstersToCatch();
            int debtMonsters = m_scoreValues.totalMonstersToCatch - remainedMonsters;
            needSimpleLineSound = true;
            comboType = CheckCombo(debtMonsters, ballsReturned, ballsReturnedTotal, m_countHitSeries, collectedLocalCenter);
            m_countHitSeries++;
            UpdateStarScoreSystem(debtMonsters);
            SetMonsterCounters(m_scoreValues.totalMonsters, remainedMonsters, true);
            if (monstersCellsRemoved > 0)
            {
                needShowChain = true;
                if (m_state == GameState.UPDATE_PLAYER_STATE)
                {
                    BackOffice(m_state);
                }
            }
            // A Terminator level ends when moves run out or no monsters remain. The
            // monster-removed sound plays only if play continues.
            if (m_scoreValues.playerTotalMoves <= 0 || remainedMonsters == 0)
            {
                OnGameFinished();
            }
            else
            {
                if (monstersCellsRemoved > 0)
                {
                    needMonsterRemoved = true;
                    needFlyOut = true;
                }
            }
        }
        else if (m_boardData.kind == GameKind.Plates)
        {
            needSimpleLineSound = true;
            // Plates picked by this hit count toward the combo and are added to the score values.
            comboType = CheckCombo(pickedPlates, ballsReturned, ballsReturnedTotal, m_countHitSeries, collectedLocalCenter);
            m_countHitSeries++;
            PickPlates(pickedPlates);
            if (pickedPlates > 0)
            {
                needShowChain = true;
                if (m_state == GameState.UPDATE_PLAYER_STATE)
                {
                    BackOffice(m_state);
                }
            }
            if (m_scoreValues.playerTotalMoves <= 0 || m_scoreValues.lastPlates <= 0)
            {
                OnGameFinished();
            }
        }
        else if (m_boardData.kind == GameKind.Figures)
        {
            needSimpleLineSound = true;
            comboType = CheckCombo(pickedFigures, ballsReturned, ballsReturnedTotal, m_countHitSeries, collectedLocalCenter);
            m_countHitSeries++;
            PickFigures(pickedFigures);
            if (pickedFigures > 0)
            {
                // A picked figure lets the tutorial show its next figure. In regular play a new
                // figure is generated below, unless the level has just ended.
                m_isTutorialNewFigureShown = false; // allow new figure
                needShowChain = true;
                if (m_state == GameState.UPDATE_PLAYER_STATE)
                {
                    BackOffice(m_state);
                }
            }
            if (m_scoreValues.playerTotalMoves <= 0 || m_scoreValues.lastFigures <= 0)
            {
                OnGameFinished();
            }
            if (pickedFigures > 0)
            {
                needFlyOut = true;
                if (!m_gameFinished && !m_isTutorial)
                {
                    GenerateFigure();
                    UpdateAvatarFigure();
                    ShowNewFigure();
                }
            }
        }
        // Big and Sequence combos replace the plain line sound. The tutorial mutes all three,
        // because its states play their own line sounds.
        needLineCombo1 = (comboType == ComboType.Big);
        needLineCombo2 = (comboType == ComboType.Sequence);
        if (m_isTutorial)
        {
            needLineCombo1 = false;
            needLineCombo2 = false;
            needSimpleLineSound = false;
        }
        if (needLineCombo1)
        {
            needSimpleLineSound = false;
            m_audioSound.LineCombo1();
        }
        else if (needLineCombo2)
        {
            needSimpleLineSound = false;
            m_audioSound.LineCombo2();
        }
        if (needSimpleLineSound)
        {
            m_audioSound.Line();
        }
        if (needFlyOut)
        {
            m_audioSound.FlyOut();
        }
        if (needMonsterRemoved)
        {
            m_audioSound.MonsterRemoved();
        }

        // Chains are highlighted with the combo type. needShowChain is true only when this hit
        // advanced the level's goal.
        m_boardBalls.HighlightChains(comboType, needShowChain);
        m_lastEffectiveHitTime = Time.time;
        FlyAddedScore();

        // Sends the 50 percent progress event only on the hit that lifts progress from below 50 to
        // 50 or more.
        if (Settings.isPlayerVersion && m_progressPercent < 50 && GetProgressPercent() >= 50)
        {
            CommonSpace.instance.backOffice.GameAnaliticsPass50(m_levelNum);
        }
    }

    // < 0 for full version
    private int GetProgressPercent()
    {
        // Returns the share of the level's goal collected, as a rounded percent. The full version
        // returns -1.
        if (Settings.isFullVersion)
        {
            return -1;
        }
        float progress = 0.0f;
        switch (m_boardData.kind)
        {
            case GameKind.Survival:
                int totalTarget = 0;
                int totalScore = 0;
                // Sums only the targets that exist. With common 10 and score 4, and color target 5
                // with score 1, the result is 5 / 15, which rounds to 33.
                if (m_scoreValues.playerCommonTarget > 0)
                {
                    totalTarget += m_scoreValues.playerCommonTarget;
                    totalScore += m_scoreValues.playerCommonScore;
                }
                for (int i = 0; i < m_scoreValues.playerScore.Length; i++)
                {
                    if (m_scoreValues.playerTargets[i] > 0)
                    {
                        totalTarget += m_scoreValues.playerTargets[i];
                        totalScore += m_scoreValues.playerScore[i];
                    }
                }
                progress = (float)totalScore / totalTarget;
                break;
            case GameKind.Terminator:
                progress = (float)m_scoreValues.caughtMonsters /m_scoreValues.totalMonsters;
                break;
            case GameKind.Plates:
                progress = (float)m_scoreValues.pickedPlates /m_scoreValues.totalPlates;
                break;
            case GameKind.Figures:
                progress = (float)m_scoreValues.pickedFigures/m_scoreValues.totalFigures;
                break;
        }
        // Rounded to the nearest whole percent.
        return Mathf.RoundToInt(progress*100);
    }

    private ComboType CheckCombo(int targetsCollected, int ballsReturned, int ballsReturnedTotal, int hitSeries, Vector3 collectedLocalCenter)
    {
        // UpdatePlayerMoves starts from -1, so a chain of exactly chainLength balls with no series
        // earns 0 and gives no combo. Any positive result becomes shield moves and a smash effect.
        ComboType comboTypeRes = ComboType.None;
        // For example, chainLength 5 with 6 balls in a running series: -1 + 2 + 1 = 2 moves, which
        // triggers SuperSmash. Above 2 triggers MegaSmash.
        int multiplier = UpdatePlayerMoves(-1, ballsReturned, true);
        if (multiplier > 0)
        {
			// A running series makes the combo a Sequence; a first hit makes it Big.
			comboTypeRes = (hitSeries > 0) ? ComboType.Sequence : ComboType.Big;
            IncreasePlayerMoves(multiplier);
            FlyShield(multiplier, hitSeries > 0, collectedLocalCenter);
            // The smash effect grows with the bonus: more than 2 gives the mega effect, 2 the
            // super effect, and 1 the plain smash effect.
            if (multiplier > 2)
            {
                m_boardBalls.boardEffects.MegaSmashEffect();
            }
            else if (multiplier > 1)
            {
                m_boardBalls.boardEffects.SuperSmashEffect();
            }
            else
            {
                m_boardBalls.boardEffects.SmashEffect();
            }

            if (!m_isSmallChain)
            {
                UpdateStarScoreSystemFraction(multiplier);
            }
        }
        // Small-chain levels score every hit from the series length and extra balls, whether or
        // not a combo was earned.
        if (m_isSmallChain)
        {
	        UpdateStarScoreSystemSmallChainFraction(hitSeries, ballsReturnedTotal - m_boardData.parameters.chainLength);
        }
        return comboTypeRes;
    }

    public void ResetAddedScore()
    {
        // Lets callers clear the pending flying score before a new hit.
        m_addedScoreOnEffectiveHit = 0;
    }

    public void FlyAddedScore()
    {
        // Shows flying score only if this hit added any, moving from the board to the ruby score
        // display.
        if (m_addedScoreOnEffectiveHit > 0)
        {
            m_dfGameEvents.FlyScore(Camera.main.WorldToViewportPoint(m_board.transform.position), m_rubyScoreSystem.GetScoreViewportPosition(), m_addedScoreOnEffectiveHit);
            m_rubyScoreSystem.AddScoreEffect(WAIT_OPPONENT_WON_DURATION);
        }
    }

    private float GetScoreFractionForTime()
    {
        // Bonus for a quick follow-up hit, falling linearly to 0 at the time limit.
        float ret = 0;
        float pause = Time.time - m_lastEffectiveHitTime;
        // For example, a normal level paused 3 seconds gives (1 - 3 / 15) * 0.01 = 0.008;
        // small-chain levels use 10 seconds and 0.002.
        float maxTime = m_isSmallChain ? 10 : 15;
        if (pause < maxTime)
        {
            float bonusFactor = (m_isSmallChain ? 0.002f : 0.01f);
            float bonus = (1 - pause / maxTime) * bonusFactor;
            ret += bonus;
        }
        return ret;
    }

    private void UpdateStarScoreSystemFraction(int multiplier)
    {
        // A combo bonus of 2 moves gives 0.01 plus the quick-hit bonus. A new ruby plays the star
        // sound and saves rubies without a score.
        float fraction = 0.005f * multiplier;
        fraction += GetScoreFractionForTime();

        m_addedScoreOnEffectiveHit += m_rubyScoreSystem.AddFraction(fraction);
        if (m_rubyScoreSystem.isRubyAdded)
        {
            m_audioSound.Star();
            UpdateLevelsRubiesSystem(false);
        }
    }

    private void UpdateStarScoreSystemSmallChainFraction(int delta1, int delta2)
    {
        // At least 5 times the extra balls count, and never less than 1. With series 2 and 1 extra
        // ball: 0.002 * (2 + 5) = 0.014.
        float fraction = 0.002f * (delta1 + Mathf.Max(1, delta2 * 5));
        fraction += GetScoreFractionForTime();
        m_addedScoreOnEffectiveHit += m_rubyScoreSystem.AddFraction(fraction);
        if (m_rubyScoreSystem.isRubyAdded)
        {
            m_audioSound.Star();
            UpdateLevelsRubiesSystem(false);
        }
    }

    public void UpdateStarScoreSystem(int pickedItems)
    {
        // Items collected are scored together with the moves left. A ruby gained here is saved at
        // once, without a score.
        m_addedScoreOnEffectiveHit += m_rubyScoreSystem.Add(pickedItems, m_scoreValues.playerTotalMoves);
        if (m_rubyScoreSystem.isRubyAdded)
        {
            m_audioSound.Star();
            UpdateLevelsRubiesSystem(false);
        }
    }

    public void PickPlates(int count)
    {
        // Nothing happens for 0 or negative counts. Picked plates are added, the counter updates
        // after a delay, the plate avatar pulses, and rubies are scored.
        if (count > 0)
        {
            m_scoreValues.pickedPlates += count;
            SetPlates(m_scoreValues.totalPlates, m_scoreValues.pickedPlates, true);
            AnimateCollectPlate();
            UpdateStarScoreSystem(count);
            m_audioSound.CollectPlate();
        }
    }
    
    public void PickFigures(int count)
    {
        // Nothing happens for 0 or negative counts. Picked figures are added and scored, with a
        // delayed counter update.
        if (count > 0)
        {
            m_scoreValues.pickedFigures += count;
            SetFigures(m_scoreValues.totalFigures, m_scoreValues.pickedFigures, true);
            UpdateStarScoreSystem(count);
            m_audioSound.CollectFigure();
        }
    }

    public void EmitPlates()
    {
        // Emits only as many plates as are still uncollected.
        m_boardCells.EmitPlates(m_scoreValues.lastPlates);
    }

    public void ValidateNoMovables()
    {
        // Skipped when the level has finished or during the tutorial. A board with no free cell
        // ends the level. A board with free cells but no movable ball gives the opponent another
        // step.
        if (!m_gameFinished && !m_isTutorial)
        {
            bool noMovables = !m_boardBalls.HasMovables();
            bool noCellForBall = !m_boardBalls.IsCellForBallExists();
            // A full board takes priority over having no movable ball.
            if (noCellForBall)
            {
                OnGameFinished(); // no space and no monsters chain was removed
            }
            else if (noMovables)
            {
                m_state = GameState.OPPONENT_STEP; // player has no movable ball, let opponent do something - keep player balls in box
            }
        }
    }

    // called after "invisibility" and "no chain" inventory selection
    public void ValidateGameFinished()
    {
        // Checks the end conditions outside a hit, for items that change the board without forming
        // a chain. Each game kind uses the same condition as OnEffectiveHit.
        if (m_boardData.kind == GameKind.Terminator)
        {
            int remainedMonsters = m_boardBalls.GetTotalMonstersToCatch();
            SetMonsterCounters(m_scoreValues.totalMonsters, remainedMonsters, true);
            if (remainedMonsters == 0)
            {
                OnGameFinished();
            }
        }
        else if (m_boardData.kind == GameKind.Survival)
        {
            if (m_scoreValues.playerTotalMoves <= 0 || m_scoreValues.IsTargetsReached())
            {
                OnGameFinished();
            }
        }
        else if (m_boardData.kind == GameKind.Plates)
        {
            if (m_scoreValues.playerTotalMoves <= 0 || m_scoreValues.lastPlates <= 0)
            {
                OnGameFinished();
            }
        }
        else if (m_boardData.kind == GameKind.Figures)
        {
            if (m_scoreValues.playerTotalMoves <= 0 || m_scoreValues.lastFigures <= 0)
            {
                OnGameFinished();
            }
        }
    }

    public void AddPlayerHealth(int points)
    {
        // A zero amount is ignored; any other amount, including a negative one, goes to
        // IncreasePlayerMoves.
        if (points == 0)
        {
            return;
        }
        IncreasePlayerMoves(points);
    }

    // ACTION  remove monster
    public void DecreasePlayerScore(int ballsRemoved, int[] colorTypesRemoved)
    {
        // Removes collected units from the score, never below 0. Avatars whose target reopens
        // pulse again, and each affected counter plays a decrease animation.
        List<int> collectedAvatars = new List<int>();
        // The common score is reduced only when it is above 0. Slot 0 is its counter.
        if (ballsRemoved > 0 && m_scoreValues.playerCommonScore > 0)
        {
            bool hasLastTarget = m_scoreValues.lastCommonTarget > 0;
            m_scoreValues.playerCommonScore = Mathf.Max(0, m_scoreValues.playerCommonScore - ballsRemoved); // ignore attempt to remove not collected monster
            if (!hasLastTarget && m_scoreValues.lastCommonTarget > 0)
            {
                AnimateBallAvatar(0, true, false);
            }
            collectedAvatars.Add(0);
        }
        if (colorTypesRemoved != null)
        {
            // colorTypesRemoved may be null, in which case only the common score changes.
            for (int i = 0; i < m_scoreValues.playerScore.Length; i++)
            {
                if (m_scoreValues.playerScore[i] > 0 && colorTypesRemoved[i] > 0)
                {
                    bool hasLastTarget = m_scoreValues.GetLastTarget(i) > 0;
                    m_scoreValues.playerScore[i] = Mathf.Max(0, m_scoreValues.playerScore[i] - colorTypesRemoved[i]); // ignore attempt to remove not collected monster
                    if (!hasLastTarget && m_scoreValues.GetLastTarget(i) > 0)
                    {
                        AnimateBallAvatar(i + 1, true, false);
                    }
                    // Turns the avatar slot into the index of the visible counter by skipping
                    // colors with no target and the missing common target. With targets {0, 4, 2}
                    // and no common target, color 2 maps to counter 1.
                    int collectedAvaIndex = i + 1;
                    for (int j = i - 1; j >= 0; j--)
                    {
                        if (m_scoreValues.playerTargets[j] == 0)
                        {
                            collectedAvaIndex--;
                        }
                    }
                    // minus common target
                    if (m_scoreValues.playerCommonTarget == 0)
                    {
                        collectedAvaIndex--;
                    }
                    collectedAvatars.Add(collectedAvaIndex);
                }
            }
        }
        // The score display updates after the 1 second delay, then each affected counter animates.
        SetPlayerScore(m_scoreValues.playerCommonScore, m_scoreValues.playerScore, true);
        foreach (int index in collectedAvatars)
        {
            m_dfGameEvents.AnimateDecreaseCounter(index);
        }
    }

    // ACTION  collect monster
    public void IncreasePlayerScore(int ballsCollected, int[] colorTypesCollected)
    {
        // Adds collected units up to each target. An avatar whose target completes switches from
        // pulsing to showing its flag, and each credited avatar plays its collect effect.
        bool hasCommonTarget = false;
        if (ballsCollected > 0 && m_scoreValues.lastCommonTarget > 0)
        {
            hasCommonTarget = true;
        }
        if (hasCommonTarget)
        {
            // Capped at the target, so collecting 5 with 8 of 10 gives 10.
            m_scoreValues.playerCommonScore = Mathf.Min(m_scoreValues.playerCommonScore + ballsCollected, m_scoreValues.playerCommonTarget);
            if (m_scoreValues.lastCommonTarget <= 0)
            {
                AnimateBallAvatar(0, false, true); // ball complete to flash
            }
            AnimateCollectBallAvatar(0);
        }
        // colorTypesCollected must have an entry for each player target.
        for (int i = 0; i < m_scoreValues.playerTargets.Length; i++)
        {
            bool hasThisTarget = false;
            if (m_scoreValues.GetLastTarget(i) > 0 && colorTypesCollected[i] > 0)
            {
                hasThisTarget = true;
            }

            if (hasThisTarget)
            {
                m_scoreValues.playerScore[i] = Mathf.Min(m_scoreValues.playerScore[i] + colorTypesCollected[i], m_scoreValues.playerTargets[i]);
                if (m_scoreValues.GetLastTarget(i) <= 0)
                {
                    AnimateBallAvatar(i + 1, false, true); // ball complete to flash
                }
                AnimateCollectBallAvatar(i + 1);
            }
        }

        SetPlayerScore(m_scoreValues.playerCommonScore, m_scoreValues.playerScore, true);
    }

    private void DecreasePlayerMoves()
    {
        // Only small-chain levels with no running series charge a move here. Other levels charge
        // for missed moves in OnDummyHit.
        if (m_isSmallChain && m_countHitSeries == 0)
        {
            int moves = -1; // after move - not valid
            if (moves < 0)
            {
                // The shield is the part of total moves above attempts. Its sound plays when this
                // move makes the two equal.
                bool discount = m_scoreValues.playerTotalMoves > m_scoreValues.playerAttempts;
                IncreasePlayerMoves(moves);
                if (discount && m_scoreValues.playerTotalMoves == m_scoreValues.playerAttempts)
                {
                    m_audioSound.ShieldDisappear();
                }
            }
        }
    }

    public void IncreasePlayerMoves(int moves)
    {
        // Changes the moves through ScoreValues and refreshes both counters on screen.
        m_scoreValues.IncreaseMoves(moves);
        SetPlayerMoves(m_scoreValues.playerTotalMoves, m_scoreValues.playerAttempts);
    }

    public void OnDummyHit()
    {
        m_lastEffectiveHitTime = 0; // save of rounding
        bool needNoLineSound = true;
        bool needShieldDisappear = false;
        // Keeps the old series to decide whether a miss is charged, then ends the series and hides
        // the combo indicator.
        int countHitSeries = m_countHitSeries;
        m_countHitSeries = 0;
        m_dfGameEvents.ShowFutureCombo(false); // hide bonus

        // Normal levels charge every miss. Small-chain levels charge a miss only when it breaks a
        // series, because the move itself was already charged in DecreasePlayerMoves. The result
        // is shown as flying text "-1".
        if (!m_isSmallChain || countHitSeries > 0)
        {
            // Without an effective hit, UpdatePlayerMoves returns the starting -1 unchanged.
            int moves = UpdatePlayerMoves(-1, 0, false);
            if (moves != 0)
            {
                FlyText((moves > 0 ? "+" : string.Empty) + moves, true, moves > 0);
                // The shield-gone sound plays only if this move used up the last shield.
                bool lastShield = m_scoreValues.playerShield > 0;
                IncreasePlayerMoves(moves);
                needShieldDisappear = lastShield && m_scoreValues.playerShield == 0;
            }
        }
        // With no moves left the level ends, and the no-line sound is skipped.
        if (m_scoreValues.playerTotalMoves <= 0)
        {
            needNoLineSound = false; // to avoid noise from other sounds
            OnGameFinished();
        }
        if (needNoLineSound)
        {
            m_audioSound.NoLine();
        }
        if (needShieldDisappear)
        {
            m_audioSound.ShieldDisappear();
        }
    }

    public void UseSelectedInventory()
    {
        // The item's type is read before the selection is cleared. Use is counted and logged only
        // for types whose numeric value is above 0.
        InventoryItem item = Inventory.instance.selectedItem;
        int itemType = item == null ? 0 : ((int)item.type); // 0 - default value, 1-11 - type values
        Inventory.instance.selectedItem.UseOne();
        Inventory.instance.ClearSelection();
        Inventory.instance.Save();
        // The used type is passed to analytics as the inventory number.
        if (itemType > 0)
        {
            CommonSpace.instance.usedInventories++;
            BackOffice(GameState.USE_INVENTORY, itemType);
        }
    }

    public void FlyShield(int number, bool showChain, Vector3 collectedLocalCenter)
    {
  		// The shield starts at the chain's world position, board position plus local center,
  		// converted to viewport space.
  		Vector3 viewPosition = Camera.main.WorldToViewportPoint(m_board.transform.position + collectedLocalCenter);
        m_dfGameEvents.FlyShield(viewPosition, number, showChain);
        ShowShieldEffect();
    }

    public void ShowShieldEffect()
    {
        // The effect is placed at the shield display and removed after 2 seconds.
        if (shieldEffectPrefab != null)
        {
            Vector3 vPos = m_dfGameEvents.GetViewportPosFor(GameInfoElement.GUIShield);
            Vector3 wPos = Camera.main.ViewportToWorldPoint(vPos);
            GameObject effect = Instantiate(shieldEffectPrefab, wPos, shieldEffectPrefab.transform.rotation) as GameObject;
            Helper.SetGameEffectLayer(effect);
            effect.transform.parent = transform.parent;
            Destroy(effect, 2.0f);
        }
    }

    // Flying text
	public void FlyText(string text, bool toPlayer, bool isGood)
	{
        // Good news is shown dark blue and bad news red.
        FlyText(flyingTextPrefab, text, toPlayer, isGood ? new Color(0.0f, 0.0f, 0.5f) :  new Color(0.8f, 0.0f, 0.0f));
	}

    public void FlyText(GUIText prefab, string text, bool toPlayer, Color? color)
    {
        // Starts at the board's viewport position and moves toward a top corner, fading over 1.3
        // seconds. The object is destroyed after 2 seconds.
        if (prefab == null)
        {
            return;
        }
        GUIText txt = Instantiate(prefab) as GUIText;
        Helper.SetGameEffectLayer(txt.gameObject);
        // Font size is scaled by the screen factor.
        txt.fontSize = (int)(txt.fontSize * ScreenSettings.instance.factor);
        Vector3 boardScreenPos = Camera.main.WorldToViewportPoint(m_board.transform.position);
        boardScreenPos.z = txt.transform.position.z;
        txt.transform.position = boardScreenPos;
        txt.text = text;
        // Without an explicit color, text going to the player is red and other text dark blue.
        txt.color = !color.HasValue ? (toPlayer ? new Color(0.8f, 0.0f, 0.0f) : new Color(0.0f, 0.0f, 0.5f)) : color.Value;
        Vector3 guiPoint = GetGUIPoint(toPlayer, boardScreenPos.z);
        // Only the alpha changes during the fade; the other color channels are kept.
        LeanTween.value(txt.gameObject, UpdateGUITextAlpha, 1.0f, 0.0f, 1.3f).setOnUpdateParam(txt);
        LeanTween.move(txt.gameObject, guiPoint, 1.5f);
        Destroy(txt.gameObject, 2.0f);
    }

	private void UpdateGUITextAlpha(float value, object obj)
	{
		// Objects that are not GUIText are ignored.
		GUIText txt = obj as GUIText;
		if (txt != null) {
			Color c = txt.color;
			txt.color = new Color(c.r, c.g, c.b, value);
		}
	}

	private void UpdateGUITextFontSize(float value, object obj)
	{
		// Sets the font size from a tween value; objects that are not GUIText are ignored.
		GUIText txt = obj as GUIText;
		if (txt != null) {
			txt.fontSize = (int)value;
		}
	}

    public void ShowSoul(BallModel bm, bool showMinusOne)
    {
    	// Artefacts get no soul. Other balls release a soul tinted by their color, which rises 6
    	// units and grows for 3 seconds.
    	if (avatarDwellerSoulPrefab != null && !(bm is ArtefactModel))
        {
            CellView cv = m_boardCells.GetCell(bm.row,bm.col);
            Vector3 position = cv.transform.position;
            position.z -= 4;
            GameObject sole = Instantiate(avatarDwellerSoulPrefab, position, Quaternion.identity) as GameObject;
            Color c = BallColors.ColorByType(bm.colorType);
            float startAlpha = 0.85f;
            c.a = startAlpha;
            sole.renderer.material.color = BallColors.ColorByType(bm.colorType);

            // The first child is the minus-one mark, hidden when not requested.
            if (!showMinusOne)
            {
                sole.transform.GetChild(0).renderer.enabled = false;
            }
            Helper.SetGameEffectLayer(sole);
            float time = 3.0f;
            Destroy(sole, time);
			sole.transform.parent = cv.transform.parent;
            // The alpha of the soul and of its child both fade from 0.85 to 0 over the same 3
            // seconds.
            LeanTween.moveLocalY(sole, position.y + 6, time);
			LeanTween.scale(sole, Vector3.one * 6, time);
            LeanTween.value(sole, delegate(float v, object o)
            {
				Color sc = sole.renderer.material.color;
				sc.a = v;
                sole.renderer.material.color = sc;
                sc = sole.transform.GetChild(0).renderer.material.color;
                sc.a = v;
                sole.transform.GetChild(0).renderer.material.color = sc;
            }, startAlpha, 0.0f, time).setEase(LeanTweenType.easeInOutExpo);
        }
    }

    public Vector3 GetGUIPoint(bool isPlayer, float z)
    {
        // Viewport targets: the top-left corner for the player and the top-right corner otherwise.
        Vector3 guiPoint = new Vector3(isPlayer ? 0.1f : 0.9f, 0.9f, z);
        return guiPoint;
    }

    private void AnimateAttack(bool toMonster, int multiplier)
    {
    }

    private int UpdatePlayerMoves(int moves, int ballsReturned, bool isEffectiveHit)
    {
        // Only effective hits add a bonus to the starting value. Small-chain levels add max(1,
        // balls - chainLength + 1). Normal levels add the same and 1 more during a series.
        if (isEffectiveHit)
        {
           	if (m_isSmallChain)
            {
    	        // With chainLength 3 and 3 balls: -1 + 1 = 0, so a minimum chain in a small-chain
    	        // level gives no bonus.
    	        moves += Mathf.Max(1, ballsReturned - m_boardData.parameters.chainLength + 1);
            }
            else
            {
                // need positive value to show animation
                moves += Mathf.Max(1, ballsReturned - m_boardData.parameters.chainLength + 1); // out of effectiveHit move is -1, so we cant use GetReturnedMoves to recalc
                // m_countHitSeries is read before OnEffectiveHit increases it, so only a second or
                // later hit gets this extra move.
                moves += (m_countHitSeries > 0 ? 1 : 0); // 1 for hit series 1
            }
       }
        return moves;
    }

    private bool IsPlayerWon()
    {
        // The win condition depends on the game kind: all targets reached, no monsters left, or no
        // plates or figures left.
        bool won = false;
        if (m_boardData.kind == GameKind.Survival)
        {
            won = m_scoreValues.IsTargetsReached();
        }
        else if (m_boardData.kind == GameKind.Terminator)
        {
            won = m_boardBalls.GetTotalMonstersToCatch() == 0;
        }
        else if (m_boardData.kind == GameKind.Plates)
        {
            won = m_scoreValues.lastPlates <= 0;
        }
        else if (m_boardData.kind == GameKind.Figures)
        {
            won = m_scoreValues.lastFigures <= 0;
        }
        return won;
    }

    private void OnGameFinished()
    {
        // The win flag is stored even during the tutorial.
        bool won = IsPlayerWon();
        SetPlayerWon(won);
        // In the tutorial the script continues with the opponent instead of ending the level.
        if (m_isTutorial)
        {
            // wait while singal ball returnes after last hit
            m_state = GameState.TUTOR_OPPONENT_STEP;
        }
        else
        {
            SetGameFinished(true);
            if (won)
            {
                m_state = GameState.REQUEST_PLAYER_WON;
            }
            else
            {
                m_state = GameState.REQUEST_PLAYER_LOOSE;
                // A loss with moves left is caused by a full board; otherwise the moves ran out.
                if(m_scoreValues.playerTotalMoves > 0)
                    m_looseReason = LooseReason.NoSpace;
                else
                    m_looseReason = LooseReason.NoMoves;
            }
        }
    }

    public void OnDeselectInventory(InventoryType type)
    {
        // Deselecting Invisibility removes its modifier from the balls. A deselect during an
        // inventory move returns to the player's turn.
        if (type == InventoryType.Invisibility)
        {
            m_boardBalls.ClearBallModifier(Inventory.instance.Get(type).ballModifier);
        }
        if (m_state == GameState.INVENTORY_MOVING)
        {
            m_state = GameState.PLAYER_IDLE_START; // for hint
        }
    }

    public void OnSelectInventory(InventoryType? oldType, InventoryType type)
    {
        // Switching away from Invisibility to another type also removes its modifier.
        if (oldType == InventoryType.Invisibility && oldType != null && type != InventoryType.Invisibility)
        {
            m_boardBalls.ClearBallModifier(Inventory.instance.Get(InventoryType.Invisibility).ballModifier);
        }
        // The tutorial's inventory prompt moves on when any item is picked.
        if (m_state == GameState.TUTOR_PLAYER_SELECT_INVENTORY)
        {
            m_state = GameState.TUTOR_PLAYER_INVENTORY_SELECTED;
        }
        m_audioSound.SelectInventory();
        HideHint();
    }

    public void OnCellClick()
    {
        HideHint();
        HideSubInventory();
    }

    public void HideSubInventory()
    {
        m_dfGameEvents.HideSubInventory();
    }

    public void InstantWin()
    {
        // Unavailable in the player version, and does nothing once the level has finished.
        if (Settings.isPlayerVersion || m_gameFinished)
        {
            return;
        }
        if (m_isTutorial)
        {
            m_boardCells.ShowTutorSourceTargetDrag(false);
            m_boardCells.ShowTutorTargetCircles(false);
        }
        InitAvatarWizard(false);
        m_dfGameEvents.HideTutorialText();
        SetGameFinished(true);
        SetPlayerWon(true);
        // A move already made returns the temporary life with a life, as a real win does.
        if (m_playerMadeMove)
        {
            m_playerMadeMove = false;
            ReturnLifeLimit(true);
        }
        Save();
        Backup.instance.Commit();
        // Leaves tutorial mode so Update runs the regular SHOW_WIN case.
        m_isTutorial = false;
        m_state = GameState.SHOW_WIN;
    }

    // fireworks
    void Fireworks(bool show)
    {
        // Toggles the board's fx_fireworks child and sets m_fireworks to true. Showing also plays
        // the shuffle effect.
        GameObject fw = m_board.transform.FindChild("fx_fireworks").gameObject;
        if (fw != null)
        {
            m_fireworks = true;
            Helper.SetGameEffectLayer(fw);
            fw.SetActive(show);
        }
        
        if (show)
        {
            m_boardBalls.boardEffects.ShowShuffleEffect();
        }
    }

    void ShowFireworks()
    {
        Fireworks(true);
    }

    public void StopFireworks()
    {
        // The flag is cleared before the child is hidden.
        m_fireworks = false; // stop generation of fireworks
        Fireworks(false);
    }

    IEnumerator MakeFireworks()
    {
        // Spawns fireworks at random points in the upper part of the view, 0.3 seconds apart,
        // until the flag drops. Because the counter is increased before the test, the 11th
        // firework stops the loop.
        int counter = 0;

        while (m_fireworks)
        {
            //http://answers.unity3d.com/questions/380309/need-help-making-fireworks-come-up-from-the-ground-1.html
            float h = Camera.main.orthographicSize;
            float w = h * Camera.main.aspect * 0.8f;
            float x = UnityEngine.Random.Range(-w, w);
            float y = UnityEngine.Random.Range(h * 0.4f, h * 0.9f);
            GameObject fw = Instantiate(fireworkPrefab) as GameObject;
            fw.transform.parent = transform; // ParticlesTag
            fw.transform.position = new Vector3(x, y, 0);
			Helper.SetGameEffectLayer(fw);
            if (++counter > 10)
            {
                m_fireworks = false; // stop generation of fireworks
                break;
            }
            yield return new WaitForSeconds(0.3f);
        }
    }

    public void ShowPopupAvatars(bool show)
    {
        // Shows or hides the avatars popup.
        if (show)
        {
            m_dfGameEvents.ShowAvatars();
        }
        else
        {
            m_dfGameEvents.HideAvatars();
        }
    }

    public void ShowHelp(string help)
    {
        m_dfGameEvents.ShowHelp(help);
    }

    public void ShowMapOrLevelsMenu()
    {
        // Map games release the temporary life without granting one, clear a finished board, and
        // open the map. Single levels open the level menu.
        if (m_isMapGame)
        {
            ReturnLifeLimit(false);
            if (m_gameFinished)
            {
                m_state = GameState.CLEAR;
            }
            MenuController.instance.ShowMap();
        }
        else
        {
            MenuController.instance.ShowLevelMenu();
        }
    }


    // Tutorial

    public void ShowTutorialInfoElement(GameInfoElement element)
    {
        // Highlights the element the tutorial step points at and shows a continue button. If there
        // is nothing to highlight, the player's step starts at once.
        bool has_element = false;
        switch (element)
        {
            case GameInfoElement.GUIShield:
            case GameInfoElement.GUIMoves:
            case GameInfoElement.GUITarget:
                has_element = true;
                float size = 0.0f;
                Vector2 vFocusPos;
                // The target highlight centers above the first stone, so the stones must exist.
                // Other GUI values use the DFGameEvents position.
                if (element == GameInfoElement.GUITarget)
                {
                    size = 272;
                    vFocusPos = m_avatarStones[0].transform.position;
                    vFocusPos.y += 0.8f; // Hack
                    vFocusPos = Camera.main.WorldToViewportPoint(vFocusPos);
                }
                else
                {
                    size = 160; // 2 * 64 (size of font) + room for scaleup
                    vFocusPos = m_dfGameEvents.GetViewportPosFor(element);
                }
                m_dfGameEvents.highlightMask.HighlightViewportPositionSize(vFocusPos, Vector2.one * size);
                m_dfGameEvents.highlightMask.Animate(true);
                m_dfGameEvents.highlightMask.Show();
                break;
            // Score and progress use the ruby display's x with a fixed y of 0.03.
            case GameInfoElement.Score:
                has_element = true;
                Vector2 v = m_rubyScoreSystem.GetScoreViewportPosition();
                v.y = 0.03f;
                Vector2 vSize = new Vector2(200, 120);
                m_dfGameEvents.highlightMask.HighlightViewportPositionSize(v, vSize);
                m_dfGameEvents.highlightMask.Animate(true);
                m_dfGameEvents.highlightMask.Show();
                break;
            case GameInfoElement.Progress:
                has_element = true;
                Vector2 v1 = m_rubyScoreSystem.GetProgressViewportPosition();
                v1.y = 0.03f;
                Vector2 v1Size = new Vector2(280, 120);
                m_dfGameEvents.highlightMask.HighlightViewportPositionSize(v1, v1Size);
                m_dfGameEvents.highlightMask.Animate(true);
                m_dfGameEvents.highlightMask.Show();
                break;
            case GameInfoElement.AllInventory:
                has_element = true;
                Vector2 dfmenuScreenSize = MenuController.instance.dfGame.GUIManager.GetScreenSize();
                Vector2 vSize2 = new Vector2(dfmenuScreenSize.x * 2.0f, 240); // >> 140(button center) + 36(1/4 1st button)
                Vector2 v2 = m_dfGameEvents.GetViewportPosFor(element);
                m_dfGameEvents.highlightMask.HighlightViewportPositionSize(v2, vSize2);
                m_dfGameEvents.highlightMask.Animate(true);
                m_dfGameEvents.highlightMask.Show();
                break;
            default:
                CellView cv = m_boardCells.GetGameInfoCell(element);
                if (cv != null)
                {
                    has_element = true;
                    Vector2 vCell = (Vector2)cv.GetViewportPosFor(element);
                    m_dfGameEvents.highlightMask.HighlightViewportPositionSize(vCell, Vector2.one * 160); // 2 * 64 (size of font) + room for scaleup
                    m_dfGameEvents.highlightMask.Animate(true);
                    m_dfGameEvents.highlightMask.Show();
                }
                break;
        }
        // Only a found element waits for the continue button. Otherwise the step moves straight to
        // TUTOR_PLAYER_STEP.
        if (has_element)
        {
            m_dfGameEvents.ShowButtonContinue(true);
        }
        else
        {
            m_state = GameState.TUTOR_PLAYER_STEP;
        }
    }

    public void ShowHighlightBoosters(bool show)
    {
        // Uses the same highlight rectangle as the AllInventory tutorial element.
        if (show)
        {
            Vector2 dfmenuScreenSize = MenuController.instance.dfGame.GUIManager.GetScreenSize();
            Vector2 vSize2 = new Vector2(dfmenuScreenSize.x * 2.0f, 240); // >> 140(button center) + 36(1/4 1st button)
            Vector2 v2 = m_dfGameEvents.GetViewportPosFor(GameInfoElement.AllInventory);
            m_dfGameEvents.highlightMask.HighlightViewportPositionSize(v2, vSize2);
            m_dfGameEvents.highlightMask.Animate(true);
            m_dfGameEvents.highlightMask.Show();
        }
        else
        {
            m_dfGameEvents.highlightMask.Hide();
        }
    }

    public void RestartBoard()
    {
        // The stored game is deleted first, so the restart does not resume it. Map games reload
        // through StartMapBoard; single levels restart through START.
        DeleteSavedGame();
        if (m_isMapGame)
        {
            StartMapBoard(m_levelNum);
        }
        else
        {
            m_state = GameState.START;
        }
    }

    public void RestartCurrentBoard()
    {
		// Restarts the loaded board through START without reloading the map level.
		DeleteSavedGame();
		m_state = GameState.START;
    }

    public void StartNextBoard()
    {
        // Map games load the next level number; single levels let the menu data choose the next
        // board.
        if (m_isMapGame)
        {
            StartMapBoard(m_levelNum + 1);
        }
        else
        {
            Settings.instance.GetMenuData().StartNextBoard();
            m_state = GameState.START;
        }
    }

    private void StartMapBoard(int levelNum)
    {

        // Loads a map level into the game data and starts it. A level that fails to load is marked
        // passed and the next one is tried. With no lives and no tutorial the map is shown
        // instead, and past the last level the ending is shown.
        MapModel mm = CommonSpace.instance.mapModel;
        mm.ValidateCurrentBoard();

        GameType type;
        GameKind kind;

        // Lost levels and reopened current levels play the second level name when one exists.
        // Otherwise the first name is used.
        int currentLevelNum = mm.GetCurrentLevelNum();
        bool isCurrentLevel = levelNum == currentLevelNum;
        bool isLostLevel = levelNum < currentLevelNum;
        bool isReopenLevel = isCurrentLevel && Backup.instance.currLostLevelNum == levelNum;

        // A missing name list becomes a single null name, which ParseLevelFullName turns into the
        // no-more-levels branch when it returns null.
        IList<string> levelNames = mm.GetAllLevelFullNames(levelNum) ?? new string[] { null };
        int levelNameIndex = 0;

        if (levelNames.Count > 1)
        {
            if (isReopenLevel || isLostLevel)
            {
                levelNameIndex = 1;
            }
        }
        string levelName = levelNames[levelNameIndex];


        string fileName = MapModel.ParseLevelFullName(levelName, out type, out kind);
        if (fileName != null)
        {
            // Tutorial levels start even with no lives left.
            bool hasLife = CommonSpace.instance.livesSystem.lives > 0;
            if (hasLife || mm.HasTutorial(levelName))
            {
                // Editor mode loads board files, and normal play loads board assets.
                BoardDataFile df = mm.isEditorMode ? 
						new BoardDataFile(type, kind) :
						new BoardDataAsset(type, kind);
                // A loaded board is stored in the map game data and started through START.
                if (df.LoadBoardData(fileName))
                {
                    GameData gd = Settings.instance.GetGameData(true);
                    gd.levelNum = levelNum;
                    gd.StartBoard(df, df.boardData, null);
                    m_state = GameState.START;
                }
                else
                {
                    // Marks the failed level as passed, keeping the highest level recorded, so the
                    // map can move past it.
                    if (mm.isEditorMode)
                    {
                        if (Backup.instance.passedEditLevel < levelNum)
                        {
                            Backup.instance.passedEditLevel = levelNum; // next non paased level is opened
                        }
                    }
                    else
                    {
                        // open next not finished - editor print first on finished level
                        if (Backup.instance.passedLevel < levelNum)
                        {
                            Backup.instance.passedLevel = levelNum; // next non paased level is opened
                        }
                    }
                    // The current board is validated again before the recursive call tries
                    // levelNum + 1.
                    mm.ValidateCurrentBoard();
                    // start next
                    StartMapBoard(levelNum + 1);
                }
            }
            else
            {
                // no more moves - go to the map
                MenuController.instance.ShowMap();
            }
        }
        else
        {
            // no more levels - go to the map
            MenuController.instance.ShowMap();
            MenuController.instance.dfMapMenu.GetComponent<DFMapEvents>().ShowEnding();
        }
    }

    // saved game - featute for free version only TRUE
    public void Save()
    {
        // A finished game removes its save; a running game stores its dictionary in the backup for
        // the current game data.
        if (m_gameFinished)
        {
            DeleteSavedGame();
        }
        else
        {
            Backup.instance.SaveGame(Settings.instance.GetGameData(m_isMapGame), ToPersistentData());
        }
    }

    public void DeleteSavedGame()
    {
        // The deletion is committed at once.
        Backup.instance.DeleteSavedGame(Settings.instance.GetGameData(m_isMapGame));
        Backup.instance.Commit();
    }

    public PersistentData ToPersistentData()
    {
        if (m_boardData != null)
        {
            // Builds the dictionary that FromSavedGameData reads. The keys are shared with that
            // method, and only the counters for this kind are written.
            IDictionary<string, object> dic = new Dictionary<string, object>();

            // Group 2 when the game data allows editing, otherwise 1.
            dic["group"] = (Settings.instance.GetGameData(m_isMapGame).allowEdit) ? 2 : 1;
            dic["cells"] = m_boardCells.ToDict();
            dic["balls"] = m_boardBalls.ToDict();
            dic["name"] = m_boardData.name;
            dic["type"] = m_boardData.type.ToString();
            dic["kind"] = m_boardData.kind.ToString();
            dic["p"] = m_scoreValues.playerTotalMoves;
            dic["pa"] = m_scoreValues.playerAttempts;
            // Survival saves per-color scores as a list and the common score. Plates and Figures
            // save their picked counts, and Figures also saves the current figure key when there
            // is one.
            if (m_boardData.kind == GameKind.Survival)
            {
                dic["s"] = PlayerScoreToSavedData();
                dic["cs"] = m_scoreValues.playerCommonScore;
            }
            else if (m_boardData.kind == GameKind.Plates)
            {
                dic["pp"] = m_scoreValues.pickedPlates;
            }
            else if (m_boardData.kind == GameKind.Figures)
            {
                dic["pf"] = m_scoreValues.pickedFigures;
                if (m_figureMatrix != null)
                {
                    dic["fm"] = m_figureMatrix.key;
                }
            }
            // The hit series and the ruby state are saved for every game kind.
            dic["hits"] = m_countHitSeries;
            dic["stars"] = m_rubyScoreSystem.ToDict();
            return new PersistentData(dic);
        }
        return null;
    }

    public bool FromSavedGameData()
    {
        // The saved data is cleared right after reading, so it is restored at most once per
        // loading of a level.
        PersistentData pd = Settings.instance.GetGameData(m_isMapGame).persistentData;
        Settings.instance.GetGameData(m_isMapGame).persistentData = null; // only once on loading level
        // Restores each key only if present. Any exception is logged and the method returns false,
        // so InitGame starts a new game, although fields already set before the exception keep
        // their values.
        if (pd != null && m_boardData != null)
        {
            try
            {
                IDictionary<string, object> dic = pd.dict;

                // Saved values are converted with Helper.ToInt.
                if (dic.ContainsKey("p"))
                {
                    m_scoreValues.playerTotalMoves = Helper.ToInt(dic["p"]);
                }
                if (dic.ContainsKey("pa"))
                {
                    m_scoreValues.playerAttempts = Helper.ToInt(dic["pa"]);
                }
                if (dic.ContainsKey("pp"))
                {
                    m_scoreValues.pickedPlates = Helper.ToInt(dic["pp"]);
                }
                if (dic.ContainsKey("pf"))
                {
                    m_scoreValues.pickedFigures = Helper.ToInt(dic["pf"]);
                }
                if (dic.ContainsKey("fm"))
                {
                    Figures factory = new Figures();
                    m_figureMatrix = factory.GetFMatrix(dic["fm"].ToString());
                }
                if (dic.ContainsKey("s"))
                {
                    PlayerScoreFromSavedData((IList<object>)dic["s"]);
                }
                if (dic.ContainsKey("cs"))
                {
                    m_scoreValues.playerCommonScore = Helper.ToInt(dic["cs"]);
                }
                if (dic.ContainsKey("hits"))
                {
                    m_countHitSeries = Helper.ToInt(dic["hits"]);
                }
                // Cells are restored before balls, and the ruby state last.
                if (dic.ContainsKey("cells"))
                {
                    m_boardCells.FromDict((IDictionary<string, object>)dic["cells"]);
                }
                if (dic.ContainsKey("balls"))
                {
                    m_boardBalls.FromDict((IDictionary<string, object>)dic["balls"]);
                }
                if (dic.ContainsKey("stars"))
                {
                    m_rubyScoreSystem.FromDict((IDictionary<string, object>)dic["stars"]);
                }
                return true;
            }
            catch (Exception e)
            {
                // The exception is logged and the method falls through to return false.
                Debug.LogException(e);
            }
        }
        return false;
    }

    // player score
    private void PlayerScoreFromSavedData(IList<object> lst)
    {
        // Resets the scores first. Entries missing from a shorter list stay at their reset values,
        // and extra list entries are ignored.
        m_scoreValues.InitPlayerScore(true);
        for (int i = 0; i < m_scoreValues.playerScore.Length; i++)
        {
            if (i < lst.Count)
            {
                m_scoreValues.playerScore[i] = Helper.ToInt(lst[i]);
            }
        }
    }

    private List<object> PlayerScoreToSavedData()
    {
        // Copies the scores into a boxed list for the saved dictionary.
        List<object> lst = new List<object>(m_scoreValues.playerScore.Length);
        foreach (int v in m_scoreValues.playerScore)
        {
            lst.Add(v);
        }
        return lst;
    }

    public InventoryType GetRandomRubyBonus()
    {
        // Picks a random unlocked item type for this level, or from level 0's list if this level
        // unlocks none. Reducer is removed for small-chain levels and outside the game screen.
        // Hammer is returned when nothing is left.
        HashSet<InventoryType> hiddenSet = Inventory.instance.GetHiddenInventoryTypesSet();

        // A copy is made so removals do not change the inventory's own list.
        List<InventoryType> whiteList = new List<InventoryType>(Inventory.instance.GetUnlockedTypes(m_levelNum));
        if (whiteList.Count == 0)
        {
            whiteList = new List<InventoryType>(Inventory.instance.GetUnlockedTypes(0));
        }

        // Off the game screen Reducer is always removed; on it, only small-chain levels remove it.
        if (MenuController.instance.isGameScreen)
        {
            if (m_isSmallChain)
            {
                whiteList.Remove(InventoryType.Reducer);
            }
        }
        else
        {
            whiteList.Remove(InventoryType.Reducer);
        }

        // Random.Range with int bounds excludes the maximum, so each remaining type has the same
        // chance.
        if (whiteList.Count > 0)
        {
            int rnd = UnityEngine.Random.Range(0, whiteList.Count);
            int i = 0;
            foreach (InventoryType invType in whiteList)
            {
                if (i == rnd)
                {
                    return invType;
                }
                i++;
            }
        }
        // The fallback when the filtered list is empty.
        return InventoryType.Hammer;
    }

    public InventoryType GetRandomGiftInventory()
	{
		// Gifts use the same choice as the ruby bonus.
		return GetRandomRubyBonus();
	}

    //New approach - only white inventory
    public void AddInventory(IList<BallModel> producers)
    {
        // An empty list does nothing. Producers are walked from last to first, and each is given a
        // random chest item; producers for which no item is drawn are skipped.
        if (producers.Count == 0)
        {
            return;
        }
        // i counts down from producers.Count, so producers[i - 1] goes from the last index to 0.
        for (int i = producers.Count; i > 0; i--)
        {
            InventoryType? type = GetRandomInventoryType();
            // A null type means no chest item was drawn for this producer.
            if (type != null)
            {
                m_boardBalls.MoveInventoryToShop(producers[i - 1], type.Value);
            }
        }
    }

    private InventoryType? GetRandomInventoryType()
    {
        // Draws one item type from the level's chest probabilities by walking their cumulative
        // sums. Parameters with a probability of 0 or less are left out.
        BoardDataParams dp = m_boardData.parameters;
        float fSum = 0;
        IList<InventoryProbability> fCum = new List<InventoryProbability>();
        foreach (string key in dp.chestKeys)
        {
            BoardParam param = dp.GetParam(key);
            // For example, A 20 and B 30 give cumulative values 20 and 50; a draw of 35 picks B.
            if (param.chestProbability > 0)
            {
                fSum += param.chestProbability;
                //Cumulative probability from 0 to 100%
                fCum.Add(new InventoryProbability(fSum, param.inventoryType));
            }
        }
        // The default entry has no type, so the method returns null when no parameter has a
        // positive probability.
        InventoryProbability invProb = new InventoryProbability(0, null);
        // The float Random.Range includes both ends, so a draw equal to fSum still matches the
        // last entry.
        float rand = UnityEngine.Random.Range(0, fSum);
        foreach (InventoryProbability p in fCum)
        {
            if (rand <= p.probability)
            {
                invProb = p;
                break;
            }
        }
        InventoryType? invType = invProb.type;
        // Brush1 stands for any brush color. A random color replaces it below.
        if (invType == InventoryType.Brush1 && invType != null)
        {
            // Int Random.Range excludes numColors, so with 5 colors the brush becomes Brush1 to
            // Brush4.
            int randColor = UnityEngine.Random.Range(1, dp.numColors);
            switch (randColor)
            {
            case 1:invType = InventoryType.Brush1;break;
            case 2:invType = InventoryType.Brush2;break;
            case 3:invType = InventoryType.Brush3;break;
            case 4:invType = InventoryType.Brush4;break;
            case 5:invType = InventoryType.Brush5;break;
            case 6:invType = InventoryType.Brush6;break;
            case 7:invType = InventoryType.Brush7;break;
            case 8:invType = InventoryType.Brush8;break;
            }
        }
        return invType;
    }
}
