/*
 * Holds one RPC call's controller, action, arguments and sequence number together with the
 * callbacks CYTATEC invokes when the batched reply arrives.
 */
using System.Collections.Generic;

using net;

namespace net
{
	public class ResponsePromise
	{
		public delegate void OnData(object data);
		public delegate void OnError(int code);

		public OnData onSuccess;
		public OnError onFailure;
		public OnData onResponse;

		private string m_controller;
		private string m_action;
		private Dictionary<string, object> m_args;
		private int m_seq;

		private int m_retries = 5;

		public ResponsePromise(string controller, string action, Dictionary<string, object> args = null)
		{
			m_controller = controller;
			m_action = action;
			m_args = args;

			// onResponse looks up onSuccess only when it runs, so callers can replace onSuccess
			// after creation.
			onResponse = delegate(object data) { onSuccess(data); };
			onSuccess = delegate(object data) { /* nothing by default */ };
			onFailure = delegate(int code) { CYTATEC.instance.handleError(CYTATEC.ERROR_UNHANDLED_FAILURE); };
		}

		public string controller
		{
			get { return m_controller; }
		}

		public string action
		{
			get { return m_action; }
		}

		public Dictionary<string, object> args
		{
			get { return m_args; }
		}

		/// <summary>
		/// Each read uses up one of five attempts and returns true while attempts remain: reads one
		/// to five return true and the sixth returns false.
		/// </summary>
		public bool retry
		{
			get
			{
				return (--m_retries) >= 0;
			}
		}

		public int seq
		{
			get { return m_seq; }
			set { m_seq = value; }
		}
	}
}
