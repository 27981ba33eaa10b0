/// <summary>
/// Game state machine; main game states first, then tutorial states, then buy and use states.
/// </summary>
public enum GameState
{
    /// <summary>
    /// Values follow declaration order, so stored numeric values move if states are inserted.
    /// </summary>
    START, // game just started
    INTRO, // start init decorations
    INTRO_IDLE, // have been initialized (first click from player)
    AVATARS, // start init player and opponent avatars (second click from player)
    AVATARS_IDLE, // have been initialized and say to player something
    GAME_INFO_PLAYER_IDLE, // game info should be init (third click)
    GAME_INFO_GAME_IDLE, // game info has been initialized, playing first level
    OPPONENT_FIRST_STEP, // make first step for opponent
    OPPONENT_STEP, // ai finds move for opponent
    OPPONENT_MOVING, // move is done, probably need to reinit screen
    OPPONENT_MOVED, // screen has been updated
    VALIDATE_OPPONENT_STEP, // validate opponent step
    UPDATE_PLAYER_STATE_WITHOUT_STEP, // update player state without moving opponent 
    PLAYER_IDLE_START, // start to find for the player what it can do (find available cells)
    PLAYER_IDLE, // wait player tap on the one ball on board
    PLAYER_SELECT_SOURCE, // player select what ball to move
    PLAYER_STEP, // player select where to move
    MOVING, // ball moving has been started
    MOVED, // ball moving has been finished 
    VALIDATE_PLAYER_STEP, // find matches 
    WAIT_MOVING_CELLS, // matched cells moving
    CELLS_MOVED, // matched cells moved
    UPDATE_ARTEFACTS_BEFORE_OPPONENT_STEP, // artefacts has been updated before opponent step
    UPDATE_PLAYER_STATE, // update player state after freeing field
    INVENTORY_START_MOVE, // inventory should be moved to another cell 
    INVENTORY_MOVING, // inventory is moving 
    INVENTORY_MOVED, // inventory is moved 
    /// <summary>
    /// Win and loss each go request, then wait, then the final state.
    /// </summary>
    REQUEST_PLAYER_WON,
    WAIT_PLAYER_WON,
    PLAYER_WON, // reinit screen images and so on 
    PRESENT_NEW_INVENTORY_IDLE,
    SHOW_WIN,
    REQUEST_PLAYER_LOOSE,
    WAIT_PLAYER_LOOSE,
    PLAYER_LOOSE, // reinint screen images and so on 
    WAIT_PLAYER_GAVE_UP,
    PLAYER_GAVE_UP,
    HELP, // showing player what it can do 
    CLEAR, // clear level data 
    GAME_IDLE, // wait what button player will tap
    PLAYER_BUYING_INVENTORY, // wait while player are buying for coins 
    /// <summary>
    /// Tutorial states mirror the main flow with a TUTOR_ prefix.
    /// </summary>
    TUTOR_INTRO,
    TUTOR_INTRO_IDLE,
    TUTOR_AVATARS,
    TUTOR_AVATARS_IDLE,
    TUTOR_GAME_INFO_GAME_IDLE,
    TUTOR_OPPONENT_FIRST_STEP,
    TUTOR_WAIT_OPPONENT_STEP,
    TUTOR_OPPONENT_STEP,
    TUTOR_OPPONENT_MOVING,
    TUTOR_OPPONENT_MOVED,
    TUTOR_VALIDATE_OPPONENT_STEP,
    TUTOR_WAIT_UPDATE_PLAYER_STATE_WITHOUT_STEP,
    TUTOR_UPDATE_PLAYER_STATE_WITHOUT_STEP,
    /// <summary>
    /// States marked sub-thread belong to the tutorial step flow.
    /// </summary>
    TUTOR_WAIT_PLAYER_STEP_INFO, /// sub-thread 
    TUTOR_PLAYER_STEP_INFO, /// sub-thread 
    TUTOR_PLAYER_STEP_INFO_IDLE,
    TUTOR_PLAYER_STEP, /// sub-thread 
    TUTOR_CONTINUE_PLAYER_STEP, /// sub-thread 
    TUTOR_PLAYER_SELECT_INVENTORY, /// sub-thread 
    TUTOR_PLAYER_INVENTORY_SELECTED, /// sub-thread 
    TUTOR_PLAYER_SELECT_INVENTORY_TARGET, /// sub-thread 
    TUTOR_PLAYER_INVENTORY_TARGET_SELECTED, /// sub-thread 
    TUTOR_INVENTORY_START_MOVE, /// sub-thread 
    TUTOR_INVENTORY_MOVING, /// sub-thread 
    TUTOR_INVENTORY_MOVED, /// sub-thread 
    TUTOR_PLAYER_RESELECT_SOURCE, /// sub-thread
    TUTOR_PLAYER_SELECT_SOURCE, /// sub-thread 
    TUTOR_PLAYER_SOURCE_SELECTED, /// sub-thread 
    TUTOR_PLAYER_SELECT_TARGET, /// sub-thread 
    TUTOR_PLAYER_TARGET_SELECTED, /// sub-thread 
    TUTOR_PLAYER_TARGET_NOT_REACHABLE_SELECTED, /// sub-thread 
    TUTOR_MOVING, /// sub-thread 
    TUTOR_MOVED, /// sub-thread 
    TUTOR_VALIDATE_PLAYER_STEP, /// sub-thread 
    TUTOR_WAIT_MOVING_CELLS, /// sub-thread 
    TUTOR_CELLS_MOVED, /// sub-thread 
    TUTOR_UPDATE_ARTEFACTS_BEFORE_OPPONENT_STEP, /// sub-thread 
    TUTOR_WAIT_UPDATE_PLAYER_STATE, /// sub-thread 
    TUTOR_UPDATE_PLAYER_STATE, /// sub-thread 
    TUTOR_REQUEST_END, /// sub-thread 
    TUTOR_WAIT_END, /// sub-thread
    TUTOR_END, /// sub-thread 
    TUTOR_PRESENT_NEW_INVENTORY_IDLE, /// sub-thread 
    TUTOR_SHOW_WIN, /// sub-thread 
    TUTOR_GAME_IDLE,
    TUTOR_EXIT,

    /// <summary>
    /// Purchase and inventory-use states.
    /// </summary>
    BUY_LIFE, /// sub-thread 
    BUY_INVENTORY,
    BUY_MOVES,
    USE_INVENTORY,
};
