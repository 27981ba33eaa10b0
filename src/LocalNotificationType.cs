/// <summary>
/// Local notification slots; each keeps its own id in Backup.
/// </summary>
public enum LocalNotificationType
{
	Life,
	Gift,
	RegularGift
}
