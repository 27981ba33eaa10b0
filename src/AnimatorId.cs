/*
 * Hashes five Animator parameter names once, when the single instance is first requested, and
 * returns the cached integers through read-only properties.
 */
using UnityEngine;

/// <summary>
/// Animatorのハッシュ値のキャッシュ管理
/// </summary>
public class AnimatorId {

	static AnimatorId m_instance;

	#region PrivateValue
	int s_left;
	int s_right;
	int s_move;
	int s_eat;
	int s_kill;
	#endregion

	/// <summary>
	/// The constructor is private, so the only instance comes from the instance getter.
	/// </summary>
	AnimatorId() {
		Init();
	}

	public static AnimatorId instance 
	{
		get {
			if(m_instance == null) {
				m_instance = new AnimatorId();
			}
			return m_instance;
		}
	}

	void Init() {
		s_left = Animator.StringToHash("left");
		s_right = Animator.StringToHash("right");
		s_move = Animator.StringToHash("move");
		s_eat = Animator.StringToHash("eat");
		s_kill = Animator.StringToHash("kill");

	}

	#region CashedParameter
	/// <summary>
	/// Animator methods accept these hashes in place of the parameter name strings.
	/// </summary>
	public int left {
		get { return s_left; }
	}
	public int right {
		get { return s_right; }
	}
	public int move {
		get { return s_move; }
	}
	public int eat {
		get { return s_eat; }
	}
	public int kill {
		get { return s_kill; }
    }
    #endregion
}
