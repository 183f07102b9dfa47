using UnityEngine;

/// <summary>
/// The base of objects that switch on when the player's car comes within m_distance and off when
/// it leaves.
/// </summary>
public class CObject : MonoBehaviour {
	public bool m_alwaysEnabled;
	public float m_distance = 50f;

	bool m_on;

	public virtual void Start() {
		m_on = m_alwaysEnabled;
	}

	void Update() {
		if (m_alwaysEnabled || Motorcycle_Controller.playerCar == null) {
			return;
		}

		bool near = (Motorcycle_Controller.playerCar.transform.position - transform.position).sqrMagnitude <= m_distance * m_distance;
		if (near != m_on) {
			m_on = near;
			stateChanged(near);
		}
	}

	public virtual void stateChanged(bool on) {
		showMesh(on);
	}

	public void showMesh(bool on) {
		Renderer meshRenderer = GetComponent<Renderer>();
		if (meshRenderer != null) {
			meshRenderer.enabled = on;
		}
	}
}
