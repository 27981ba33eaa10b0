/*
 * Turns game and tutorial milestones into named analytics events sent through
 * GA.API.Design.NewEvent, with GA.API.Business.NewEvent added for purchases. Once-only funnel
 * events are guarded by flags on Backup.instance, and each flag goes from 0 to 1 before its event
 * is sent, so later calls send nothing. GameAnalytics is the main entry point. It picks events
 * from the game state, the level, and whether the level is the current one or a replay, reading
 * retries, used inventories, stars and registration date from shared singletons. Six counters
 * number the tutorial events and keep growing until ResetCounters clears them.
 */
using System;
using System.Linq;
using UnityEngine;

public class BackOffice {
	/// <summary>
	/// Each counter is bumped by one GameAnalytics state during a true tutorial, and its new value
	/// becomes the last two-digit field of the event name, so the third source tap on level 4
	/// yields FNL:TUT:TAPSRC:004:03.
	/// </summary>
	private int m_tutorTapSrcCounter;
	private int m_tutorTapDstCounter;
	private int m_tutorFreeSelectCounter;
	private int m_tutorFreeMoveCounter;
	private int m_tutorFreeResultCounter;
	/// <summary>
	/// Shared by the three opponent and continue step states, so those states form one numbered
	/// sequence.
	/// </summary>
	private int m_tutorStepCounter;

	/// <summary>
	/// Only this method sets the counters back to zero, so it must be called before a new tutorial
	/// run or the numbering continues from the previous run.
	/// </summary>
	public void ResetCounters() {
	    m_tutorTapSrcCounter = 0;
	    m_tutorTapDstCounter = 0;
	    m_tutorFreeSelectCounter = 0;
	    m_tutorFreeMoveCounter = 0;
	    m_tutorFreeResultCounter = 0;
		m_tutorStepCounter = 0;
	}

	public void GameAnaliticsInstall() {
		// CSS:INST
		GA.API.Design.NewEvent("CSS:INST", 1);
	}
	
	public void GameAnaliticsFirstMap() {
        // The flag is set before sending, so a second call finds 1 and sends nothing; the other
        // first-time methods below follow the same pattern.
        if (Backup.instance.gaFirstMap == 0) {
            Backup.instance.gaFirstMap = 1;
		    // FNL:FIRST:MAP 
		    GA.API.Design.NewEvent("FNL:FIRST:MAP", 1);
        }
	}

    public void GameAnaliticsFirstIntroPage2() {
        if (Backup.instance.gaFirstTouch == 0) {
            Backup.instance.gaFirstTouch = 1;
    		// FNL:FIRST:TOUCHFIRST
		    GA.API.Design.NewEvent("FNL:FIRST:TOUCHFIRST", 1);
        }
    }

	public void GameAnaliticsFirstPassIntro() {
        if (Backup.instance.gaFirstPassIntro == 0) {
            Backup.instance.gaFirstPassIntro = 1;
		    // FNL:FIRST:PASSINTRO
		    GA.API.Design.NewEvent("FNL:FIRST:PASSINTRO", 1);
        }
	}

    public void GameAnaliticsFirstStartPlay() {
        if (Backup.instance.gaFirstPlay == 0) {
            Backup.instance.gaFirstPlay = 1;
    		// FNL:FIRST:STARTPLAY
		    GA.API.Design.NewEvent("FNL:FIRST:STARTPLAY", 1);
        }
    }

	/// <summary>
	/// {0:000} pads the level to three digits, e.g. 5 becomes 005, while a level above 999 prints
	/// all its digits.
	/// </summary>
	public void GameAnaliticsPass50(int level) {
		// FNL:LVL:PASSPERC:<XXX>:50
		GA.API.Design.NewEvent(string.Format("FNL:LVL:PASSPERC:{0:000}:50", level), 1);
	}

	public void GameAnaliticsTutorFree(int level) {
		// FNL:TUT:FREE:BEGIN:<XXX>
		GA.API.Design.NewEvent(string.Format("FNL:TUT:FREE:BEGIN:{0:000}", level), 1);
	}
	
	public void GameAnaliticsLoginFB() {
        // Reads the level from the map model instead of a parameter, and calls NewEvent without a
        // value argument, unlike most events here.
        int level = CommonSpace.instance.mapModel.GetCurrentLevelNum();
		// CSS:LOGINFB:<XXX>
		GA.API.Design.NewEvent(string.Format("CSS:LOGINFB:{0:000}", level));
	}

    /// <summary>
    /// Runs after each of the three purchase branches in GameAnalytics; CSS:PAYMENT is sent every
    /// time, but CSS:PAYDAY, whose value is Helper.GetGameDay(), is sent only on the first purchase
    /// tracked by gaFirstBuy.
    /// </summary>
    private void Payment() {
		// CSS:PAYMENT
		GA.API.Design.NewEvent("CSS:PAYMENT", 1);
		if (Backup.instance.gaFirstBuy == 0) {
		    Backup.instance.gaFirstBuy = 1;
			// CSS:PAYDAY
			GA.API.Design.NewEvent("CSS:PAYDAY", Helper.GetGameDay());
		}
    }

	// gameanalytics
	public void GameAnalytics(GameState state, int level, int inventory, int moves, float time, bool isCurrentLevel, bool isTrueTutorial) {
		// These branches form one if-else chain, so a purchase, an inventory use or a give-up with
		// zero lives sends only its own events and skips all level, tutorial and fail events
		// below; USE_INVENTORY with inventory 0, or PLAYER_GAVE_UP while lives remain, falls
		// through to the final else instead.
		if (state == GameState.BUY_LIFE) {
			GA.API.Design.NewEvent(string.Format("LIFE:BUY:{0:000}", level));
			GA.API.Business.NewEvent(string.Format("BUY:LIFE"), "USD", 100);
			Payment();
		} else if (state == GameState.BUY_INVENTORY) {
			GA.API.Design.NewEvent(string.Format("BOOST:BUY:{0:000}", level));
			// {0:00} pads the inventory id to two digits, e.g. 3 gives BUY:BOOST:03.
			GA.API.Business.NewEvent(string.Format("BUY:BOOST:{0:00}", inventory), "USD", 100);
			Payment();
		} else if (state == GameState.BUY_MOVES) {
			GA.API.Design.NewEvent(string.Format("MOVES:BUY:{0:000}", level));
			GA.API.Business.NewEvent(string.Format("BUY:MOVES:{0:00}", inventory), "USD", 100);
			Payment();
		} else if (state == GameState.USE_INVENTORY && inventory > 0) {
			// MGC:USE:<XX>
			GA.API.Design.NewEvent(string.Format("MGC:USE:{0:00}", inventory), 1);
		} else if (state == GameState.PLAYER_GAVE_UP && CommonSpace.instance.livesSystem.lives == 0) {
			// LIFE:ZERO:<XXX>
			GA.API.Design.NewEvent(string.Format("LIFE:ZERO:{0:000}", level));
		} else {
			// состояния ниже могут относиться как к основной игре, так и к repeating игре
			if( isCurrentLevel ) {
				// currLevelRetries of 1 marks the first attempt, so the FIRST events record
				// whether the very first try failed (ISFAIL 1 on a loss, 0 on a win) and whether
				// any inventory was used.
				if (Backup.instance.currLevelRetries == 1) {
					switch (state) {
						case GameState.PLAYER_WON:
						case GameState.TUTOR_END:
							// FIRST:ISFAIL:<XXX>
							GA.API.Design.NewEvent(string.Format("FIRST:ISFAIL:{0:000}", level), 0);
							// FIRST:ISMGC:<XXX>
							GA.API.Design.NewEvent(string.Format("FIRST:ISMGC:{0:000}", level), CommonSpace.instance.usedInventories == 0 ? 0 : 1);
							break;
						case GameState.PLAYER_LOOSE:
							// FIRST:ISFAIL:<XXX>
							GA.API.Design.NewEvent(string.Format("FIRST:ISFAIL:{0:000}", level), 1);
							// FIRST:ISMGC:<XXX>
							GA.API.Design.NewEvent(string.Format("FIRST:ISMGC:{0:000}", level), CommonSpace.instance.usedInventories == 0 ? 0 : 1);
							break;
					}
				}

				switch (state) {
					// A win or tutorial end on the current level reports retries, remaining moves,
					// time divided by 60 (float division, so 150 gives 2.5), inventory use, stars
					// and days since registration.
					case GameState.PLAYER_WON:
					case GameState.TUTOR_END:
						// PASS:TRY:<XXX>
						GA.API.Design.NewEvent(string.Format("PASS:TRY:{0:000}", level), Backup.instance.currLevelRetries);
						// PASS:RMOV:<XXX>
						GA.API.Design.NewEvent(string.Format("PASS:RMOV:{0:000}", level), moves);
						// PASS:TIME:<XXX>
						GA.API.Design.NewEvent(string.Format("PASS:TIME:{0:000}", level), time / 60);
						// PASS:MAGIC:<XXX>
						GA.API.Design.NewEvent(string.Format("PASS:MAGIC:{0:000}", level), CommonSpace.instance.usedInventories);
						// PASS:ISMGC:<XXX>
						GA.API.Design.NewEvent(string.Format("PASS:ISMGC:{0:000}", level), CommonSpace.instance.usedInventories == 0 ? 0 : 1);
						int stars = CommonSpace.instance.levelsRubySystem.GetStarsForLevel(level);
						// PASS:RUBY:<XXX>
						GA.API.Design.NewEvent(string.Format("PASS:RUBY:{0:000}", level), stars);
						DateTime regDate = Backup.instance.regDate;
						// DateTime.MinValue means no registration date is stored, and both
						// day-based events are then skipped.
						if (regDate != DateTime.MinValue) {
						    // Whole days from regDate to today, clamped to 0 if today is before
						    // regDate; a regDate three days ago gives 3, sent as a value in
						    // PASS:PDAYS and inside the name of PDAY:LVL.
						    int passDays = Math.Max(0, (DateTime.Today.Subtract(regDate)).Days);
							// PASS:PDAYS:<XXX>
							GA.API.Design.NewEvent(string.Format("PASS:PDAYS:{0:000}", level), passDays);
							// PDAY:LVL:<XX>
							GA.API.Design.NewEvent(string.Format("PDAY:LVL:{0:00}", passDays), level);
						}
						break;
				}
			} else {
				// For a replay, REPL:LVL puts the replayed level in the event name and the map's
				// current level in the value.
				switch (state) {
					case GameState.PLAYER_WON:
					case GameState.TUTOR_END:
						// REPL:LVL:<XXX>
						GA.API.Design.NewEvent(string.Format("REPL:LVL:{0:000}", level), CommonSpace.instance.mapModel.GetCurrentLevelNum());
						 int stars = CommonSpace.instance.levelsRubySystem.GetStarsForLevel(level);
						 // REPL:RUBY:<XXX>
						 GA.API.Design.NewEvent(string.Format("REPL:RUBY:{0:000}", level), stars);
						break;
				}
			}
			// Runs for current and replayed levels alike; the tutorial events fire only when
			// isTrueTutorial is set, so without it those states send nothing and leave the
			// counters unchanged.
			switch (state) {
					case GameState.TUTOR_INTRO:
					case GameState.INTRO:
						// FNL:LVL:INTRO:<XXX>
						GA.API.Design.NewEvent(string.Format("FNL:LVL:INTRO:{0:000}", level), 1);
						break;
					// Pre-incrementing the shared counter makes the first step 01.
					case GameState.TUTOR_OPPONENT_FIRST_STEP:
					case GameState.TUTOR_OPPONENT_STEP:
					case GameState.TUTOR_CONTINUE_PLAYER_STEP:
						if (isTrueTutorial) {
						    // FNL:TUT:STEP:<XXX>:<XX>
						    GA.API.Design.NewEvent(string.Format("FNL:TUT:STEP:{0:000}:{1:00}",
						                                      level, ++m_tutorStepCounter), 1);
						}
						break;
					case GameState.TUTOR_PLAYER_SOURCE_SELECTED:
						if (isTrueTutorial) {
						    m_tutorTapSrcCounter++;
						    // The extra unnumbered event fires only when a level 1 tap is also the
						    // first one counted since construction or the last ResetCounters,
						    // because the counter is not kept per level.
						    if(level == 1 && m_tutorTapSrcCounter == 1) {
						        GA.API.Design.NewEvent("FNL:TUT:SRC:001", 1);
						    }
						    // FNL:TUT:TAPSRC:<XXX>:<XX>
						    GA.API.Design.NewEvent(string.Format("FNL:TUT:TAPSRC:{0:000}:{1:00}",
						                                      level, m_tutorTapSrcCounter), 1);
	                    }
						break;
					// Reachable and unreachable target taps add to the same counter.
					case GameState.TUTOR_PLAYER_TARGET_SELECTED:
					case GameState.TUTOR_PLAYER_TARGET_NOT_REACHABLE_SELECTED:
						if (isTrueTutorial) {
						    m_tutorTapDstCounter++;
						    if(level == 1 && m_tutorTapDstCounter == 1) {
						        GA.API.Design.NewEvent("FNL:TUT:DST:001", 1);
						    }
						    // FNL:TUT:TAPDST:<XXX>:<XX>
						    GA.API.Design.NewEvent(string.Format("FNL:TUT:TAPDST:{0:000}:{1:00}",
						                                      level, m_tutorTapDstCounter), 1);
						}
						break;
					case GameState.PLAYER_SELECT_SOURCE:
						if (isTrueTutorial) {
						    m_tutorFreeSelectCounter++;
						    if(level == 1 && m_tutorFreeSelectCounter == 1) {
						        GA.API.Design.NewEvent("FNL:TUT:FREESELECT:001", 1);
						    }
						    // FNL:TUT:FREE:SELECT:<XXX>:<XX>
						    GA.API.Design.NewEvent(string.Format("FNL:TUT:FREE:SELECT:{0:000}:{1:00}",
						                                      level, m_tutorFreeSelectCounter), 1);
					    }
						break;
					case GameState.PLAYER_STEP:
						if (isTrueTutorial) {
						    m_tutorFreeMoveCounter++;
						    if(level == 1 && m_tutorFreeMoveCounter == 1) {
						        GA.API.Design.NewEvent("FNL:TUT:FREEMOVE:001", 1);
						    }
						    // FNL:TUT:FREE:MOVE:<XXX>:<XX>
						    GA.API.Design.NewEvent(string.Format("FNL:TUT:FREE:MOVE:{0:000}:{1:00}",
						                                      level, m_tutorFreeMoveCounter), 1);
					    }
						break;
					case GameState.UPDATE_PLAYER_STATE:
						if (isTrueTutorial) {
						    // FNL:TUT:FREE:RESULT:<XXX>:<XX>
						    GA.API.Design.NewEvent(string.Format("FNL:TUT:FREE:RESULT:{0:000}:{1:00}",
							                                    level, ++m_tutorFreeResultCounter), 1);
						}
						break;
					case GameState.TUTOR_AVATARS:
					case GameState.AVATARS:
						// FNL:LVL:BEGPLAY:<XXX>
						GA.API.Design.NewEvent(string.Format("FNL:LVL:BEGPLAY:{0:000}", level), 1);
						break;
			}

			// A separate switch, so a loss on any level, current or replayed, also reports
			// inventory use, on top of FIRST:ISFAIL when it was the first attempt.
			switch (state) {
				case GameState.PLAYER_LOOSE:
					// FAIL:ISMGC:<XXX>
					GA.API.Design.NewEvent(string.Format("FAIL:ISMGC:{0:000}", level), CommonSpace.instance.usedInventories == 0 ? 0 : 1);
					break;
			}
		}
	}
}
