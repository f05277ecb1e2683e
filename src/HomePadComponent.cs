using UnityEngine;
using settings;
using utils;
using world;

/// <summary>
/// The landing pad of a trade port. When the pad's state machine reaches a ready state, a ship
/// made from the pad's object template lands on it (descending from LAND_HEIGHT over the given
/// time) and stays until it is killed or takes off. The pad keeps its collection multiplier
/// (the template's first CollectionMultiplier, 1 without one) up to date as the world changes;
/// an away pad (AwayPadComponent) keeps the one it started with.
/// </summary>
public class HomePadComponent : MonoBehaviour {
	/// <summary>
	/// Set once at startup (UnitFactory.Init) so the class is kept for AddComponent by name.
	/// </summary>
	public static bool LINK = false;

	private const string SHIP_SUFFIX = "_Ship";
	private const float LAND_HEIGHT = 20.0f;

	private ObjectTemplate m_template;
	private GameObject m_ship;
	private float m_multiplier = 1.0f;
	private float m_landTime;
	private float m_landTimeout;

	public float Multiplier {
		get { return m_multiplier; }
	}

	void SetTemplateName(string templateName) {
		if (ObjectTemplate.Templates.ContainsKey(templateName)) {
			m_template = ObjectTemplate.Templates[templateName];
			updateMultiplier();
		}
	}

	protected virtual void Start() {
		useGUILayout = false;
		WorldDispatcher.instance.OnWorldUpdated += onWorldUpdated;
	}

	protected virtual void OnDestroy() {
		if (WorldDispatcher.instance != null) {
			WorldDispatcher.instance.OnWorldUpdated -= onWorldUpdated;
		}
		killShip(0.0f);
	}

	private void onWorldUpdated() {
		updateMultiplier();
	}

	/// <summary>
	/// The pad's multiplier comes from its template; an upgrade gives the pad a new template.
	/// </summary>
	protected virtual void updateMultiplier() {
		if (m_template != null && m_template.CollectionMultiplier != null && m_template.CollectionMultiplier.Length > 0) {
			m_multiplier = m_template.CollectionMultiplier[0];
		} else {
			m_multiplier = 1.0f;
		}
	}

	/// <summary>
	/// Lands the ship of template on the pad over time seconds; a ship already on the pad stays.
	/// </summary>
	public void land(float time, ObjectTemplate template, object data) {
		if (template != null && template != m_template) {
			m_template = template;
			updateMultiplier();
		}
		if (m_ship != null || m_template == null) {
			return;
		}
		GameObject source = TemplateCache.getTemplate(m_template.Template + SHIP_SUFFIX);
		if (source == null) {
			Logger.Crash("unable to find ship resource " + m_template.Template + SHIP_SUFFIX);
			return;
		}
		m_ship = (GameObject)GameObject.Instantiate(source);
		m_ship.transform.parent = gameObject.transform;
		m_ship.transform.localRotation = Quaternion.identity;
		UnityUtils.SetLayer(m_ship, gameObject.layer);
		m_landTime = Mathf.Max(time, 0.0f);
		m_landTimeout = m_landTime;
		placeShip();
	}

	/// <summary>
	/// Removes the ship from the pad after delay seconds.
	/// </summary>
	protected void killShip(float delay) {
		if (m_ship != null) {
			GameObject.Destroy(m_ship, delay);
			m_ship = null;
		}
	}

	void Update() {
		if (m_ship != null && m_landTimeout > 0.0f) {
			m_landTimeout -= Time.deltaTime;
			placeShip();
		}
	}

	private void placeShip() {
		// The ship comes down linearly: half way through the landing time it is at half height.
		float pc = m_landTime > 0.0f ? Mathf.Clamp01(m_landTimeout / m_landTime) : 0.0f;
		m_ship.transform.localPosition = Vector3.up * (LAND_HEIGHT * pc);
	}
}
