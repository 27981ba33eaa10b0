/*
 * Drives the in-game score display: a progress bar, a score label, an optional fraction label, and
 * up to four ruby thresholds placed along the bar. Init or FromDict sets the scoring values.
 * CalcValues turns each threshold fraction into a score, and PlaceSignsAndRubies puts the markers
 * on the bar. Add and AddFraction raise the score and call ShowScore. ShowScore tweens the bar and
 * then, either at once or after a delay, calls ShowRubies, which plays a collect effect for rubies
 * just earned and hides their star sprites. The constructor needs the named GUI controls to exist
 * under MenuController.instance.dfGame.
 */
using System.Collections.Generic;
using UnityEngine;

public class RubyScoreSystem
{
	public const string ProgressScore = "ProgressScore";
	public const string LabelScore = "LabelScore";
	public const string LabelScoreTitle = "LabelScoreTitle";
    public const string LabelScorePercent = "LabelScorePercent";

    public string[] Star = new string[] { "Star1", "Star2", "Star3", "Star4" };
    public string[] StarBg = new string[] { "StarBg1", "StarBg2", "StarBg3", "StarBg4" };
    public string[] Sign = new string[] { "Sign1", "Sign2", "Sign3", "Sign4" };

	public const int MAX_RUBIES = 4;

	public RubyScoreSystem()
	{
		m_rubies = new float[MAX_RUBIES];
		m_rubyScores = new int[MAX_RUBIES];
		m_rubySprites = new dfSprite[MAX_RUBIES];
		m_rubyBgSprites = new dfSprite[MAX_RUBIES];
		m_signSprites = new dfSprite[MAX_RUBIES];

		for (int i = 0; i < MAX_RUBIES; ++i)
		{
			m_rubies[i] = 0.0f;
			m_rubyScores[i] = 0;
		}
		m_rubyPositions = new List<Vector3>();

		dfControl dfGame = MenuController.instance.dfGame;

		m_progressBar = dfGame.Find<dfProgressBar>(ProgressScore);
		m_scoreLabel = dfGame.Find<dfLabel>(LabelScore);
        m_scorePercentLabel = dfGame.Find<dfLabel>(LabelScorePercent);
        m_scorePercentLabel.Hide();
        // These cached viewport positions let callers aim effects at the score label and the bar.
        m_scoreViewportPosition = m_scoreLabel.GUIManager.RenderCamera.WorldToViewportPoint(m_scoreLabel.transform.position);

        // Finds the bar centre in GUI pixels and converts it to viewport space, flipping y as 1 -
        // y/height. For example, on an 800x600 screen a centre of (400,150) gives (0.5, 0.75).
        Vector2 progPos = (Vector2)m_progressBar.GetAbsolutePosition();
        progPos += m_progressBar.Size / 2.0f;
        Vector2 size = m_scoreLabel.GUIManager.GetScreenSize();
        progPos.x /= size.x;
        progPos.y = 1 - progPos.y / size.y;
        m_progressViewportPosition = progPos;
		m_scoreLabelScale = m_scoreLabel.transform.localScale;

		// Finds the star, star-background and sign sprites by name among the bar's direct
		// children. Slot j gets Star[j], StarBg[j] and Sign[j].
		for (int i = 0; i < m_progressBar.Controls.Count; ++i)
		{
			dfSprite sprite = m_progressBar.Controls[i] as dfSprite;

			if (sprite == null)
				continue;

			for (int j = 0; j < MAX_RUBIES; ++j)
			{
				if (sprite.name == Star[j])
					m_rubySprites[j] = sprite;

				else if (sprite.name == StarBg[j])
					m_rubyBgSprites[j] = sprite;

				else if (sprite.name == Sign[j])
					m_signSprites[j] = sprite;
				}
		}

		m_rubySize = m_rubySprites[0].Size;
		// This is the star's offset from its background. PlaceSignsAndRubies keeps the same offset
		// when it moves both.
		m_deltaX = m_rubySprites[0].RelativePosition.x - m_rubyBgSprites[0].RelativePosition.x;

		dfLabel label = dfGame.Find<dfLabel>(LabelScoreTitle);
		label.Text = CommonSpace.instance.translations.Get("GM_SCORE");
		m_enable = true;
	}

	/// <summary>
	/// This is true while ShowScore(true) still has a pending 1.5 s ruby update.
	/// </summary>
	public bool isRubyDelayed { get { return m_rubyDelayed > 0; } }

	public void Init(int fullScore, int unitsToCollect, int attempts,
		float firstRuby, float secondRuby, float thirdRuby, float fourthRuby, float maxScoreFraction, int collectedRubies)
	{
		m_effectTargetPos = Vector3.zero;
		m_isRubyAdded = false;
		// The three counts are clamped to at least 1, which keeps the later divisions by them well
		// defined.
		m_fullScore = Mathf.Max(1, fullScore);
		m_unitsToCollect = Mathf.Max(1, unitsToCollect);
		m_attempts = Mathf.Max(1, attempts);

		// Moves the positive thresholds to the front, in order, and zeroes the rest. For example,
		// 0.3, 0, 0.8, 0 becomes {0.3, 0.8, 0, 0} with m_nonZeroRubies = 2.
		int n = 0;
		m_nonZeroRubies = 0;
		if (firstRuby > 0.0f)
		{	m_rubies[n++] = firstRuby; 	m_nonZeroRubies++; }
		if (secondRuby > 0.0f)
		{	m_rubies[n++] = secondRuby; 	m_nonZeroRubies++; }
		if (thirdRuby > 0.0f)
		{	m_rubies[n++] = thirdRuby; 	m_nonZeroRubies++; }
		if (fourthRuby > 0.0f)
		{	m_rubies[n++] = fourthRuby; 	m_nonZeroRubies++; }
		while (n < MAX_RUBIES)
			m_rubies[n++] = 0.0f;

		m_maxScoreFraction = maxScoreFraction;
		m_collectedRubies = collectedRubies;
		m_score = 0;
		m_oldScore = m_score;

		m_scorePercentLabel.IsVisible = Settings.isFullVersion;

		CalcValues();
		PlaceSignsAndRubies();

		ShowScore(false);
		m_rubyDelayed = 0;
	}

	public int AddFraction(float fraction)
	{
		m_isRubyAdded = false;
		int oldRubies = rubies;

		m_oldScore = m_score;
		// The added score is the full score times the fraction, rounded. For example, 1000 × 0.25
		// adds 250.
		int addScore = Mathf.RoundToInt((int)m_fullScore * fraction);
		m_score += addScore;

		ShowScore(true);
		if (rubies > oldRubies)
			m_isRubyAdded = true;

		return addScore;
	}

	public int Add(int unitsCollected, int lastAttempts)
	{
		m_isRubyAdded = false;
		if (unitsCollected <= 0)
			return 0;

		int oldRubies = rubies;

		m_oldScore = m_score;
		// Each unit is worth m_oneUnitScore scaled by lastAttempts/m_attempts, with a floor of 1.
		// For example, with a unit score of 33, attempts of 10 and lastAttempts of 4, round(13.2)
		// = 13, so 3 units add 39.
		int addScore = unitsCollected * Mathf.Max(1, Mathf.RoundToInt(((float)m_oneUnitScore) * ((float)lastAttempts / (float)m_attempts)));
		m_score += addScore;

		ShowScore(true);

		if (rubies > oldRubies)
			m_isRubyAdded = true;

		return addScore;
	}

    public bool isRubyAdded { get { return m_isRubyAdded; } }

	public int score { get { return m_score; } }

	/// <summary>
	/// Scans the thresholds from the highest down and returns the count of the first one reached.
	/// With thresholds 300/600/900, a score of 650 gives 2. This relies on the thresholds rising in
	/// order.
	/// </summary>
	public int rubies
	{
		get
		{
			for (int i = m_nonZeroRubies - 1; i >= 0; --i)
			{
				if (m_score >= m_rubyScores[i])
				{
					return i + 1;
				}
			}
			return 0;
		}
	}
    public int maxRubies { get { return Mathf.Max(rubies, m_collectedRubies); } }

	public Vector3 GetScoreViewportPosition()
	{
		return m_scoreViewportPosition;
	}

	public Vector3 GetProgressViewportPosition()
	{
		return m_progressViewportPosition;
	}

	/// <summary>
	/// After the delay, stops any running tween on the label and resets its scale before starting a
	/// new punch tween, so repeated calls do not add to each other.
	/// </summary>
	public void AddScoreEffect(float delay)
	{
		LeanTween.delayedCall(delay, () => {
			LeanTween.cancel(m_scoreLabel.gameObject);
			m_scoreLabel.transform.localScale = m_scoreLabelScale;
			LeanTween.scale(m_scoreLabel.gameObject, m_scoreLabelScale * 1.0f, 1.0f).setEase(LeanTweenType.punch);
		});
	}

	public bool enable
	{
		set
		{
			if (m_enable != value)
			{
				m_enable = value;
				m_progressBar.IsVisible = m_enable;
			}
		}
	}
	
	/// <summary>
	/// The bar's maximum is the max-score fraction. Each visible marker is centred at width /
	/// MaxValue × threshold. For example, a width of 400, a MaxValue of 1.2 and a threshold of 0.6
	/// give x = 200 minus half the sprite width. A slot is hidden if its threshold is 0 or its ruby
	/// was already collected. m_rubyPositions always gets one entry per slot, using zero for hidden
	/// slots, so that ruby index i matches position i.
	/// </summary>
	void PlaceSignsAndRubies()
	{
		m_progressBar.MaxValue = m_maxScoreFraction;

		Vector3 pos = m_rubySprites[0].RelativePosition;
		Vector3 bgPos = m_rubyBgSprites[0].RelativePosition;
		Vector3 signPos = m_signSprites[0].RelativePosition;

		m_rubyPositions.Clear();
		for (int i = 0; i < MAX_RUBIES; ++i)
		{
			bool visible = (m_collectedRubies < i + 1) && (m_rubies[i] > 0.0f);

			m_rubyBgSprites[i].IsVisible = visible;
			m_signSprites[i].IsVisible = visible;

			if (visible)
			{
				pos.x = m_progressBar.Width / m_progressBar.MaxValue * m_rubies[i] - m_rubySprites[i].Width * 0.5f;
				m_rubySprites[i].RelativePosition = pos;

				bgPos.x = pos.x - m_deltaX;
				m_rubyBgSprites[i].RelativePosition = bgPos;

				signPos.x = m_progressBar.Width / m_progressBar.MaxValue * m_rubies[i] - m_signSprites[i].Width * 0.5f;
				m_signSprites[i].RelativePosition = signPos;

				m_rubyPositions.Add(GetPosition(m_rubySprites[i].transform.position));
			}
			else
				m_rubyPositions.Add(Vector3.zero);
		}
	}

	/// <summary>
	/// Converts a point from GUI camera space to a world point through the viewport, for effects
	/// drawn by the main camera.
	/// </summary>
	Vector3 GetPosition(Vector3 guiPos)
	{
		Vector3 vp = m_rubySprites[0].GUIManager.RenderCamera.WorldToViewportPoint(guiPos);
		return Camera.main.ViewportToWorldPoint(vp);
	}

	/// <summary>
	/// Does nothing while the display is disabled. Otherwise it restarts the bar tween from
	/// m_oldScore to m_score over 0.5 s.
	/// </summary>
	void ShowScore(bool delayForRuby)
	{
		if (!m_enable)
			return;

		LeanTween.cancel(m_progressBar.gameObject);
		LeanTween.value(m_progressBar.gameObject, UpdateScore, (float)m_oldScore, (float)m_score, 0.5f);

        if (Settings.isFullVersion)
        {
            m_scorePercentLabel.Text = string.Format("{0:#.##}", (float)m_score / (float)m_fullScore);
        }

		// With the delay, m_rubyDelayed counts pending updates so isRubyDelayed stays true until
		// each 1.5 s callback has run.
		if (delayForRuby)
		{
			m_rubyDelayed++;
			LeanTween.delayedCall(1.5f, () => {
				ShowRubies();
                --m_rubyDelayed;
			});
		}
		else
		{
			ShowRubies();
			UpdateRubies(rubies);
		}
	}

	void ShowRubies()
	{
		int r = rubies;
		// Only rubies beyond both the last shown count and those collected earlier get an effect.
		// For example, with collected = 1, old = 1 and r = 3, two rubies fly starting from index
		// 1. Their star sprites are hidden 0.6 s later.
		int n = r - Mathf.Max(m_oldRubies, m_collectedRubies);
		if (n > 0)
		{
			CommonSpace.instance.gameController.boardBalls.boardEffects.CollectRubyEffect(n, m_rubyPositions, r - n);
			LeanTween.delayedCall(0.6f, () => {
				UpdateRubies(r);
			});
		}
		m_oldRubies = r;
	}

	void UpdateRubies(int rb)
	{
		for (int i = 0; i < MAX_RUBIES; ++ i)
		{
			int j = i + 1;
			// A star stays visible only while its threshold is set, not yet reached in this run,
			// and not collected before.
			m_rubySprites[i].IsVisible = (rb < j) && (m_collectedRubies < j) && (m_rubies[i] > 0.0f);
		}
	}

	void UpdateScore(float score)
	{
		// This is called on each tween frame. The bar value is a fraction of the full score, and
		// the label shows the truncated score.
		m_progressBar.Value = score / m_fullScore;
		m_scoreLabel.Text = ((int)score).ToString();
	}

	void CalcValues()
	{
		for (int i = 0; i < MAX_RUBIES; ++i)
		{
			m_rubyScores[i] = Mathf.RoundToInt(m_rubies[i] * m_fullScore);
		}
		// Uses integer division. For example, a full score of 1000 over 30 units gives 33.
		m_oneUnitScore = Mathf.RoundToInt((int)(m_fullScore / m_unitsToCollect));
	}

	public IDictionary<string, object> ToDict()
	{
		IDictionary<string, object> dict = new Dictionary<string, object>();
		dict["sc"] = m_score;
		dict["f"] = m_fullScore;
		dict["u"] = m_unitsToCollect;
		dict["a"] = m_attempts;
		dict["s1"] = m_rubies[0];
		dict["s2"] = m_rubies[1];
		dict["s3"] = m_rubies[2];
		dict["s4"] = m_rubies[3];
        dict["s"] = m_collectedRubies;

		return dict;
	}

	/// <summary>
	/// Keys "sc" to "s4" must be present. A missing "s" means no rubies were collected earlier. Old
	/// score and old rubies are reset to 0, so the ShowScore call at the end can play the effect
	/// for rubies already earned above the collected count.
	/// </summary>
	public void FromDict(IDictionary<string, object> dict)
	{
		if (dict == null)
			return;

		m_score = Helper.ToInt(dict["sc"]);
		m_fullScore = Helper.ToInt(dict["f"]);
		m_unitsToCollect = Helper.ToInt(dict["u"]);
		m_attempts = Helper.ToInt(dict["a"]);
		m_rubies[0] = Helper.ToFloat(dict["s1"]);
		m_rubies[1] = Helper.ToFloat(dict["s2"]);
		m_rubies[2] = Helper.ToFloat(dict["s3"]);
		m_rubies[3] = Helper.ToFloat(dict["s4"]);
        m_collectedRubies = dict.ContainsKey("s") ? Helper.ToInt(dict["s"]) : 0;

		m_oldScore = 0;
		m_oldRubies = 0;
		m_isRubyAdded = false;

		CalcValues();
		PlaceSignsAndRubies();
		ShowScore(false);
	}

	int m_fullScore;
	int m_unitsToCollect;
	int m_attempts;
    float[] m_rubies;
    int[] m_rubyScores;
    int m_oneUnitScore;
	float m_maxScoreFraction;

    int m_collectedRubies;
	int m_score;
	int m_oldScore;
    int m_oldRubies;

	bool m_enable;
	bool m_isRubyAdded;

	dfProgressBar m_progressBar;
	dfLabel m_scoreLabel;
    dfLabel m_scorePercentLabel;
    
	dfSprite[] m_rubySprites;
	dfSprite[] m_rubyBgSprites;
	dfSprite[] m_signSprites;
	Vector2 m_rubySize;
	float m_deltaX;

	Vector3 m_effectTargetPos;

	IList<Vector3> m_rubyPositions;
	Vector3 m_scoreViewportPosition;
	Vector3 m_progressViewportPosition;

	Vector3 m_scoreLabelScale;

	int m_rubyDelayed;
	int m_nonZeroRubies;
}
