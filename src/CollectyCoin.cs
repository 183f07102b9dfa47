/// <summary>
/// The stars the registered missions have saved, counted when first read and again after
/// dirtyCache().
/// </summary>
public class CollectyCoin {
	static bool dirty = true;
	static int cachedStars;

	public static void dirtyCache() {
		dirty = true;
	}

	public static int totalStars {
		get {
			if (dirty) {
				dirty = false;
				cachedStars = 0;
				foreach (MissionHandler mission in MissionManager.missions) {
					cachedStars += mission.numStars;
				}
			}

			return cachedStars;
		}
	}
}
