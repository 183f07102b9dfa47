/// <summary>
/// Wraps text in the UI label's colour code, [RRGGBB]text[-].
/// </summary>
public class TT {
	public static string green(string text) {
		return wrap("00FF00", text);
	}

	public static string blue(string text) {
		return wrap("4080FF", text);
	}

	public static string realBlue(string text) {
		return wrap("0000FF", text);
	}

	public static string red(string text) {
		return wrap("FF0000", text);
	}

	static string wrap(string colour, string text) {
		return "[" + colour + "]" + text + "[-]";
	}
}
