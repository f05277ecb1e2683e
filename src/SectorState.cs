using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;
using metaMap;
using metaMap.zone;
using net;
using settings;
using utils;

/// <summary>
/// Base of every state of a sector's machine (SectorAI). A state shows the sector's 3D model in
/// its outline colour, offers its choices in a SectorOptions menu when the sector is clicked, and
/// moves on by telling the server (rpc.Meta) which state the sector is in next.
///
/// The state a sector is in is kept as a string "key,field,field...", the form Statemachine.serialize
/// writes and Statemachine.deserialize reads: the same string is sent to the server, kept in the
/// player's MetaData, and given back to SectorAI.activate when the map is built. A state moving on
/// hands the fields of the next state over as its UpdateData (a string[]), and enter reads them with
/// deserialize, just as a state restored from the saved string does.
/// </summary>
public class SectorState : State
{
	/// <summary>
	/// Outline of a sector the player owns. MetaMapManager hides the navigation marker of such
	/// sectors.
	/// </summary>
	public static readonly Color OWNED_OUTLINE = new Color(0.2f, 0.6f, 1f, 1f);
	public static readonly Color ENEMY_OUTLINE = Color.red;
	public static readonly Color NEUTRAL_OUTLINE = Color.white;
	public static readonly Color LOCKED_OUTLINE = Color.grey;

	protected const string COOLDOWN_MATERIAL = "Meta2/Materials/SectorCooldown";

	/// <summary>
	/// Seconds before a refused or failed server call is sent again.
	/// </summary>
	private const float RETRY_TIME = 5f;

	/// <summary>
	/// Seconds between two looks at the stored state, for moves that the server made.
	/// </summary>
	private const float POLL_TIME = 1f;

	/// <summary>
	/// Seconds a transition plays.
	/// </summary>
	protected const float TRANSITION_TIME = 1f;

	protected delegate bool OnReply(object reply);

	protected int m_sectorId;

	private string m_nextState;
	private string[] m_nextFields;
	private string[] m_storedFields;
	private State.EResult m_reply = State.EResult.EContinue;
	private float m_retry;
	private float m_poll;
	private float m_wait;
	private State.EResult m_answer = State.EResult.EContinue;
	private string[] m_fields;

	public SectorState(int sectorId, string success, string failure) : base(success, failure)
	{
		m_sectorId = sectorId;
	}

	public override State.EResult enter(object data)
	{
		m_reply = State.EResult.EContinue;
		m_answer = State.EResult.EContinue;
		m_retry = 0;
		m_poll = 0;
		m_wait = 0;
		m_nextState = null;
		m_nextFields = null;

		// Fields handed over by the state that moved here; a state restored from the saved
		// string had them before it was entered.
		string[] fields = data as string[];
		if (fields != null)
		{
			deserialize(fields);
		}
		else if (Statemachine.EnterState != Statemachine.EEnterState.EFromLoad)
		{
			m_fields = null;
		}

		if (IsTransition)
		{
			// The old model stays while the move plays, unless the transition shows its own.
			if (ModelUrl != null)
			{
				showModel();
			}
			m_wait = TRANSITION_TIME;
		}
		else
		{
			showModel();
		}

		if (RequestOnEnter)
		{
			request();
		}
		return State.EResult.EContinue;
	}

	/// <summary>
	/// Answers the server's reply to the call sent with send; a transition answers once it has
	/// played too.
	/// </summary>
	public override State.EResult update(float time)
	{
		if (m_answer == State.EResult.EContinue)
		{
			m_answer = serverResult(time);
		}

		if (waiting(time) || m_answer == State.EResult.EContinue)
		{
			return State.EResult.EContinue;
		}

		State.EResult result = m_answer;
		m_answer = State.EResult.EContinue;
		return result;
	}

	/// <summary>
	/// The fields this state was given (restored or handed over).
	/// </summary>
	public override void deserialize(string[] data)
	{
		m_fields = data;
	}

	protected string[] Fields
	{
		get
		{
			return m_fields;
		}
	}

	/// <summary>
	/// A state that plays a move between two states: it keeps the old model and answers
	/// after TRANSITION_TIME at the earliest.
	/// </summary>
	protected virtual bool IsTransition
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// A state that sends its server call (request) as it is entered and waits for the answer.
	/// </summary>
	protected virtual bool RequestOnEnter
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// The fields of the next state, read by its enter.
	/// </summary>
	public override object UpdateData
	{
		get
		{
			return m_nextFields;
		}
	}

	// MODEL ////////////////////////////////////////////////////////////////////////////////////

	/// <summary>
	/// The prefab shown on the sector in this state; null shows none.
	/// </summary>
	protected virtual string ModelUrl
	{
		get
		{
			return null;
		}
	}

	protected virtual Color getOutlineColor()
	{
		return NEUTRAL_OUTLINE;
	}

	protected void showModel()
	{
		if (MetaMapManager.Instance != null)
		{
			MetaMapManager.Instance.setModel(m_sectorId, ModelUrl, MetaMapManager.MODEL_3D, getOutlineColor(), getOutlineColor(), onModelLoaded);
		}
	}

	protected virtual void onModelLoaded(GameObject model)
	{
	}

	/// <summary>
	/// Fades the sector's model out, as it leaves the sector.
	/// </summary>
	protected void fadeOut()
	{
		if (MetaMapManager.Instance != null)
		{
			MetaMapManager.fadeoutSector(m_sectorId);
		}
	}

	protected void clearModel()
	{
		if (MetaMapManager.Instance != null)
		{
			MetaMapManager.Instance.setModel(m_sectorId, null, MetaMapManager.MODEL_3D, getOutlineColor(), getOutlineColor(), null);
		}
	}

	/// <summary>
	/// Greys the model out while the sector cools down.
	/// </summary>
	protected void setCooldownMaterial(GameObject model)
	{
		Material material = MaterialCache.getMaterial(COOLDOWN_MATERIAL);
		foreach (Renderer r in model.GetComponentsInChildren<Renderer>())
		{
			if (material != null)
			{
				r.material = material;
			}
			r.material.color = LOCKED_OUTLINE;
		}
	}

	/// <summary>
	/// Highlights the sector as the one the player picked.
	/// </summary>
	protected void showSelection()
	{
		GameObject sector = MetaMapManager.Instance != null ? MetaMapManager.Instance.sectorObject(m_sectorId) : null;
		if (sector != null && MetaMapDispatcher.Instance.OnSectorTouchDown != null)
		{
			MetaMapDispatcher.Instance.OnSectorTouchDown(sector);
		}
	}

	/// <summary>
	/// Selects the sector and opens its menu with the sector's name and its zone's as header.
	/// </summary>
	protected SectorOptions createOptions(string body)
	{
		showSelection();
		SectorOptions options = SectorOptions.CreateSectorOptions(m_sectorId);
		options.Header = MetaMap.getSectorName(m_sectorId);
		// Above the sector's name, the zone it lies in.
		MetaMap.Zone zone = MetaMap.getZone(m_sectorId);
		options.SectorName = zone != null && zone.Name != null ? Localizer.lookup(zone.Name, null) : string.Empty;
		options.Body = body;
		return options;
	}

	protected static string text(string key)
	{
		return Localizer.lookup("meta", key);
	}

	// STATE DATA ///////////////////////////////////////////////////////////////////////////////

	protected MetaMap.Sector sector()
	{
		return MetaMap.getSector(m_sectorId);
	}

	protected static long now()
	{
		return TimeUtils.getServerTime();
	}

	protected static world.Player player()
	{
		return world.Player.getPlayer(world.UserSerialization.ELocation.Home);
	}

	protected static MetaData metaData()
	{
		return MetaData.getMetaData(world.UserSerialization.ELocation.Home);
	}

	/// <summary>
	/// Names the state that follows and its fields; returns the state string for the server.
	/// </summary>
	protected string next(string key, params object[] fields)
	{
		m_nextFields = new string[fields.Length];
		for (int i = 0; i < fields.Length; ++i)
		{
			m_nextFields[i] = Convert.ToString(fields[i], System.Globalization.CultureInfo.InvariantCulture);
		}

		m_nextState = fields.Length > 0 ? key + "," + string.Join(",", m_nextFields) : key;
		return m_nextState;
	}

	/// <summary>
	/// Keeps the sector's state in the player's meta data and tells the map it changed.
	/// </summary>
	protected void store(string state)
	{
		store(m_sectorId, state);
	}

	/// <summary>
	/// Keeps another sector's state, which the server moved on with this sector's call.
	/// </summary>
	protected static void store(int sectorId, string state)
	{
		metaData().setSectorState(sectorId, state);

		if (MetaMapDispatcher.Instance.OnSectorUpdated != null)
		{
			MetaMapDispatcher.Instance.OnSectorUpdated(sectorId);
		}
	}

	/// <summary>
	/// The key of the stored state, and its fields in m_storedFields. A key other than the state's
	/// own means the server moved the sector on (a threat, a battle's result...).
	/// </summary>
	protected string storedKey()
	{
		string state = metaData().getSectorState(m_sectorId);
		if (string.IsNullOrEmpty(state))
		{
			return null;
		}

		string[] parts = state.Split(',');
		m_storedFields = new string[parts.Length - 1];
		Array.Copy(parts, 1, m_storedFields, 0, m_storedFields.Length);
		return parts[0];
	}

	/// <summary>
	/// Once a second, the key of the stored state (its fields in StoredFields); null between two
	/// looks.
	/// </summary>
	protected string pollStored(float time)
	{
		m_poll -= time;
		if (m_poll > 0)
		{
			return null;
		}
		m_poll = POLL_TIME;
		return storedKey();
	}

	protected string[] StoredFields
	{
		get
		{
			return m_storedFields;
		}
	}

	/// <summary>
	/// Hands fields over to the next state, with nothing left to store.
	/// </summary>
	protected void handOver(string[] fields)
	{
		m_nextState = null;
		m_nextFields = fields;
	}

	/// <summary>
	/// Follows a move to the success or failure key that the server stored, handing the stored
	/// fields on.
	/// </summary>
	protected State.EResult followStored(float time)
	{
		string key = pollStored(time);
		if (key != null && (key == Success || key == Failure))
		{
			handOver(m_storedFields);
			return key == Success ? State.EResult.ESuccess : State.EResult.EFailure;
		}
		return State.EResult.EContinue;
	}

	/// <summary>
	/// The enemy's id in what a state handed over (the battle's data, "eid", or the fields), else in
	/// the fields the state was restored with.
	/// </summary>
	protected int enemyOf(object data)
	{
		string[] fields = data as string[];
		if (fields != null)
		{
			return readInt(fields, 2, -1);
		}
		return data != null ? (int)readReply(data, "eid", -1) : readInt(m_fields, 2, -1);
	}

	protected static int readInt(string[] fields, int index, int fallback)
	{
		int value;
		if (fields != null && fields.Length > index && int.TryParse(fields[index], out value))
		{
			return value;
		}
		return fallback;
	}

	protected static long readLong(string[] fields, int index, long fallback)
	{
		long value;
		if (fields != null && fields.Length > index && long.TryParse(fields[index], out value))
		{
			return value;
		}
		return fallback;
	}

	/// <summary>
	/// A number in a server reply: the reply itself, or the value under key when it is a map.
	/// </summary>
	protected static long readReply(object reply, string key, long fallback)
	{
		Dictionary<string, object> map = reply as Dictionary<string, object>;
		object value = map != null ? (map.ContainsKey(key) ? map[key] : null) : reply;
		if (value is IConvertible && !(value is bool) && !(value is string && string.IsNullOrEmpty((string)value)))
		{
			return Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture);
		}
		return fallback;
	}

	// SERVER ///////////////////////////////////////////////////////////////////////////////////

	/// <summary>
	/// Sends the state's server call; retried after a failure. States that talk to the server
	/// override it and call send.
	/// </summary>
	protected virtual void request()
	{
	}

	/// <summary>
	/// Waits for promise: on success onReply runs (false when the reply sends the state to its
	/// failure target), the state named by next is stored and the state answers; on failure it answers EFailure when it has a failure target, and
	/// sends again after a while when it has none.
	/// </summary>
	protected void send(ResponsePromise promise, OnReply onReply = null)
	{
		m_reply = State.EResult.EContinue;
		promise.onSuccess = delegate(object reply)
		{
			bool success = onReply == null || onReply(reply);
			if (m_nextState != null)
			{
				store(m_nextState);
			}
			m_reply = success ? State.EResult.ESuccess : State.EResult.EFailure;
		};
		promise.onFailure = delegate(int code)
		{
			Engine.Logger.Crash("meta " + promise.action + " failed with " + code + " for sector " + m_sectorId);
			m_reply = State.EResult.EFailure;
		};
	}

	/// <summary>
	/// Takes the names of the enemies on the map as the server has them now (rpc.Meta.update_players),
	/// once a sector found one; the map then hears that the status is fresh.
	/// </summary>
	protected void updatePlayers()
	{
		ResponsePromise promise = rpc.Meta.update_players();
		promise.onSuccess = delegate(object reply)
		{
			foreach (KeyValuePair<string, object> player in (Dictionary<string, object>)reply)
			{
				metaData().setPlayer(int.Parse(player.Key), (Dictionary<string, object>)player.Value);
			}
			MetaMapDispatcher.statusUpdated();
		};
		notify(promise);
	}

	/// <summary>
	/// A call whose answer the state does not wait for.
	/// </summary>
	protected void notify(ResponsePromise promise)
	{
		promise.onFailure = delegate(int code)
		{
			Engine.Logger.Crash("meta " + promise.action + " failed with " + code + " for sector " + m_sectorId);
		};
	}

	/// <summary>
	/// The answer of the call sent with send, once it came.
	/// </summary>
	protected State.EResult serverResult(float time)
	{
		if (m_reply == State.EResult.EFailure && string.IsNullOrEmpty(Failure))
		{
			m_reply = State.EResult.EContinue;
			m_retry = RETRY_TIME;
		}

		if (m_retry > 0)
		{
			m_retry -= time;
			if (m_retry <= 0)
			{
				request();
			}
		}

		State.EResult result = m_reply;
		m_reply = State.EResult.EContinue;
		return result;
	}

	/// <summary>
	/// Tells the server the sector moved on to key, without other action.
	/// </summary>
	protected void moveOn(string key, params object[] fields)
	{
		string state = next(key, fields);
		send(rpc.Meta.set_sector_state(m_sectorId, state, now()));
	}

	// TRANSITIONS //////////////////////////////////////////////////////////////////////////////

	/// <summary>
	/// Starts a wait of the given seconds, during which a transition plays.
	/// </summary>
	protected void wait(float seconds)
	{
		m_wait = seconds;
	}

	protected bool waiting(float time)
	{
		m_wait -= time;
		return m_wait > 0;
	}

	/// <summary>
	/// True when the player owns a sector next to this one.
	/// </summary>
	protected bool neighbourOwned()
	{
		if (MetaMapZoneManager.Instance == null || MetaMapManager.Instance == null)
		{
			return false;
		}

		MetaData data = metaData();
		Vector2 position = MetaMapManager.Instance.sectorPosition(m_sectorId);
		for (int i = 0; i < 6; ++i)
		{
			MetaMapSector neighbour = MetaMapZoneManager.Instance.GetNeighborSectorByIndex((int)position.x, (int)position.y, i);
			if (neighbour != null && data.ownsSector(neighbour.ID))
			{
				return true;
			}
		}
		return false;
	}
}
