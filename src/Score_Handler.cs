using UnityEngine;

public class Score_Handler : MonoBehaviour
{
	public static Score_Handler Instance;
	private UILabel scoreLabel;
	private UITweener scoreUpdateTween;
	
	public bool prependScoreLabel;
	public bool animateScoreUpdate;
	public bool highscore;
	
	
	void Awake()
	{
		Instance = this;
	}
	
	// Use this for initialization
	void OnEnable ()
	{
		// If stunts are not enabled, destroy this!!
		if (!GameManager.Instance.stuntsEnabled)
		{
			// This runs in OnEnable, after Awake, so Instance has already been set to this
			// object before it is destroyed.
			DestroyImmediate(gameObject);
			return;
		}
		
		setScoreLabel();
	}

	// Connections
	private void setScoreLabel()
	{
		scoreLabel = GetComponent<UILabel>();
		
		if (animateScoreUpdate)
		{
			scoreUpdateTween = GetComponent<UITweener>();
		}
		
		// With highscore set, the label shows the stored high score instead of the running score.
		scoreLabel.text = (prependScoreLabel ? "Score: " : "") + (highscore ? "" + GameManager.Instance.getIntData("highscore") : "" + GameManager.Instance.score);
	}
	
	public void increaseScore(int amount)
	{
		GameManager.Instance.increaseScore(amount);
		
		// When the label has not been wired up yet, setScoreLabel both wires it and shows the new
		// score, so the tween is skipped for this one call.
		if (!scoreLabel)
		{
			setScoreLabel();
			return;
		}
		
		// The label always shows the current score here, even when highscore is set.
		scoreLabel.text = (prependScoreLabel ? "Score: " : "") + GameManager.Instance.score;
		if (animateScoreUpdate)
		{
			scoreUpdateTween.PlayForward();
		}
	}
}
