/*
 * Shows one floating hint panel next to a control. Show restores the layout captured in Start,
 * places the pointer sprite according to the tooltip type, loads the text and fades the panel in
 * while the pointer pulses. When the fade-in completes, an end time is set. Update then hides the
 * panel once that time passes or the left mouse button goes down. Hide fades the panel out and
 * marks it invisible only when the fade ends. m_isOpening and m_isClosing track the two fades so
 * that repeated calls don't restart them. Start must run before Show or Hide, since both use the
 * references it caches.
 */
using UnityEngine;

public class DFToolTip : MonoBehaviour
{
	public const float TOOLTIP_DURATION = 1.5f;

	private const string LabelToolTipText = "LabelToolTipText";
	private const string SpriteHand = "SpriteArrow";

	private dfPanel m_toolTip;
	private dfSprite m_pointer;
	private dfLabel m_label;
	private bool m_isClosing;
	private bool m_isOpening;
	private float timeCurrent;
	private float m_endTime;
	private dfSpriteFlip m_startFlip;
	private Vector3 m_startPosition;
	private Vector3 m_startTooltipPosition;
	private Vector3 m_labelPosition;
	private Vector3 m_startScale;
	private ToolTipType m_type;

	private void Start()
	{
		m_toolTip = GetComponent<dfPanel>();
		m_label = m_toolTip.Find<dfLabel>(LabelToolTipText);
		m_pointer = m_toolTip.Find<dfSprite>(SpriteHand);

		// Baseline layout captured once; Show puts these values back before each new placement so
		// offsets never build up from the previous tooltip.
		m_startTooltipPosition = m_toolTip.Position;
		m_startFlip = m_pointer.Flip;
		m_startPosition = m_pointer.Position;
		m_labelPosition = m_label.Position;
		m_startScale = m_pointer.transform.localScale;
	}

	public void OnKeyEscape()
	{
		Hide();
	}

	private void Update()
	{
		// m_endTime is only set when the fade-in finishes, so checking m_isOpening stops an old
		// end time from closing a panel that is still appearing.
		if(m_toolTip.IsVisible && !m_isOpening)
		{
			if(Time.time > m_endTime || Input.GetMouseButtonDown(0))
			{				
				Hide();
			}
		}
	}

	/**
	 * Load all tooltips text from external file.
	 */
	private string LoadToolTipText(ToolTipType type)
	{
		string text = null;
		// The lookup key is the enum name in lower case, e.g. ToolTipType.Bonus gives "bonus"; the
		// text can come back null when no source has that key.
		string textKey = type.ToString().ToLower();
		if(Settings.isFullVersion)
		{
			BoardDataFile dataFile = new BoardDataFile(GameType.Shapes, GameKind.Survival);
			text = dataFile.LoadToolTipText(textKey);
			if(text == null)
			{
				dataFile = new BoardDataAsset(GameType.Shapes, GameKind.Survival);
				text = dataFile.LoadToolTipText(textKey);
			}
		}
		else
		{
			BoardDataFile dataFile = new BoardDataAsset(GameType.Shapes, GameKind.Survival);
			text = dataFile.LoadToolTipText(textKey);
		}
		return text;
	}

	private Vector3 GetCenter(dfControl control)
	{
		// Returns the control's absolute center, e.g. position (100,200) with size 40x20 gives
		// (120,210); a null control gives (0,0).
		Vector3 center = new Vector3();
		if(control != null)
		{
			Vector3 pos = control.GetAbsolutePosition();
			center.x = pos.x + control.Width / 2.0f;
			center.y = pos.y + control.Height / 2.0f;
		}
		return center;
	}

	/**
	 * Animate in-out the hint pointer.
	 */
	private void ShowEffect()
	{
		m_isClosing = false;
		m_isOpening = true;
		m_toolTip.Opacity = 0;
		m_toolTip.IsVisible = true;

		// Resetting the scale first keeps the 1.3x ping-pong target from compounding when a new
		// show interrupts a pulse midway.
		m_pointer.transform.localScale = m_startScale;

		// Cancelling the tweens on both objects drops any running fade-out, so its completion
		// can't hide the panel that is being reopened.
		LeanTween.cancel(this.gameObject);
		LeanTween.cancel(m_pointer.gameObject);		

		LeanTween.value(this.gameObject, Helper.DFUpdateOpacity,
			m_toolTip.Opacity, 1, 0.3f).setOnUpdateParam(m_toolTip)
			.setOnComplete((object obj) =>
			{
				m_endTime = Time.time + TOOLTIP_DURATION;
				m_isOpening = false;
			});

		LeanTween.scale(m_pointer.gameObject, m_pointer.transform.localScale * 1.3f, 1.0f)
			.setEase(LeanTweenType.easeInOutSine).setLoopPingPong();
	}

	public void Show(ToolTipType type, dfControl control)
	{
		bool sameToolTip = (m_type == type);
		// The panel is reused only when the same type is still visible; otherwise it is laid out
		// again for the new control.
		bool isReustable = (sameToolTip && m_toolTip.IsVisible);

		if(isReustable)
		{
			/**
			 * To avoid the blink effect when the user changes rapidly to a
			 * tooltip of the same type while it is closing, play the fading
			 * animation again.
			 */
			if(!m_isOpening && m_isClosing)
				ShowEffect();

			/**
			 * Extend duration to close the box tooltip. When duration is ended, the
			 * tooltip is closed.
			 */
			m_endTime = Time.time + TOOLTIP_DURATION;
		}
		else
		{
			m_type = type;

			/**
			 * Restore original position to calculate other values.
			 */
			m_label.Position = m_labelPosition;
			m_toolTip.Position = m_startTooltipPosition;
			m_pointer.Flip = m_startFlip;
			m_pointer.Position = m_startPosition;

			m_isClosing = false;

			/**
			 * Because each different type of tooltip has different place to be open,
			 * just open it and then change it to new position.
			 */
			Vector2 center = GetCenter(control);

			// Types not listed here keep the baseline pointer placement restored above.
			switch(type)
			{
				case ToolTipType.Bonus:
					m_pointer.Flip = dfSpriteFlip.FlipHorizontal;
					m_pointer.Position = new Vector2(center.x - m_pointer.Width - 47, - center.y - 68);
					break;

				case ToolTipType.Monster:
					m_pointer.Flip = dfSpriteFlip.FlipHorizontal;
					m_pointer.Position = new Vector2(center.x - m_pointer.Width, - center.y - 30);
					break;

				case ToolTipType.Moves:
					// The center's y is negated when written to the pointer Position, e.g. a
					// center of (120,210) puts the pointer at (120,-250).
					m_pointer.Position = new Vector2(center.x, - center.y - 40);
					break;

				case ToolTipType.Score:
					m_pointer.Flip = dfSpriteFlip.FlipVertical;
					m_label.Position = new Vector2(0, -970);
					m_pointer.Position = new Vector2(center.x - 80, - center.y + m_pointer.Height + 35);
					break;
			}

			m_label.BringToFront();
			m_pointer.BringToFront();
			m_label.Text = LoadToolTipText(type);
			CommonSpace.instance.audioSound.Click();
			ShowEffect();
		}
	}

	/**
	 * Animate and hide the tooltip.
	 */
	public void Hide()
	{
		// Block multiple calls.
		if(m_isClosing || !m_toolTip.IsVisible)
			return;

		m_isClosing = true;
		// Stopping the pointer tween leaves it at whatever scale it had reached; ShowEffect
		// restores m_startScale on the next show.
		LeanTween.cancel(this.gameObject);
		LeanTween.cancel(m_pointer.gameObject);

		LeanTween.value(this.gameObject, Helper.DFUpdateOpacity,
			m_toolTip.Opacity, 0, 0.3f).setOnUpdateParam(m_toolTip)
			.setOnComplete((object obj) =>
			{
				m_toolTip.IsVisible = false;
				m_isClosing = false;
			});
	}
}
