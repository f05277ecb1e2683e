using System;
using System.Collections.Generic;

/// <summary>
/// The inbox transactions the player has dealt with, kept in the player blob under "in"
/// (Player.PLAYER_INBOX): the ids already processed ("d") and the rewards still owed for some
/// of them ("p": id -> amount, such as revenge and defense merit). Dirty while there is a change
/// the server has not been told of.
/// </summary>
public class TransactionData
{
	private const string DONE = "d";
	private const string PENDING = "p";

	private List<int> m_done = new List<int>();
	private Dictionary<string, object> m_pending = new Dictionary<string, object>();
	private bool m_dirty = false;

	public TransactionData()
	{
	}

	public void load(object blob)
	{
		Dictionary<string, object> data = blob as Dictionary<string, object>;
		if (data == null)
		{
			return;
		}

		m_done = new List<int>();
		if (data.ContainsKey(DONE) && data[DONE] is List<object>)
		{
			foreach (object o in (List<object>)data[DONE])
			{
				m_done.Add(Convert.ToInt32(o));
			}
		}
		if (data.ContainsKey(PENDING) && data[PENDING] is Dictionary<string, object>)
		{
			m_pending = (Dictionary<string, object>)data[PENDING];
		}
	}

	/// <summary>
	/// The changes have been sent to the server: the data is no longer dirty. Returns the blob.
	/// </summary>
	public object save()
	{
		m_dirty = false;

		return serialize();
	}

	/// <summary>
	/// The blob to keep in the player's data; the dirty flag stays as it is.
	/// </summary>
	public object serialize()
	{
		return new Dictionary<string, object>
		{
			{ DONE, m_done.ConvertAll<object>(i => i) },
			{ PENDING, m_pending }
		};
	}

	public bool dirty()
	{
		return m_dirty;
	}

	public void setDirty()
	{
		m_dirty = true;
	}

	public bool isDone(int id)
	{
		return m_done.Contains(id);
	}

	public void done(int id)
	{
		if (!m_done.Contains(id))
		{
			m_done.Add(id);
			m_dirty = true;
		}
	}

	/// <summary>
	/// A transaction is seen once it has been processed or has a reward waiting.
	/// </summary>
	public bool hasSeen(int id)
	{
		return isDone(id) || hasPending(id);
	}

	public bool hasPending(int id)
	{
		return m_pending.ContainsKey(id.ToString());
	}

	/// <summary>
	/// The reward still owed for that id, 0 when none.
	/// </summary>
	public int getPending(int id)
	{
		return hasPending(id) ? Convert.ToInt32(m_pending[id.ToString()]) : 0;
	}

	public void addPending(int id, int amount)
	{
		m_pending[id.ToString()] = amount;
		m_dirty = true;
	}

	public void delete(int id)
	{
		if (m_pending.Remove(id.ToString()))
		{
			m_dirty = true;
		}
	}

	/// <summary>
	/// Forgets the processed ids that are no longer in the inbox, so the list does not grow.
	/// </summary>
	public void validateIds(List<string> validIds)
	{
		int removed = m_done.RemoveAll(delegate(int id) { return !validIds.Contains(id.ToString()); });
		if (removed > 0)
		{
			m_dirty = true;
		}
	}
}
