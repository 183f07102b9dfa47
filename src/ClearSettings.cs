/// <summary>
/// Holds one global flag, inScreenieMode, false at start.
/// </summary>
public class ClearSettings {
	public static bool inScreenieMode = false;
}
