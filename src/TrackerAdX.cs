using UnityEngine;

/// <summary>
/// Sends install-tracking events once per launch or sale; the once-only events are remembered
/// through Backup so a restart does not resend them.
/// </summary>
public class TrackerAdX : MonoBehaviour
{
	public const string CLIENTID = "YOUR_ADX_CLIENT_ID";
	public const string APPLEITUNESID = "APPLEITUNESID";
	
	private static TrackerAdX s_instance;
	
	bool m_becomeDepositor;
	bool m_registration;
	bool m_day1retantion;
	bool m_day7retantion;

	public static TrackerAdX instance {
		get { return s_instance; }
	}

	void Awake ()
	{
		// The first instance wins; later ones still load flags and send the launch events, but the
		// static accessor keeps pointing at the first.
		if (s_instance == null) {
			s_instance = this;
		}

		// Flags are copied from Backup before any event is sent, so a once-only event already
		// recorded in an earlier session is skipped.
		m_becomeDepositor = Backup.instance.adxFirstBuy;
		m_registration = Backup.instance.adxRegistration;
		m_day1retantion = Backup.instance.adxDay1ret;
		m_day7retantion = Backup.instance.adxDay7ret;

		AppOpen ();
		Registration ();
		Retention ();
	}

	void OnEnable ()
	{

	}

	void OnApplicationPause (bool pauseStatus)
	{
		// Fires on resume only (pauseStatus false), not when the app goes to the background.
		if (!pauseStatus) {
			GameLaunch ();
		}
	}

	//send launch event
	public void GameLaunch ()
	{
		try {
			AdXTracking.SendAdXEvent (CLIENTID, "gamelaunches_count", "1", string.Empty);
		} catch (System.Exception e) {
			Debug.LogException (e);
		}
	}

	//send "app open" event
	public void AppOpen()
	{		
		try {
			AdXTracking.reportAppOpen (CLIENTID, APPLEITUNESID);
		} catch (System.Exception e) {
			Debug.LogException (e);
		}
	}
	
	//event at registration screen, call only ones
	public void Registration ()
	{
		//send "registration_count==1" event to AdxTracking
		try {
			// The local flag and the Backup flag are both set only after the send call returns; if
			// it throws, the event is tried again next time.
			if (!m_registration) {
				AdXTracking.SendAdXEvent (CLIENTID, "registration_count", "1", string.Empty);
				m_registration = true;
				Backup.instance.adxRegistration = true;
			}
		} catch (System.Exception e) {
			Debug.LogException (e);
		}
	}
	
	//event each time fifth level reached
	public void LevelReached ()
	{
		//send "reachesfifthlevel_count==1" event to AdxTracking
		try {
			AdXTracking.SendAdXEvent (CLIENTID, "reachesfifthlevel_count", "1", string.Empty);
		} catch (System.Exception e) {
			Debug.LogException (e);
		}
	}

	//retention events on the first and seventh game day
	public void Retention ()
	{
		try {
			int gameDay = Helper.GetGameDay ();
			
			//send "day_1_retention==1" event to AdxTracking
			if (!m_day1retantion && gameDay == 1) {
				AdXTracking.SendAdXEvent (CLIENTID, "day_1_retention", "1", string.Empty);
				m_day1retantion = true;
				Backup.instance.adxDay1ret = true;
			}
			
			//send "day_7_retention==1" event to AdxTracking
			if (!m_day7retantion && gameDay == 7) {
				AdXTracking.SendAdXEvent (CLIENTID, "day_7_retention", "1", string.Empty);
				m_day7retantion = true;
				Backup.instance.adxDay7ret = true;
			}
		} catch (System.Exception e) {
			Debug.LogException (e);
		}
	}

	//send event about sale
	public void Sale ()
	{		
		//send "sale_count==1" and "sale_value==1.00" event to AdxTracking
		try {
			AdXTracking.SendAdXEvent (CLIENTID, "sale_count", "1", string.Empty);
			AdXTracking.SendAdXEvent (CLIENTID, "sale_value", "1.00", "USD");
	
			// Sale count and value are sent on every call, while become_depositor is sent only on
			// the first sale ever recorded in Backup.
			if (!m_becomeDepositor) {
				//send "become_depositor==1", can be send only ones during app first install
				AdXTracking.SendAdXEvent (CLIENTID, "become_depositor", "1", string.Empty); 
				m_becomeDepositor = true;
				Backup.instance.adxFirstBuy = true;
			}
		} catch (System.Exception e) {
			Debug.LogException (e);
		}
	}
}
